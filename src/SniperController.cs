/*
 * Aims and shoots at the enemies listed on the attached Unit. Each frame, Update picks a target,
 * preferring an armored enemy and otherwise the nearest one, then turns toward it. It starts the
 * Fire coroutine when the fire-rate timer has run out and the magazine is not empty, and reloads
 * over time when the magazine is empty. Fire sets the animator flags and, after a delay, sets
 * startFiring. InstantiadBullet needs startFiring before it spawns the sound, bullet, muzzle flash
 * and shell. Its aim point depends on which range band the target's distance falls in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SniperController : MonoBehaviour
{
    public SniperBullet bullet;
    public Shell shell;
    public GameObject muzzleFlash;
    public Transform shellProjector;
    public Transform bulletProjector;

    public int magazineCapacity;
    public Transform myTarget;
    private float fireElapsedTime;
    public float relaodingDelay = 1f;

    private Unit unit;
    private float reloadingElapsedTime;
    private Animator anim;
    private bool fireEnd = false;

    public float waitAnimationToShoot;
    public float waitToAnimationToMove;
    
    private bool startFiring = false;
    public AudioClip[] shooting;
    public AudioClip[] reloading;
    public AudioSource audioSourcePrefab;
    private float rangeRadious;
    public LayerMask blockLayerMask;

    // Start is called before the first frame update
    void Start()
    {
        unit = GetComponent<Unit>();
        anim = transform.GetComponent<Animator>();
        // The range is twice the radius of a SphereCollider on the last child. For example, radius
        // 10 gives a range of 20, so the close band ends below 6.67 and the medium band below
        // 13.33. With no such collider both bands are empty, and every shot uses the far branch.
        if (transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>() != null)
        {
            rangeRadious = transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>().radius * 2;
        }
        else
        {
            rangeRadious = 0;
        }
        myTarget = null;

        // The magazine is filled once here, and again only through Reloading.
        unit.FillMag(magazineCapacity);
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing happens, not even the fire timer advancing, until the unit is placed and while
        // it is dead.
        if (unit.IsPlaced() && !unit.IsDead())
        {
            fireElapsedTime += Time.deltaTime;
            if(unit.EnemiesCount() >= 1)
            {
                if (myTarget == null)
                {
                    // A destroyed first entry is removed and the frame ends. The next frame
                    // retries with whatever entry is now at index 0.
                    if (unit.GetEnemy(0) == null)
                    {
                        unit.RemoveEnemyAt(0);
                        anim.SetBool("Firing", false);
                        return;
                    }
                    myTarget = unit.GetEnemy(0).transform;
                }
                else
                {
                    // ClosestEnemy may swap the target every frame, so the dead check and aiming
                    // below apply to the newly chosen enemy.
                    ClosestEnemy();
                    if (myTarget.GetComponent<EnemyUnit>().IsDead())
                    {
                        unit.RemoveEnemy(myTarget.gameObject);
                        myTarget = null;
                    }
                    else
                    {
                        transform.LookAt(myTarget);
                        bulletProjector.transform.LookAt(myTarget);
                        // The fire timer keeps counting between shots and resets only when a shot
                        // starts. If the magazine is empty, the reload branch runs even after the
                        // timer has run out.
                        if (fireElapsedTime >= unit.FireRate() && unit.Magazine() > 0)
                        {
                            fireElapsedTime = 0;
                            fireEnd = false;
                            //Fire
                            StartCoroutine(Fire());
                        }
                        else if (unit.Magazine() <= 0)
                        {
                            anim.SetBool("Attacking", false);
                            // The reload timer grows only on frames that reach this branch,
                            // meaning a live target and an empty magazine. For example, with a
                            // delay of 1 at 60 frames per second, about 60 such frames refill the
                            // magazine.
                            Reloading();
                        }
                        else
                        {
                            anim.SetBool("Attacking", false);
                        }
                    }
                }
            }
            else
            {
                myTarget = null;
                anim.SetBool("Attacking", false);
                anim.SetBool("Firing", false);
            }
        }
    }


    IEnumerator Fire()
    {
        if(bulletProjector != null)
        {
            anim.SetBool("Attacking", true);
            anim.SetBool("Firing", true);
            // Starting a shot clears any partial reload progress.
            reloadingElapsedTime = 0;

            RaycastHit hit;
            // When the ray along the barrel hits something on blockLayerMask and a second enemy is
            // listed, the target switches to that enemy. A destroyed Unity object counts as false
            // in this test.
            if (Physics.Raycast(bulletProjector.transform.position, bulletProjector.transform.forward, out hit, Mathf.Infinity, blockLayerMask) && unit.GetEnemy(1))
            {
                myTarget = unit.GetEnemy(1).transform;
            }
            // The bullet does not appear here: this only enables InstantiadBullet once the
            // animation delay has passed.
            yield return new WaitForSeconds(waitAnimationToShoot);
            startFiring = true;
        }
    }

    private void Reloading()
    {
        anim.SetBool("Attacking", false);
        reloadingElapsedTime += Time.deltaTime;
        if (reloadingElapsedTime >= relaodingDelay)
        {
            reloadingElapsedTime = 0;
            unit.FillMag(magazineCapacity);
        }
    }

    void InstantiadBullet()
    {
        if (startFiring && myTarget != null)
        {
            // The int overload excludes its upper bound, so any clip in the array can be picked.
            int rnd = Random.Range(0, shooting.Length);
            AudioSource audio = Instantiate(audioSourcePrefab, this.transform.position, Quaternion.identity).GetComponent<AudioSource>();
            audio.clip = shooting[rnd];
            audio.maxDistance = 650;
            audio.Play();

            float distanceBetweenMeAndEnemy = Vector3.Distance(transform.position, myTarget.position);
            Vector3 targetToShoot = Vector3.zero;
            // Targets closer than a third of the range are always aimed 2 units above their
            // position. Between a third and two thirds, the head shot is taken whenever
            // Random.value is above 0. Beyond that, the head shot is taken about 90% of the time.
            // Otherwise the aim point is spread by up to 10 units on x and z.
            if (distanceBetweenMeAndEnemy < rangeRadious / 3)
            {
                //Enemy at Close
                Vector3 targetProjectorCorrection = new Vector3(0, 2, 0);
                targetToShoot = myTarget.position + targetProjectorCorrection;
                bulletProjector.transform.LookAt(targetToShoot);
            }
            else if (distanceBetweenMeAndEnemy < rangeRadious / 1.5f)
            {
                //Enemy at Medium
                if(Random.value > 0)
                {
                    //Shoot to head
                    Vector3 targetProjectorCorrection = new Vector3(0, 2, 0);
                    targetToShoot = myTarget.position + targetProjectorCorrection;
                    bulletProjector.transform.LookAt(targetToShoot);
                }
                else
                {
                    //Shoot to any body part

                    Vector3 targetProjectorCorrection = new Vector3(Random.RandomRange(-10f, 10f), 2, Random.RandomRange(-10f, 10f));
                    targetToShoot = myTarget.position + targetProjectorCorrection;
                    bulletProjector.transform.LookAt(targetToShoot);
                }
            }
            else
            {
                //Enemy far away
                if (Random.value > 0.1)
                {
                    //Shoot to head
                    Vector3 targetProjectorCorrection = new Vector3(0, 2, 0);
                    targetToShoot = myTarget.position + targetProjectorCorrection;
                    bulletProjector.transform.LookAt(targetToShoot);
                }
                else
                {
                    //Shoot to any body part

                    Vector3 targetProjectorCorrection = new Vector3(Random.RandomRange(-10f, 10f), 2, Random.RandomRange(-10f, 10f));
                    targetToShoot = myTarget.position + targetProjectorCorrection;
                    bulletProjector.transform.LookAt(targetToShoot);
                }
            }




            // One round is used per spawned bullet, and this is the only place the magazine goes
            // down in this class.
            unit.SubMag(1);
            //Instantiating Bullet
            SniperBullet bx = Instantiate(bullet);
            bx.transform.position = bulletProjector.position;
            bx.transform.rotation = bulletProjector.rotation;
            bx.SetDamage(unit.Damage());
            // Without canSlow, the bullet keeps the slowing value copied from its prefab.
            if (unit.canSlow)
            {
                bx.SetSlowing(unit.slowingSpeed);
            }
            // These setters run straight after Instantiate and before the bullet's Start, so Start
            // reads this speed when it sets the velocity.
            bx.SetSpeed(unit.BulletSpeed());
            bx.SetAttacker(unit);

            //Instantiating MuzzleFlash
            GameObject muzzleFlashclone = Instantiate(muzzleFlash);
            muzzleFlashclone.transform.position = bulletProjector.position;
            muzzleFlashclone.transform.rotation = bulletProjector.rotation;

            //Instantiating shell
            Shell shellClone = Instantiate(shell);
            shellClone.transform.position = shellProjector.position;
            // The shell is pushed along the ejector's up axis with a fixed force of 200.
            shellClone.GetComponent<Rigidbody>().AddForce(shellProjector.up * 200);
            fireEnd = true;
        }
    }


    /// <summary>
    /// The first non-null enemy in list order that has an ArmoredController is chosen outright,
    /// ignoring distance. Otherwise the nearest one wins. For example, with enemies at distances 5
    /// and 12 where the second is armored, the second is chosen. If every entry is null, the
    /// current target is kept.
    /// </summary>
    void ClosestEnemy()
    {
        GameObject closest = null;
        float minDist = Mathf.Infinity;

        foreach (GameObject go in unit.enemies)
        {

            if (go != null)
            {
                if (go.GetComponent<ArmoredController>() != null)
                {
                    closest = go;
                    break;
                }
                else
                {
                    float d = Vector3.Distance(this.transform.position, go.transform.position);
                    if (d < minDist)
                    {
                        closest = go;
                        minDist = d;
                    }
                }
            }
        }

        if (closest != null)
        {

            myTarget = closest.transform;
        }
    }


    /// <summary>
    /// Draws the close, medium and full range boundaries used by InstantiadBullet's aim bands.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, rangeRadious / 3);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, rangeRadious / 1.5f);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, rangeRadious);
    }


}
