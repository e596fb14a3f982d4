/*
 * Lands a unit, then while it is placed and alive targets, fires and reloads through the Unit's
 * magazine and enemy list, spawning USBazBullet area projectiles. Upgrade flags in the
 * UpgradesManager found by tag change each shot: T2I1 doubles the blast radius and T3I0 sets
 * slowing to 5. A left mouse click starts a coroutine that, 0.2 seconds later, spawns an upgrade
 * effect for each active upgrade not yet shown. Fire only arms the shot; InstantiadBullet spawns
 * it and plays the sound through the Unit's own AudioSource.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class UnitBazController : MonoBehaviour
{
    public USBazBullet bullet;
    public Shell shell;
    public Transform shellProjector;
    public Transform bulletProjector;
    public int magazineCapacity;
    public float relaodingDelay = 1f;
    public Transform myTarget;
    private float fireElapsedTime;
    private Unit unit;
    private float reloadingElapsedTime;
    private Animator anim;
    private bool fireEnd;
    public float waitAnimationToShoot;
    public float waitToAnimationToMove;
    private bool startFiring;
    public AudioClip sound;

    private float rangeRadious;
    private RaycastHit collisionHit;

    public UpgradesManager upgradesManager;
    /// <summary>
    /// Record whether the effect for each upgrade has already been shown, so each effect appears at
    /// most once per unit.
    /// </summary>
    private bool T2I1;
    private bool T3I0;
    void Start()
    {
        upgradesManager = GameObject.FindGameObjectWithTag("UpgradesManager").GetComponent<UpgradesManager>();
        unit = GetComponent<Unit>();
        anim = transform.GetComponent<Animator>();
        myTarget = null;
        // The last child is treated as the range collider. Its diameter picks the aim spread, and
        // it is 0 when that child has no SphereCollider.
        if (transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>() != null)
        {
            rangeRadious = transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>().radius * 2;
        }
        else
        {
            rangeRadious = 0;
        }
        unit.FillMag(magazineCapacity);
        fireElapsedTime = unit.fireRate;
    }

    // Update is called once per frame
    void Update()
    {
        // Every left click, wherever it lands, starts a new PassiveTrigger coroutine.
        if(Input.GetMouseButtonDown(0))
        {
            StartCoroutine(PassiveTrigger());
        }
        if (unit.landing)
        {
            // Casts 10 units along local down and logs the distance each frame a CanPlaceOn
            // surface is hit. Within 0.05, child 16 is destroyed, child 15's SphereCollider is
            // enabled and the Unit is marked placed.
            Vector3 down = transform.TransformDirection(Vector3.down) * 10f;
            if (Physics.Raycast(transform.position, down, out collisionHit, 10f))
            {
                if (collisionHit.transform.tag == "CanPlaceOn")
                {
                    Debug.DrawRay(transform.position, down, Color.cyan);
                    float dis = Vector3.Distance(transform.position, collisionHit.point);
                    Debug.Log("DIS: " + dis);
                    if (dis <= 0.05f)
                    {

                        Debug.Log("DESTROY " + transform.GetChild(16).name);
                        Destroy(transform.GetChild(16).gameObject);
                        transform.GetChild(15).GetComponent<SphereCollider>().enabled = true;
                        unit.landing = false;
                        unit.SetPlaced(true);
                    }
                }
            }
            // Descends 0.02 units per frame in local space, slower than the armored unit.
            transform.Translate(new Vector3(0, -0.02f, 0));
        }
        if (unit.IsPlaced() && !unit.IsDead())
        {
            // The fire timer advances every frame while placed, even with no target. So once a
            // full interval has passed, the first shot at a new target needs no further wait.
            fireElapsedTime += Time.deltaTime;
            if (unit.EnemiesCount() >= 1)
            {
                // Getting a target takes a frame of its own. A destroyed first entry is removed,
                // one per frame; otherwise entry 0 becomes the target.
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
                    // Switches to the nearest live enemy before the dead check, so that check
                    // applies to the new target.
                    ClosestEnemy();
                    if (myTarget.GetComponent<EnemyUnit>().IsDead())
                    {
                        unit.RemoveEnemy(myTarget.gameObject);
                        myTarget = null;
                        return;
                    }
                    transform.LookAt(myTarget);
                    anim.SetBool("Firing", true);

                    // A shot needs the interval and a round left. The round itself is spent later
                    // in InstantiadBullet.
                    if (fireElapsedTime >= unit.FireRate() && unit.Magazine() > 0)
                    {
                        anim.SetBool("Relaoding", false);
                        fireElapsedTime = 0;
                        fireEnd = false;
                        Fire();
                        return;
                    }
                    // With an empty magazine, the reload timer only advances on frames that reach
                    // this call.
                    if (unit.Magazine() <= 0)
                    {
                        anim.SetBool("Attacking", false);
                        Reloading();
                        return;
                    }
                }
            }
            else
            {
                // With no enemies, the target is dropped and an empty magazine keeps reloading.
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
    /// Waits 0.2 seconds, then checks both upgrade keys. Indexing upgradesDic throws
    /// KeyNotFoundException if a key is absent, so both keys must be present.
    /// </summary>
    IEnumerator PassiveTrigger()
    {
        yield return new WaitForSeconds(0.2f);
        if(upgradesManager.upgradesDic["T2I1"] && !T2I1)
        {
            Debug.Log("PASSIVE FOR M1");
            T2I1 = true;
            upgradesManager.InstantiateEffect(this.transform.position);
        }
         if(upgradesManager.upgradesDic["T3I0"] && !T3I0)
        {
            Debug.Log("PASSIVE FOR Bazooka");
            T3I0 = true;
            upgradesManager.InstantiateEffect(this.transform.position);
        }
    }
    /// <summary>
    /// Only arms the shot and restarts the reload timer; no projectile is spawned here.
    /// </summary>
    private void Fire()
    {
        if (bulletProjector != null)
        {
            anim.SetBool("Attacking", true);
            anim.SetBool("Firing", true);

            reloadingElapsedTime = 0f;
            startFiring = true;

        }
    }
    /// <summary>
    /// Adds this frame's time and refills to magazineCapacity once relaodingDelay is reached, then
    /// restarts the count.
    /// </summary>
    private void Reloading()
    {
        anim.SetBool("Attacking", false);
        anim.SetBool("Relaoding", true);
        anim.SetBool("Attacking", false);
        reloadingElapsedTime += Time.deltaTime;
        if (reloadingElapsedTime >= relaodingDelay)
        {
            reloadingElapsedTime = 0;
            unit.FillMag(magazineCapacity);
        }


    }
    /// <summary>
    /// Spawns one projectile when Fire has armed it and a target remains. It aims, spends one
    /// round, configures the projectile before its Start runs, ejects a shell and plays the sound.
    /// </summary>
    private void InstantiadBullet()
    {
        if (startFiring && myTarget != null)
        {
            anim.SetBool("Attacking", false);

            float distance = Vector3.Distance(transform.position, myTarget.position);
            Vector3 targetAt = Vector3.zero;
            // Spread by distance, for rangeRadious 30: under 10 the unit aims straight at the
            // target's pivot. Under 20 it aims 2 units above the target 90% of the time, and
            // beyond that 80% of the time. Otherwise x and z shift by up to 10.
            if (distance < rangeRadious / 3)
            {

                bulletProjector.transform.LookAt(myTarget);
            }
            else if (distance < rangeRadious / 1.5f)
            {
                if (Random.value > 0.1)
                {
                    Vector3 offset = new Vector3(0, 2, 0);
                    targetAt = myTarget.position + offset;
                    bulletProjector.transform.LookAt(targetAt);
                }
                else
                {
                    Vector3 offset = new Vector3(Random.RandomRange(-10f, 10f), 2, Random.RandomRange(-10f, 10f));
                    targetAt = myTarget.position + offset;
                    bulletProjector.transform.LookAt(targetAt);
                }
            }
            else
            {
                if (Random.value > 0.2)
                {
                    Vector3 offset = new Vector3(0, 2, 0);
                    targetAt = myTarget.position + offset;
                    bulletProjector.transform.LookAt(targetAt);
                }
                else
                {
                    Vector3 offset = new Vector3(Random.RandomRange(-10f, 10f), 2, Random.RandomRange(-10f, 10f));
                    targetAt = myTarget.position + offset;
                    bulletProjector.transform.LookAt(targetAt);
                }


            }
            unit.SubMag(1);
            USBazBullet projectile = Instantiate(bullet);
            projectile.transform.position = bulletProjector.position;
            projectile.transform.rotation = bulletProjector.rotation;
            projectile.SetDamage(unit.Damage());
            if (unit.canSlow)
            {
                projectile.SetSlowing(unit.slowingSpeed);
            }
            // T2I1 doubles this projectile's damageRadius and sets daubleRad. Together these widen
            // the inner ring from damageRadius/3 to 2*damageRadius/4.5, but every ring's damage is
            // divided by 1.5.
            if (upgradesManager.upgradesDic["T2I1"])
            {
                projectile.damageRadius *= 2f;
                projectile.daubleRad = true;
            }
            // This runs after the canSlow check, so with T3I0 the slowing is 5 whatever the Unit's
            // slowingSpeed is.
            if(upgradesManager.upgradesDic["T3I0"]) {
                projectile.SetSlowing(5.0f);
            }
            projectile.SetSpeed(unit.BulletSpeed());
            projectile.SetAttacker(unit);

            // The shell is optional here; without a shellProjector no shell is spawned.
            if (shellProjector != null)
            {
                Shell s = Instantiate(shell);
                s.transform.position = shellProjector.position;
                s.GetComponent<Rigidbody>().AddForce(shellProjector.up * 200);
            }
            // The shot sound is played on the Unit's own AudioSource, not on a new instance.
            unit.SetAudioClip(sound);
            unit.GetAudioSource().Play();

            fireEnd = true;
        }
    }
    /// <summary>
    /// Retargets to the nearest non-null object in unit.enemies. If every entry is null, myTarget
    /// keeps its current value.
    /// </summary>
    private void ClosestEnemy()
    {
        GameObject tMin = null;
        float minDist = Mathf.Infinity;
        var currentPos = transform.position;
        foreach (GameObject enemy in unit.enemies)
        {
            if (enemy != null)
            {
                float dist = Vector3.Distance(currentPos, enemy.transform.position);
                if (dist < minDist)
                {
                    tMin = enemy;
                    minDist = dist;
                }
            }
        }
        if (tMin != null)
        {
            myTarget = tMin.transform;
        }

    }
}
