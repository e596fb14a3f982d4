/*
 * Aims and fires a stationary gun unit at the nearest enemy in its Unit's list. While the unit is
 * placed and alive, Update advances the fire timer and turns the second child toward the target.
 * When the interval has passed and rounds remain, Update starts the Fire coroutine; when the
 * magazine is empty, it calls Reloading. Fire plays the animation and sets startFiring after
 * waitAnimationToShoot. InstantiadBullet then spends a round and spawns an MGBullet, flash, shell
 * and sound while a target exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MGController : MonoBehaviour
{
    public MGBullet bullet;
    public Shell shell;
    public GameObject muzzleFlash;
    public Transform shellProjector;
    public Transform bulletProjector;

    public int magazineCapacity;

    public float relaodingDelay = 1f;
    public float slowingPercentage;

    private float bulletProjectorYRotation;
    private float fireElapsedTime;
    private Transform myTarget;
    private Unit unit;
    private float reloadingElapsedTime;
    private Animator anim;
    private bool fireEnd;
    public float waitAnimationToShoot;
    public float waitToAnimationToMove;
    private bool startFiring;
    public AudioClip[] shooting;
    public AudioClip[] reloading;
    public AudioSource audioSourcePrefab;
    private float rangeRadious;
    public LayerMask blockLayerMask;

    // Start is called before the first frame update
    void Start()
    {
        unit = GetComponent<Unit>();
        anim = GetComponent<Animator>();
        myTarget = null;

        // The last child's sphere radius is used as it is, not doubled; without one the range
        // defaults to 60.
        if (transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>() != null)
        {
            rangeRadious = transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>().radius;
        }
        else
        {
            rangeRadious = 60f;
        }

        unit.FillMag(magazineCapacity);
        // Starting 0.2 seconds short of the interval delays the first shot by about that much.
        fireElapsedTime = unit.FireRate() - 0.2f;
    }


    // Update is called once per frame
    void Update()
    {
        if (unit.IsPlaced() && !unit.IsDead())
        {
            // The timer runs even with no target, so after idle time the first shot can go
            // immediately.
            fireElapsedTime += Time.deltaTime;
            if (unit.EnemiesCount() >= 1)
            {
                if (myTarget == null)
                {
                    // A destroyed first entry is removed, one per frame. After a target is picked
                    // the frame ends, so aiming begins on the next frame.
                    if (unit.GetEnemy(0) == null)
                    {
                        unit.RemoveEnemyAt(0);
                        return;
                    }
                    myTarget = unit.GetEnemy(0).transform;
                    return;
                }
                else
                {
                    ClosestEnemy();
                    if (myTarget.GetComponent<EnemyUnit>().IsDead())
                    {
                        unit.RemoveEnemy(myTarget.gameObject);
                        myTarget = null;
                    }
                    else
                    {
                        // Only the second child turns toward the target; the body keeps its
                        // facing.
                        transform.GetChild(1).LookAt(myTarget);
                        if (fireElapsedTime >= unit.FireRate() && unit.Magazine() > 0)
                        {
                            fireElapsedTime = 0;
                            fireEnd = false;
                            StartCoroutine(Fire());
                        }
                        else if (unit.Magazine() <= 0)
                        {
                            Reloading();
                        }
                    }
                }
            }
            else
            {
                myTarget = null;
                anim.SetBool("Placed", false);
            }
        }
    }

    /// <summary>
    /// If the projector's forward ray hits anything on blockLayerMask, the target switches to the
    /// second list entry when one exists. startFiring is set only after waitAnimationToShoot
    /// seconds.
    /// </summary>
    IEnumerator Fire()
    {
        if (bulletProjector != null)
        {
            anim.SetBool("Placed", true);
            reloadingElapsedTime = 0;

            RaycastHit hit;
            if (Physics.Raycast(bulletProjector.transform.position, bulletProjector.transform.forward, out hit, Mathf.Infinity, blockLayerMask))
            {
                if (unit.GetEnemy(1) != null)
                {
                    myTarget = unit.GetEnemy(1).transform;
                }
            }

            yield return new WaitForSeconds(waitAnimationToShoot);
            startFiring = true;
        }
    }

    /// <summary>
    /// Refills once relaodingDelay of empty-magazine time has accumulated, with no sound or
    /// grenade.
    /// </summary>
    private void Reloading()
    {
        anim.SetBool("Placed", false);
        reloadingElapsedTime += Time.deltaTime;
        if (reloadingElapsedTime >= relaodingDelay)
        {
            reloadingElapsedTime = 0;
            unit.FillMag(magazineCapacity);
        }
    }

    private void InstantiadBullet()
    {
        if (startFiring && myTarget != null)
        {
            float distance = Vector3.Distance(transform.position, myTarget.position);
            Vector3 deviation = Vector3.zero;
            // Within range/3 every shot aims 2 units above the target; within range/2, 60% do
            // (Random.value > 0.4); beyond that, 40% do. With the default range of 60 the cutoffs
            // are 20 and 30. Other shots get a random -10 to 10 offset on X and Z.
            if (distance < rangeRadious / 3f)
            {
                Vector3 deviant = new Vector3(0, 2, 0);
                deviation = myTarget.position + deviant;
                bulletProjector.transform.LookAt(deviation);
            }
            else if (distance < rangeRadious / 2f)
            {
                if (Random.value > 0.4)
                {
                    Vector3 deviant = new Vector3(0, 2, 0);
                    deviation = myTarget.position + deviant;
                    bulletProjector.transform.LookAt(deviation);
                }
                else
                {
                    Vector3 deviant = new Vector3(Random.RandomRange(-10f, 10f), 2, Random.RandomRange(-10f, 10f));
                    deviation = myTarget.position + deviant;
                    bulletProjector.transform.LookAt(deviation);
                }
            }
            else
            {
                if (Random.value > 0.6)
                {
                    Vector3 deviant = new Vector3(0, 2, 0);
                    deviation = myTarget.position + deviant;
                    bulletProjector.transform.LookAt(deviation);
                }
                else
                {
                    Vector3 deviant = new Vector3(Random.RandomRange(-10f, 10f), 2, Random.RandomRange(-10f, 10f));
                    deviation = myTarget.position + deviant;
                    bulletProjector.transform.LookAt(deviation);
                }
            }



            unit.SubMag(1);
            MGBullet bulletTemp = Instantiate(bullet);
            bulletTemp.transform.position = bulletProjector.position;
            bulletTemp.transform.rotation = bulletProjector.rotation;

            bulletTemp.SetDamage(unit.Damage());
            if (unit.canSlow)
            {
                bulletTemp.SetSlowing(unit.slowingSpeed);
            }
            bulletTemp.SetSpeed(unit.BulletSpeed());

            bulletTemp.SetAttacker(unit);

            GameObject mFTemp = Instantiate(muzzleFlash);
            mFTemp.transform.position = bulletProjector.position;
            mFTemp.transform.rotation = bulletProjector.rotation;

            Shell tempShell = Instantiate(shell);
            tempShell.transform.position = shellProjector.position;
            tempShell.GetComponent<Rigidbody>().AddForce(shellProjector.up * 200);

            int rand = Random.Range(0, shooting.Length);

            AudioSource tempAS = Instantiate(audioSourcePrefab, transform.position, Quaternion.identity).GetComponent<AudioSource>();
            tempAS.clip = shooting[rand];
            // Shot sounds play at 0.3 volume.
            tempAS.volume = 0.3f;
            tempAS.Play();


            fireEnd = true;
        }
    }

    /// <summary>
    /// Picks the nearest non-null enemy; the strict comparison keeps the earlier entry on ties, and
    /// an all-null list leaves myTarget unchanged.
    /// </summary>
    private void ClosestEnemy()
    {
        GameObject finalEnemy = null;
        float minDistance = Mathf.Infinity;

        foreach (GameObject enemy in unit.enemies)
        {
            if (enemy != null)
            {
                float dist = Vector3.Distance(transform.position, enemy.transform.position);
                if (dist < minDistance)
                {
                    finalEnemy = enemy;
                    minDistance = dist;
                }
            }
        }
        if (finalEnemy != null)
        {
            myTarget = finalEnemy.transform;
        }


    }

    /// <summary>
    /// Records the projector's world yaw only while the stored value is still 0, so the first call
    /// fixes it; a recorded yaw of exactly 0 cannot be told apart from unset and is read again.
    /// </summary>
    public void SetBulletProjectorYRotation()
    {
        if (bulletProjectorYRotation == 0f)
        {
            bulletProjectorYRotation = bulletProjector.eulerAngles.y;
        }
    }
}
