/*
 * Drives a rocket-launcher enemy each frame while it is alive. EnemyUnit decides whether a target
 * is engaged. If one is, the unit faces it and counts time toward fireRate while rounds remain, or
 * counts toward relaodingDelay to refill the magazine. When nothing is engaged, it walks the path,
 * and at the path's end it fires at whatever Target() holds. Fire only sets animator flags and
 * startFiring; InstantiadBullet does the launch: it aims with distance-based scatter, spends a
 * round, spawns a GRBazBullet and a shell, and plays the sound.
 */
using UnityEngine;


/* People with Rocket Launcher */

public class BazookaController : MonoBehaviour
{
    public float fireRate = 0.2f;
    public float relaodingDelay = 1f;
    EnemyUnit enemyUnit;
    public GRBazBullet bullet;
    public Shell shell;
    public Transform shellProjector;
    public Transform bulletProjector;
    public int magazineCapacity;
    float fireElapsedTime;
    float reloadingElapsedTime;
    Animator anim;
    bool fireEnd;
    public float waitAnimationToShoot;
    public float waitToAnimationToMove;
    bool startFiring = false;

    public AudioClip sound;

    //VFX backblast Dust
    private GameObject dust;

    void Start()
    {
        enemyUnit = GetComponent<EnemyUnit>();
        // The magazine is filled here so the first Update can shoot without waiting a reload
        // cycle.
        enemyUnit.FillMag(magazineCapacity);
        anim = GetComponent<Animator>();
        fireEnd = true;
        fireElapsedTime = fireRate; //First shot because fireEllapsedTime > fireRate
        // Takes the third-from-last child as the backblast dust, so the prefab's child order must
        // keep it there: with 10 children that is index 7.
        dust = transform.GetChild(transform.childCount - 3).gameObject;
    }

    void Update()
    {
        if (!enemyUnit.IsDead()) //Unit is not dead
        {
            if (enemyUnit.AimAndShoot())
            {

                transform.LookAt(enemyUnit.Target());
                anim.SetBool("Firing", true);
                // Dust is hidden while firing and shown again only in the walking branch.
                dust.SetActive(false);
                if (enemyUnit.Magazine() > 0) //Unit has ammo
                {
                    fireElapsedTime += Time.deltaTime;
                    if (fireElapsedTime >= fireRate) //Shot time
                    {
                        // Resetting to zero spaces shots by fireRate seconds: at 60 frames per
                        // second and 0.2, about every 12 frames.
                        fireElapsedTime = 0f;
                        fireEnd = false;
                        Fire();
                    }
                }
                else
                {
                    Reloading();
                }
            }
            else
            {
                if (!enemyUnit.LastPointInPath())
                {
                    anim.SetBool("Firing", false);
                    enemyUnit.GotoPointInPath();
                    dust.SetActive(true);
                    // Reloading while walking lets the unit reach its next target with a full
                    // magazine.
                    if (enemyUnit.Magazine() <= 0) //No ammo left from the last target
                        Reloading();
                }
                else //Last point in path
                {
                    // At the last point the unit stops moving and fires at whatever Target()
                    // holds.
                    transform.LookAt(enemyUnit.Target());
                    anim.SetBool("Firing", true);
                    dust.SetActive(false);
                    if (enemyUnit.Magazine() > 0) //Unit has ammo
                    {
                        fireElapsedTime += Time.deltaTime;
                        if (fireElapsedTime >= fireRate) //Shot time
                        {
                            fireElapsedTime = 0f;
                            fireEnd = false;
                            Fire();
                        }
                    }
                    else
                    {
                        Reloading();
                    }
                }
            }
        }
    }
    private void Fire()
    {
        if (bulletProjector != null) //Bullet model
        {
            // Dropping reload progress on each shot means a refill only counts time spent with an
            // empty magazine.
            reloadingElapsedTime = 0f;

            anim.SetBool("Attacking", true);
            anim.SetBool("Firing", true);
            startFiring = true;

        }
    }
    private void Reloading()
    {
        reloadingElapsedTime += Time.deltaTime;
        // Time accumulates only on frames that call Reloading; with a delay of 1 at 60 frames per
        // second, that is about 60 empty frames.
        if (reloadingElapsedTime >= relaodingDelay)
        {
            reloadingElapsedTime = 0f;
            enemyUnit.FillMag(magazineCapacity);
        }
    }
    private void InstantiadBullet()
    {
        if (startFiring)
        {
            anim.SetBool("Attacking", false);
            float distance = Vector3.Distance(transform.position, enemyUnit.Target().position);
            Vector3 localTarget = Vector3.zero;
            // Both offsets are drawn on every shot but used only on a miss; they place the aim up
            // to 8 units off in x and z, and 2 units up.
            float randomX = Random.Range(-8f, 8f);
            float randomZ = Random.Range(-8f, 8f);
            // The bands split the range: with GetRange 30, under 10 always hits 2 units above the
            // target, under 20 hits 90%, and beyond that hits 80%.
            if (distance < enemyUnit.GetRange() / 3) //for range < 33 % 
            {
                Vector3 bazOffset = new Vector3(0, 2, 0);
                localTarget = enemyUnit.Target().position + bazOffset;
                bulletProjector.transform.LookAt(localTarget);
            }
            else if (distance < enemyUnit.GetRange() / 1.5f) //for range 33 < % < 66
            {
                if (Random.value > 0.1) //90% hit
                    bulletProjector.transform.LookAt(enemyUnit.Target());
                else
                {
                    Vector3 bazMissOffet = new Vector3(randomX, 2, randomZ);
                    localTarget = enemyUnit.Target().position + bazMissOffet;
                    bulletProjector.transform.LookAt(localTarget);
                }
            }
            else //for range > 66 %
            {
                if (Random.value > 0.2) //80% hit
                    bulletProjector.transform.LookAt(enemyUnit.Target());
                else
                {
                    Vector3 bazMissFarOffet = new Vector3(randomX, 2, randomZ);
                    localTarget = enemyUnit.Target().position + bazMissFarOffet;
                    bulletProjector.transform.LookAt(localTarget);
                }
            }
            // A round is deducted here rather than in Fire, so the magazine only drops when a
            // rocket actually spawns.
            enemyUnit.SubMag(1);
            GRBazBullet tmp = Instantiate(bullet); //Bullet
            tmp.transform.position = bulletProjector.position;
            tmp.transform.rotation = bulletProjector.rotation;
            tmp.SetDamage(enemyUnit.Damage());
            // GRBazBullet applies speed to its velocity once in its Start, so both setters must be
            // called in the same frame as Instantiate.
            tmp.SetSpeed(enemyUnit.BulletSpeed());
            if (shellProjector != null) //Shell model
            {
                Component tmp2 = Instantiate(shell);
                tmp2.transform.position = shellProjector.position;
                // Kicks the ejected shell along the projector's up axis with a force of 200.
                tmp2.GetComponent<Rigidbody>().AddForce(shellProjector.up * 200);
            }
            // Shares the unit's AudioSource, so setting the clip and playing restarts any sound
            // already on it.
            enemyUnit.SetAudioClip(sound);
            enemyUnit.GetAudioSource().Play();
            fireEnd = true;
        }

    }
}
