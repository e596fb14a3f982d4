/*
 * Runs a unit that parachutes down and then fights from where it lands. While landing, Update
 * steps the descent until ground tagged CanPlaceOn is reached. Once the Unit reports it is placed
 * and alive, Update keeps myTarget on the nearest live entry of the Unit's enemy list, turns
 * toward it and advances the fire and reload timers. Fire only sets startFiring and the animator
 * flags; InstantiadBullet spends a round and spawns the bullet, flash, shell and sound, and only
 * after startFiring is set and while a target exists. The magazine count lives on the Unit, and
 * upgrade switches are read from upgradesDic by key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class M1Controller : MonoBehaviour
{
    public M1Bullet bullet;
    public Shell shell;
    public Rigidbody grenade;
    /// <summary>
    /// Set when a grenade is thrown on an empty magazine and cleared when Reloading refills it, so
    /// at most one grenade goes out per reload.
    /// </summary>
    private bool grenadeThrow;
    public GameObject muzzleFlash;
    public Transform shellProjector;
    public Transform bulletProjector;

    public int magazineCapacity;

    public float relaodingDelay = 1f;
    public Transform myTarget;

    private float fireElapsedTime;
    private Unit unit;
    private float reloadingElapsedTime;
    private bool reloadingToggle = false;
    private Animator anim;
    private bool fireEnd;
    public float waitAnimationToShoot;
    public float waitToAnimationToMove;
    public bool startFiring;
    public AudioClip[] shooting;
    public AudioClip[] reloading;
    public AudioSource audioSourcePrefab;
    /// <summary>
    /// Working range for the accuracy bands and gizmos; orgenalRangeRadious keeps the base value so
    /// the T1I4 boost is computed from it each shot and does not compound.
    /// </summary>
    private float rangeRadious;
    private float orgenalRangeRadious;
    RaycastHit collisionHit;
    public UpgradesManager upgradesManager;

    //Passive Effect Animation Triggered
    private bool T1I0 = false;
    private bool T1I2 = false;
    private bool T1I4 = false;

    // Start is called before the first frame update
    void Start()
    {
        // Requires an object tagged UpgradesManager that carries an UpgradesManager component.
        upgradesManager = GameObject.FindGameObjectWithTag("UpgradesManager").GetComponent<UpgradesManager>();

        unit = GetComponent<Unit>();
        anim = transform.GetComponent<Animator>();

        // The last child is taken as the range object, so the transform needs at least one child.
        // Its sphere radius is doubled: a radius of 10 gives rangeRadious 20. Without a
        // SphereCollider the range is 0, which puts every target in the widest accuracy band.
        if (transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>() != null)
        {
            rangeRadious = transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>().radius * 2;
        }
        else
        {
            rangeRadious = 0;
        }
        orgenalRangeRadious = rangeRadious;


        unit.FillMag(magazineCapacity);
        // Starting the timer at unit.fireRate lets the first shot go on the first aiming frame,
        // provided FireRate() returns that same value.
        fireElapsedTime = unit.fireRate;
    }

    // Update is called once per frame
    void Update()
    {
        // Any left click schedules PassiveTrigger, which plays at most one pending upgrade effect
        // per click.
        if(Input.GetMouseButtonDown(0))
        {
            StartCoroutine(PassiveTrigger());
        }

        if (unit.landing)
        {
            // The scaling only sets the debug ray's length; the raycast itself is limited by its
            // 10f distance argument.
            Vector3 rayDerection = transform.TransformDirection(Vector3.down) * 10;
            // Landing completes only when a CanPlaceOn surface is hit within 10 units and the unit
            // is within 0.1 of it, or this frame's step (2.5 units per second) would reach it.
            if (Physics.Raycast(transform.position, rayDerection, out collisionHit, 10f))
            {
                if (collisionHit.transform.tag == "CanPlaceOn")
                {
                    Debug.DrawRay(transform.position, rayDerection, Color.cyan);
                    if (Vector3.Distance(transform.position, collisionHit.point) <= Mathf.Max(0.1f, 2.5f * Time.deltaTime))
                    {
                        // On touchdown with T1I2, each collider within 6 units that has a Unit is
                        // healed by half of that unit's own maxHealth.
                        if(upgradesManager.upgradesDic["T1I2"])
                        {
                            Debug.Log("HEAL NEARBY");
                            Collider[] units = Physics.OverlapSphere(transform.position, 6f);
                            foreach (Collider collider in units)
                            {
                                Unit tempUnit = collider.GetComponent<Unit>();
                                if (tempUnit != null)
                                {
                                    Debug.Log("Heal: " + tempUnit.name);
                                    Debug.Log("HEALTH BEFORE: " + tempUnit.Health());
                                    tempUnit.Heal(tempUnit.maxHealth/2);
                                    Debug.Log("HEALTH AFTER: " + tempUnit.Health());
                                }
                            }
                        }

                        // The range collider is enabled only now, clearing landing ends the
                        // descent branch, and SetPlaced lets the combat block below run in this
                        // same frame.
                        Destroy(unit.parachuteGO);
                        unit.rangeObject.GetComponent<SphereCollider>().enabled = true;
                        unit.landing = false;
                        unit.SetPlaced(true);
                    }
                }
            }
            // The local-space descent step runs on every landing frame, including the touchdown
            // frame; at 60 fps it is about 0.042 units.
            transform.Translate(new Vector3(0, -2.5f * Time.deltaTime, 0));
        }


        if (unit.IsPlaced() && !unit.IsDead())
        {
            if (unit.EnemiesCount() >= 1)
            {
                // With no target the first list entry is used. A destroyed entry is removed, one
                // per frame, and the firing animation stops. The return after assignment means
                // aiming starts on the next frame.
                if (myTarget == null)
                {
                    if (unit.GetEnemy(0) == null)
                    {
                        unit.RemoveEnemyAt(0);
                        anim.SetBool("Firing", false);
                        return;
                    }
                    myTarget = unit.GetEnemy(0).transform;
                    return;
                }
                else
                {
                    // Retargets to the nearest live enemy every frame before the dead check, so
                    // the unit can switch targets mid-burst.
                    ClosestEnemy();
                    if (myTarget.GetComponent<EnemyUnit>().IsDead())
                    {
                        unit.RemoveEnemy(myTarget.gameObject);
                        myTarget = null;
                    }
                    else
                    {
                        transform.LookAt(myTarget);
                        anim.SetBool("Firing", true);
                        // The timer advances only while aiming at a live target; a shot needs both
                        // the interval elapsed and a round left.
                        fireElapsedTime += Time.deltaTime;
                        if (fireElapsedTime >= unit.FireRate() && unit.Magazine() > 0)
                        {
                            anim.SetBool("Relaoding", false);
                            fireElapsedTime = 0;
                            fireEnd = false;
                            Fire();
                        }
                        else if (unit.Magazine() <= 0)
                        {
                            // With T1I0, an empty magazine throws one grenade from
                            // bulletProjector: it is aimed at the target, pitched up 45 degrees by
                            // the negative X euler offset and given an impulse of 20 along that
                            // line. The projector keeps this rotation until InstantiadBullet
                            // re-aims it.
                            if (upgradesManager.upgradesDic["T1I0"] && !grenadeThrow)
                            {
                                grenadeThrow = true;
                                bulletProjector.LookAt(myTarget);
                                bulletProjector.eulerAngles += new Vector3(-45, 0, 0);
                                Rigidbody tempGrenade = Instantiate(grenade, bulletProjector.position, bulletProjector.rotation);
                                tempGrenade.GetComponent<Rigidbody>().AddForce(bulletProjector.forward * 20, ForceMode.Impulse);
                            }
                            Reloading();
                        }
                    }
                }
            }
            else
            {
                // With no enemies the unit drops its target and tops up an empty magazine while
                // idle.
                myTarget = null;
                anim.SetBool("Attacking", false);
                anim.SetBool("Firing", false);
                if (unit.magazine <= 0)
                {
                    Reloading();
                }
                else
                {
                    anim.SetBool("Attacking", false);
                    anim.SetBool("Relaoding", false);
                }
            }
        }
    }

    /// <summary>
    /// After 0.2 seconds, plays the effect for the first enabled upgrade not yet shown, in the
    /// order T1I2, T1I0, T1I4. Each flag is set only once, so each effect appears at most once per
    /// controller, one per click.
    /// </summary>
    IEnumerator PassiveTrigger()
    {
        yield return new WaitForSeconds(0.2f);
        if (upgradesManager.upgradesDic["T1I2"] && !T1I2)
        {
            T1I2 = true;
            upgradesManager.InstantiateEffect(transform.position);
        }
        else if (upgradesManager.upgradesDic["T1I0"] && !T1I0)
        {
            T1I0 = true;
            upgradesManager.InstantiateEffect(transform.position);
        }else if(upgradesManager.upgradesDic["T1I4"] && !T1I4)
        {
            T1I4 = true;
            upgradesManager.InstantiateEffect(transform.position);
        }
    }

    /// <summary>
    /// Spawns nothing: it arms startFiring and the animator and resets the reload timer, and does
    /// nothing when bulletProjector is unset.
    /// </summary>
    private void Fire()
    {
        if (bulletProjector != null)
        {
            startFiring = true;
            anim.SetBool("Firing", true);
            anim.SetBool("Attacking", true);

            reloadingElapsedTime = 0;
        }
    }

    /// <summary>
    /// Called each frame while the magazine is empty. The reload clip plays once per emptying,
    /// because reloadingToggle is cleared only after a shot. The magazine refills when the
    /// accumulated time reaches relaodingDelay, so a delay of 1 second is about 60 frames at 60
    /// fps. reloading needs at least one clip, since Random.Range(0, 0) yields index 0.
    /// </summary>
    private void Reloading()
    {
        anim.SetBool("Attacking", false);
        anim.SetBool("Relaoding", true);
        anim.SetBool("Attacking", false);
        if (!reloadingToggle)
        {
            int rand = Random.Range(0, reloading.Length);
            unit.SetAudioClip(reloading[rand]);
            unit.GetAudioSource().Play();
            reloadingToggle = true;
        }

        reloadingElapsedTime += Time.deltaTime;
        if (reloadingElapsedTime >= relaodingDelay)
        {
            reloadingElapsedTime = 0;
            unit.FillMag(magazineCapacity);
            grenadeThrow = false;
        }
    }

    private void InstantiadBullet()
    {
        if (startFiring && myTarget != null)
        {
            anim.SetBool("Attacking", false);
            float distance = Vector3.Distance(transform.position, myTarget.position);
            Vector3 deviation = Vector3.zero;

            // Recomputed from the base on every shot, so a doubled radius of 20 becomes 28 with
            // T1I4, which widens the bands below.
            if (upgradesManager.upgradesDic["T1I4"])
            {
                rangeRadious = orgenalRangeRadious*1.4f;
            }

            // Accuracy falls with distance. Inside a third of the range every shot aims 2 units
            // above the target; inside range/1.5 half of them do; beyond that only one in five
            // does (Random.value > 0.8). With rangeRadious 20 the cutoffs are about 6.67 and
            // 13.33. Other shots add a random -10 to 10 offset on X and Z.
            if (distance < rangeRadious / 3)
            {
                Vector3 deviant = new Vector3(0, 2, 0);
                deviation = myTarget.position + deviant;
                bulletProjector.transform.LookAt(deviation);
            }
            else if (distance < rangeRadious / 1.5f)
            {
                if (Random.value > 0.5f)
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
                if (Random.value > 0.8)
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



            // One round is spent per spawned bullet. SetSpeed must come before the bullet's first
            // frame, because its Start reads speed only once.
            unit.SubMag(1);
            M1Bullet bulletTemp = Instantiate(bullet);
            bulletTemp.transform.position = bulletProjector.position;
            bulletTemp.transform.rotation = bulletProjector.rotation;

            bulletTemp.SetDamage(unit.Damage());
            // Without canSlow the bullet keeps whatever slowing value it was spawned with.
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
            // AddForce here uses the default Force mode along shellProjector's up axis.
            tempShell.GetComponent<Rigidbody>().AddForce(shellProjector.up * 200);

            int rand = Random.Range(0, shooting.Length);

            AudioSource tempAS = Instantiate(audioSourcePrefab, transform.position, Quaternion.identity).GetComponent<AudioSource>();
            tempAS.clip = shooting[rand];
            tempAS.Play();

            // Clearing reloadingToggle lets the next emptying play a reload clip again.
            fireEnd = true;
            reloadingToggle = false;
        }
    }

    /// <summary>
    /// Linear scan over unit.enemies that skips destroyed entries. The strict comparison keeps the
    /// earlier entry on ties, and if every entry is null the current target is kept.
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
    /// The three rings match the accuracy bands in InstantiadBullet; rangeRadious stays 0 until
    /// Start has run.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, rangeRadious);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, rangeRadious/1.5f);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, rangeRadious/3);
    }
}
