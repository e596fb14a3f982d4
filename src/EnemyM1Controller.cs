/*
 * Drives a parachuting enemy rifleman. While landing it sinks and raycasts down until it is close
 * to a path-tagged surface, then drops the parachute, enables cc and marks the unit placed. Once
 * placed and alive, each frame it either aims and fires at the EnemyUnit's target, or walks the
 * path and fires only at its last point. Fire only sets animator flags and startFiring;
 * InstantiadBullet spawns the bullet, flash, shell and sound and spends one round. Reloading
 * gathers time while the magazine is empty and refills it after relaodingDelay seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using static System.Math;
using TMPro;

public class EnemyM1Controller : MonoBehaviour
{
    private EnemyUnit enemyUnit;
    public EnemyM1Bullet bullet;
    public Shell shell;
    public GameObject muzzleFlash;
    public Transform shellProjector;
    public Transform bulletProjector;
    /// <summary>
    /// Seconds between shots; fireElapsedTime is compared against it.
    /// </summary>
    public float fireRate = 0.2f;
    public float relaodingDelay = 1f;
    public int magazineCapacity;
    //timer
    float fireElapsedTime;
    float reloadingElapsedTime;
    Animator anim;
    bool fireEnd;
    //delay to settle animation to fire bullet
    public float waitAnimationToShoot;
    //delay to settle animation to move
    public float waitToAnimationToMove;
    bool startFiring;

    public AudioClip[] shooting;
    public AudioClip[] reloading;
    public AudioSource audioSourcePrefab;
    private GameObject dust;
    private RaycastHit collisionHit;
    // Start is called before the first frame update
    void Start()
    {
        enemyUnit = GetComponent<EnemyUnit>();
        enemyUnit.FillMag(magazineCapacity);
        anim = GetComponent<Animator>();
        fireEnd = true;
        // Starting the timer at fireRate lets the first shot go on the first firing frame instead
        // of after a full interval.
        fireElapsedTime = fireRate;
        // The dust object is picked by position, as the third child from the end, so the prefab's
        // child order must keep it there.
        dust = transform.GetChild(transform.childCount - 3).gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        if (enemyUnit.landing == true)
        {
            // The factor of 10 only lengthens the drawn debug ray; the Raycast below uses its own
            // maximum distance of 10.
            var down = transform.TransformDirection(Vector3.down)*10;
            if (Physics.Raycast(transform.position, down, out collisionHit, 10)) {
                if (collisionHit.transform.tag == "EnemyPath" || collisionHit.transform.tag == "EnemyPathBicycle") {
                    Debug.DrawRay(transform.position, down, Color.cyan);
                    float distance = Vector3.Distance(transform.position, collisionHit.point);
                    // Example: a hit 0.4 units below lands the unit; at 0.6 it keeps sinking at
                    // 2.5 units per second until the gap closes.
                    if (distance <= 0.5f)
                    {
                        enemyUnit.landing = false;
                        Debug.Log("DESTROY " + transform.GetChild(transform.childCount - 1).name);
                        Destroy(enemyUnit.parachuteGO);
                        enemyUnit.cc.enabled = true;
                        enemyUnit.SetPlaced(true);
                    }

                }
            } else {
                // With nothing path-tagged or otherwise hit within 10 units below, a unit that has
                // sunk under y = 0 is destroyed.
                if (transform.position.y < 0) {
                    Destroy(transform.gameObject);

                }
            }
            // Skips the descent while paused; Translate defaults to local space, so the drop
            // follows the unit's own down axis.
            if(Time.timeScale > 0)
                transform.Translate(new Vector3(0, -2.5f * Time.deltaTime, 0));


        }
        if (enemyUnit.IsPlaced() && !enemyUnit.IsDead())
        {
            if (enemyUnit.AimAndShoot())
            {
                transform.LookAt(enemyUnit.Target());
                anim.SetBool("Firing", true);
                dust.SetActive(false);
                if (enemyUnit.Magazine() > 0)
                {
                    // The timer advances only on frames spent firing with ammo, so an engagement
                    // resumes from wherever the last one left it.
                    fireElapsedTime += Time.deltaTime;
                    if (fireElapsedTime >= fireRate)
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
            else
            {
                // When not aiming, the unit keeps walking and reloads on the move if empty; at the
                // last path point it fires at the target just as when aiming.
                if (enemyUnit.LastPointInPath() == false)
                {
                    anim.SetBool("Firing", false);
                    enemyUnit.GotoPointInPath();
                    dust.SetActive(true);
                    if (enemyUnit.Magazine() <= 0)
                        Reloading();
                }
                else
                {
                    transform.LookAt(enemyUnit.Target());
                    anim.SetBool("Firing", true);
                    dust.SetActive(false);
                    if (enemyUnit.Magazine() > 0)
                    {
                        fireElapsedTime += Time.deltaTime;
                        if (fireElapsedTime >= fireRate)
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

    /// <summary>
    /// Resetting reloadingElapsedTime means reload time gathered earlier starts over after each
    /// shot.
    /// </summary>
    private void Fire()
    {
        // Without a bulletProjector nothing is set, so no shot is prepared.
        if (bulletProjector != null)
        {
            reloadingElapsedTime = 0f;

            anim.SetBool("Attacking", true);
            anim.SetBool("Firing", true);
            startFiring = true;
        }
    }

    /// <summary>
    /// Runs once per frame while the magazine is empty; at 60 frames per second and a
    /// relaodingDelay of 1, about 60 calls pass before FillMag refills it to magazineCapacity.
    /// </summary>
    private void Reloading()
    {
        reloadingElapsedTime += Time.deltaTime;
        if (reloadingElapsedTime >= relaodingDelay)
        {
            reloadingElapsedTime = 0f;
            // The int overload of Random.Range excludes the upper bound, so rn is a valid index;
            // reloading must hold at least one clip, since Range(0, 0) returns 0 and indexing then
            // throws.
            int rn = Random.Range(0, reloading.Length);
            enemyUnit.SetAudioClip(reloading[rn]);
            enemyUnit.GetAudioSource().Play();
            enemyUnit.FillMag(magazineCapacity);
        }
    }

    /// <summary>
    /// Does nothing until Fire has set startFiring; startFiring stays true once set, so every later
    /// call spawns a shot.
    /// </summary>
    private void InstantiadBullet()
    {
        
        if (startFiring == true)
        {
            anim.SetBool("Attacking", false);
            float distance = Vector3.Distance(transform.position, enemyUnit.Target().position);
            Vector3 targetrand = Vector3.zero;
            float rand1 = Random.Range(-8f, 8f);
            float rand2 = Random.Range(-8f, 8f);


            // Accuracy falls in bands of GetRange. Example with range 30: under 10 units always
            // aims true, under 15 aims true half the time, farther only 20% of the time; misses
            // aim at a point offset up to 8 units on x and z.
            if (distance < (enemyUnit.GetRange() / 3))
            {
                bulletProjector.transform.LookAt(enemyUnit.Target());
            }
            else if (distance < (enemyUnit.GetRange() / 2))
            {
                if (Random.value > 0.5)
                {
                    bulletProjector.transform.LookAt(enemyUnit.Target());
                }
                else
                {
                    Vector3 error = new Vector3(rand1, 0, rand2);
                    targetrand = enemyUnit.Target().position + error;
                    bulletProjector.transform.LookAt(targetrand);
                }
            }
            else
            {
                if (Random.value > 0.8)
                {
                    bulletProjector.transform.LookAt(enemyUnit.Target());
                }
                else
                {
                    Vector3 error = new Vector3(rand1, 0, rand2);
                    targetrand = enemyUnit.Target().position + error;
                    bulletProjector.transform.LookAt(targetrand);
                }
            }
            // One round is spent for each spawned bullet.
            enemyUnit.SubMag(1);

            // bullet
            EnemyM1Bullet m1bullet = Instantiate(bullet);
            m1bullet.transform.position = bulletProjector.position;
            m1bullet.transform.rotation = bulletProjector.rotation;
            m1bullet.SetDamage(enemyUnit.Damage());
            m1bullet.SetSpeed(enemyUnit.BulletSpeed());

            // muzzle flash
            GameObject flashObj = Instantiate(muzzleFlash);
            flashObj.transform.position = bulletProjector.position;
            flashObj.transform.rotation = bulletProjector.rotation;

            if (shellProjector != null)
            {
                // shell
                Component cloneShell = Instantiate(shell);
                cloneShell.transform.position = shellProjector.position;
                // Pushes the ejected shell along the projector's up axis with a force of 200.
                cloneShell.GetComponent<Rigidbody>().AddForce(shellProjector.up * 200);

            }
            // audioSource
            int rn = Random.Range(0, shooting.Length);
            // Each shot gets its own AudioSource instance at the unit's position, playing a random
            // clip from shooting, so overlapping shots do not cut each other off.
            AudioSource audioSource = Instantiate(audioSourcePrefab, transform.position, Quaternion.identity).GetComponent<AudioSource>();
            audioSource.clip = shooting[rn];
            audioSource.Play();
            fireEnd = true;
        }
        
    }
}
