/*
 * Drives a ranged unit: while the Unit is landing, it lowers the object until a downward ray finds
 * a CanPlaceOn surface within 0.05, then marks it placed. While placed and alive, it keeps a
 * target from the Unit's enemy list, faces it and runs the fire and reload timers. Fire only
 * raises startFiring and the animator flags. InstantiadBullet makes the actual shot: it aims with
 * distance-based spread, spends one round from the Unit's magazine and spawns the bullet, muzzle
 * flash, shell and sound. Magazine state and the enemy list live on the Unit component.
 */
using UnityEngine;
using UnityEngine.AI;

public class UnitArmordController : MonoBehaviour
{
    public UnitArmordBullet bullet;
    public Shell shell;
    public GameObject muzzleFlash;
    public Transform bulletProjector;
    public Transform shellProjector;
    public int magazineCapacity;
    /// <summary>
    /// Seconds of Reloading calls with an empty magazine before the magazine is refilled to
    /// magazineCapacity.
    /// </summary>
    public float relaodingDelay = 1f;
    public Transform myTarget;
    /// <summary>
    /// Time since the last shot; Fire resets it to 0.
    /// </summary>
    private float fireElapsedTime;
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

    /// <summary>
    /// Twice the range collider's radius. InstantiadBullet compares the target distance against
    /// thirds of this value to pick the aim spread.
    /// </summary>
    private float rangeRadious;
    private RaycastHit collisionHit;
    void Start()
    {
        unit = GetComponent<Unit>();
        anim = transform.GetComponent<Animator>();
        myTarget = null;
        // The last child is treated as the range collider. Without a SphereCollider there,
        // rangeRadious is 0, so every distance falls into the widest-spread branch.
        if (transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>() != null)
        {
            rangeRadious = transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>().radius * 2;
        }
        else
        {
            rangeRadious = 0;
        }
        unit.FillMag(magazineCapacity);
        // Starts the timer at unit.fireRate so the first shot after placement need not wait a full
        // interval.
        fireElapsedTime = unit.fireRate;
    }

    // Update is called once per frame
    void Update()
    {
        if (unit.landing)
        {
            // Casts 10 units along the object's local down. Once the hit point on a CanPlaceOn
            // surface is within 0.05, landing ends: child 16 is destroyed, child 15's
            // SphereCollider is enabled and the Unit is marked placed. These child indices must
            // match the object's hierarchy.
            Vector3 down = transform.TransformDirection(Vector3.down) * 10f;
            if (Physics.Raycast(transform.position, down, out collisionHit, 10f))
            {
                if (collisionHit.transform.tag == "CanPlaceOn")
                {
                    Debug.DrawRay(transform.position, down, Color.cyan);
                    if (Vector3.Distance(transform.position, collisionHit.point) <= 0.05f)
                    {

                        Debug.Log("DESTROY " + transform.GetChild(16).name);
                        Destroy(transform.GetChild(16).gameObject);
                        transform.GetChild(15).GetComponent<SphereCollider>().enabled = true;
                        unit.landing = false;
                        unit.SetPlaced(true);
                    }
                }
            }
            // Descends 0.05 units per frame in local space, including the frame on which landing
            // ends.
            transform.Translate(new Vector3(0, -0.05f, 0));
        }
        if (unit.IsPlaced() && !unit.IsDead())
        {
            if (unit.EnemiesCount() >= 1)
            {
                // Getting a target takes a frame of its own. A destroyed first entry is removed
                // (one per frame); otherwise entry 0 becomes the target and the frame ends.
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
                    // Switches to the nearest live enemy every frame, before the dead check, so
                    // that check applies to the new target.
                    ClosestEnemy();
                    if (myTarget.GetComponent<EnemyUnit>().IsDead())
                    {
                        unit.RemoveEnemy(myTarget.gameObject);
                        myTarget = null;
                        return;
                    }
                    transform.LookAt(myTarget);
                    anim.SetBool("Firing", true);
                    fireElapsedTime += Time.deltaTime;
                    // A shot needs both the full interval and a round left. Fire resets the timer,
                    // but the round is spent later in InstantiadBullet.
                    if (fireElapsedTime >= unit.FireRate() && unit.Magazine() > 0)
                    {
                        anim.SetBool("Relaoding", false);
                        fireElapsedTime = 0;
                        fireEnd = false;
                        Fire();
                        return;
                    }
                    // With an empty magazine, the reload timer advances only on frames that reach
                    // this call.
                    if (unit.Magazine() <= 0)
                    {
                        Reloading();
                        return;
                    }
                }
            }
            else
            {
                // With no enemies, the target is dropped and an empty magazine keeps reloading, so
                // the unit is ready when the next enemy arrives.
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
    /// Only arms the shot and restarts the reload timer; no bullet is spawned here.
    /// </summary>
    private void Fire()
    {
        if (bulletProjector != null)
        {
            startFiring = true;
            anim.SetBool("Firing", true);
            anim.SetBool("Attacking", true);
            reloadingElapsedTime = 0f;

        }
    }
    /// <summary>
    /// Sets the reload animation and adds this frame's time. For example, with relaodingDelay 1 at
    /// 60 frames per second, the magazine refills after about 60 calls.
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
    /// Spawns one shot when Fire has armed it and a target remains. It aims the projector, spends
    /// one round, and hands the new bullet the Unit's damage, bullet speed and attacker, plus its
    /// slowing if the Unit can slow. These are set before the bullet's Start runs.
    /// </summary>
    private void InstantiadBullet()
    {
        if (startFiring && myTarget!=null)
        {
            anim.SetBool("Attacking", false);

            float distance = Vector3.Distance(transform.position, myTarget.position);
            Vector3 targetAt = Vector3.zero;
            Vector3 offset = Vector3.zero;
            // Spread by distance, for rangeRadious 30: under 10 the unit always aims 2 units above
            // the target, under 20 it does so half the time, and beyond that only 20% of the time.
            // Otherwise the aim point is shifted by up to 10 units in x and z.
            if (distance < rangeRadious / 3)
            {
                offset = new Vector3(0, 2, 0);
                targetAt = myTarget.position + offset;
                bulletProjector.transform.LookAt(targetAt);
            }
            else if (distance < rangeRadious / 1.5f)
            {
                if (Random.value > 0.5)
                {
                    offset = new Vector3(0, 2, 0);
                    targetAt = myTarget.position + offset;
                    bulletProjector.transform.LookAt(targetAt);
                }
                else
                {
                    offset = new Vector3(Random.RandomRange(-10f, 10f), 2, Random.RandomRange(-10f, 10f));
                    targetAt = myTarget.position + offset;
                    bulletProjector.transform.LookAt(targetAt);
                }
            }
            else
            {
                if (Random.value > 0.8)
                {
                    offset = new Vector3(0, 2, 0);
                    targetAt = myTarget.position + offset;
                    bulletProjector.transform.LookAt(targetAt);
                }
                else
                {
                    offset = new Vector3(Random.RandomRange(-10f, 10f), 2, Random.RandomRange(-10f, 10f));
                    targetAt = myTarget.position + offset;
                    bulletProjector.transform.LookAt(targetAt);
                }


            }
            unit.SubMag(1);
            UnitArmordBullet projectile = Instantiate(bullet);
            projectile.transform.position = bulletProjector.position;
            projectile.transform.rotation = bulletProjector.rotation;
            projectile.SetDamage(unit.Damage());
            projectile.SetSpeed(unit.BulletSpeed());
            if (unit.canSlow)
            {
                projectile.SetSlowing(unit.slowingSpeed);
            }
            projectile.SetAttacker(unit);

            GameObject objPart = Instantiate(muzzleFlash);
            objPart.transform.position = bulletProjector.position;
            objPart.transform.rotation = bulletProjector.rotation;

            Shell s = Instantiate(shell);
            s.transform.position = shellProjector.position;
            // Ejects the shell along the shell projector's up axis with force 200.
            s.GetComponent<Rigidbody>().AddForce(shellProjector.up * 200);


            int shootSoundIndx = Random.Range(0, shooting.Length);
            // Plays a random clip from shooting on a new AudioSource instance at the unit's
            // position.
            AudioSource audioSource = Instantiate(audioSourcePrefab, transform.position, Quaternion.identity).GetComponent<AudioSource>();
            audioSource.clip = shooting[shootSoundIndx];
            audioSource.Play();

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
