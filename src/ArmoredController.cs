/*
 * Drives an armored enemy each frame while its EnemyUnit is alive. When it has a target to shoot,
 * or stands on the last point of its path, it faces the target and fires on a fireRate timer;
 * otherwise it walks the path with its dust object shown. Fire only sets animator flags and
 * startFiring, while InstantiadBullet spawns the bullet, muzzle flash, shell and sound and takes
 * one round from the EnemyUnit magazine. An empty magazine makes Reloading count time until
 * relaodingDelay passes, then refill it to magazineCapacity.
 */
using UnityEngine;

public class ArmoredController : MonoBehaviour
{
    private EnemyUnit enemyUnit;
    public float fireRate = 0.2f;
    public float relaodingDelay = 1f;
    public EnemyArmoredBullet bullet;
    public Shell shell;
    
    public GameObject muzzleFlash;
    public Transform shellProjector;
    public Transform bulletProjector;

    public int magazineCapacity;
    
    float fireElapsedTime;
    float reloadingElapsedTime;

    private Animator anim;

    private bool fireEnd;

    public float waitAnimationToShoot;
    public float waitToAnimationToMove;

    private bool startFiring;

    public AudioClip[] shooting;
    public AudioClip[] reloading;

    public AudioSource audioSourcePrefab;

    private GameObject dust;

    // Start is called before the first frame update
    void Start()
    {
        enemyUnit = GetComponent<EnemyUnit>();
        enemyUnit.FillMag(magazineCapacity);
        anim = GetComponent<Animator>();
        fireEnd = true;
        // Starting the timer at fireRate lets the first aiming frame fire at once: with fireRate
        // 0.2, the first deltaTime already pushes it past 0.2.
        fireElapsedTime = fireRate;

        // The dust object is the third child from the end of the hierarchy, so reordering children
        // changes which object is toggled.
        dust = transform.GetChild(transform.childCount - 3).gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        if(!enemyUnit.IsDead()){
            // Shooting to target in path
            if(enemyUnit.AimAndShoot()){
                
                transform.LookAt(enemyUnit.Target());
                anim.SetBool("Firing", true);
                dust.SetActive(false);

                // Reload time only builds up on frames where the magazine is empty, whether the
                // unit is shooting or walking.
                if(!(enemyUnit.Magazine() <= 0)) {
                    fireElapsedTime += Time.deltaTime;
                    // The timer is set to zero, not reduced by fireRate, so time beyond the
                    // threshold is dropped: at 60 frames per second a 0.2 rate fires about every
                    // 12 frames.
                    if(fireElapsedTime >= fireRate) {
                        fireElapsedTime = 0;
                        fireEnd = false;
                        Fire();
                    }
                }else {
                    Reloading();
                }



                
            // Not Target in range for shooting
            } else {
                // Movement continues until the path's last point, where the unit stops and shoots
                // from its position.
                if(!enemyUnit.LastPointInPath()) {
                    anim.SetBool("Firing", false);
                    enemyUnit.GotoPointInPath();
                    dust.SetActive(true);
                    if(enemyUnit.Magazine() <= 0) {
                        Reloading();
                    }

                } else {
                    // Range adjustments to enemies in path are handled in enemyUnit
                    transform.LookAt(enemyUnit.Target());
                    anim.SetBool("Firing", true);
                    dust.SetActive(false);

                    if(!(enemyUnit.Magazine() <= 0)) {
                        fireElapsedTime += Time.deltaTime;
                        if(fireElapsedTime >= fireRate) {
                            fireElapsedTime = 0;
                            fireEnd = false;
                            Fire();
                        }
                    } else {
                        Reloading();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Nothing fires without a bulletProjector, and each shot restarts the reload timer from zero.
    /// </summary>
    void Fire() {
        if(bulletProjector != null) {
            reloadingElapsedTime = 0;
            anim.SetBool("Attacking", true);
            anim.SetBool("Firing", true);
            startFiring = true;
        }
    }

    void Reloading() {
        reloadingElapsedTime += Time.deltaTime;
        if(reloadingElapsedTime >= relaodingDelay) {
            reloadingElapsedTime = 0;
            enemyUnit.FillMag(magazineCapacity);
        }
    }

    /// <summary>
    /// Does nothing until Fire has set startFiring. Accuracy depends on the target's distance
    /// against the unit's range. With range 30, a target under 10 is always aimed at exactly, under
    /// 15 half the time, and farther only when Random.value exceeds 0.8. Misses aim at the target
    /// plus a horizontal offset of up to 8 on x and z.
    /// </summary>
    void InstantiadBullet() {
        if(startFiring) {
            anim.SetBool("Attacking", false);
            float targetDistance = Vector3.Distance(transform.position, enemyUnit.Target().position);
            //Two first condition make more accuracy and close distances

            Vector3 target = Vector3.zero; 
            float x = UnityEngine.Random.Range(-8f, 8f);
            float z = UnityEngine.Random.Range(-8f, 8f);

            if(targetDistance < enemyUnit.GetRange()/3) { //If the target is very close
                bulletProjector.transform.LookAt(enemyUnit.Target());
            } else if (targetDistance < enemyUnit.GetRange()/2) { // If the target is close
                if(UnityEngine.Random.value > 0.5) {
                    bulletProjector.transform.LookAt(enemyUnit.Target());
                } else {
                    Vector3 error = new Vector3(x, 0, z);
                    target = enemyUnit.Target().position + error;
                    bulletProjector.transform.LookAt(target);
                }
            } else {
                if(UnityEngine.Random.value > 0.8) {
                    bulletProjector.transform.LookAt(enemyUnit.Target());
                } else {
                    Vector3 error = new Vector3(x, 0, z);
                    target = enemyUnit.Target().position + error;
                    bulletProjector.transform.LookAt(target);
                }

            }

            // One round is spent per spawned bullet, and Update reads this count to switch to
            // reloading.
            enemyUnit.SubMag(1);

            EnemyArmoredBullet prefabBullet = Instantiate(bullet);

            prefabBullet.transform.position = bulletProjector.position;
            prefabBullet.transform.rotation = bulletProjector.rotation;
            prefabBullet.SetDamage(enemyUnit.Damage());
            prefabBullet.SetSpeed(enemyUnit.BulletSpeed());
            

            GameObject prefabFlash = Instantiate(muzzleFlash);
            prefabFlash.transform.position = bulletProjector.position;
            prefabFlash.transform.rotation = bulletProjector.rotation;

            if(shellProjector != null) {
                Shell prefabShell = Instantiate(shell);
                prefabShell.transform.position = shellProjector.position;
                
                // The shell prefab needs a Rigidbody; it is pushed once along the projector's up
                // axis.
                prefabShell.GetComponent<Rigidbody>().AddForce(shellProjector.up * 200);
            }

            // The integer Random.Range excludes its upper bound, giving an index from 0 to Length
            // minus 1, so shooting must not be empty.
            int soundNumber = UnityEngine.Random.Range(0, shooting.Length);
            AudioSource bulletSoundPrefab = Instantiate(audioSourcePrefab, transform.position, Quaternion.identity).GetComponent<AudioSource>();
            bulletSoundPrefab.clip = shooting[soundNumber];
            bulletSoundPrefab.Play();

            fireEnd = true;
        }
    }
}
