using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/* Enemy Generic Unit*/

public class EnemyUnit : MonoBehaviour
{
    //Movement
    public bool placed = false;
    public float speed;
    private float speedTemp;
    Transform path;
    /// <summary>
    /// Index into targets; index 0 is the path root itself, so walking starts at 1.
    /// </summary>
    public int pathCount; //define the next point in the straight
    /// <summary>
    /// Number appended to "Path" to find the lane object; lanes switch between 1 and 32.
    /// </summary>
    public int pathSelecter; //define the straight
    Transform[] targets; //Where to go
    public Transform target; //Where is going for now

    //Atrributes
    public float damage;
    public int bulletSpeed;
    int magazine; //magazine capacity for ammo control

    public int maxHealth;
    float health;
    public Healthbar healthbar;
    Canvas healthBarCanvas;
    bool dead = false;

    float distance;


    //Reward
    public int moneyValue = 10;

    [Header("Air Drop")]
    public LandingPlane lp;
    public bool landing = false;
    public bool parachute = false;
    public GameObject parachuteGO;
    private bool airdrop = false;

    //Targeting system
    public List<GameObject> units; //list of visible units in trigger

    //Money
    Core core;


    //UI
    public GameObject awardText;

    Canvas canvas3d;

    //Death
    public float waitAfterDie;

    //Sfx
    private AudioSource audioSource;

    //Wounded
    bool wounded = false;

    /// <summary>
    /// Firing range, taken as the diameter of the last child's sphere trigger; stays 0 without one.
    /// </summary>
    float rangeRadious = 0;

    //Dust vfx
    public GameObject dust;

    public Collider cc; //Character Collider


    //Mira si hay piedras adelante
    Vector3 rayStartPos;

    /// <summary>
    /// Working lane number used for obstacle dodging; starts equal to pathSelecter.
    /// </summary>
    int lane;

    void Start()
    {

        health = maxHealth;
        healthBarCanvas = healthbar.GetComponent<Canvas>();
        healthBarCanvas.enabled = false;

        // Throws if no object is tagged "Path" plus pathSelecter.
        path = GameObject.FindGameObjectWithTag("Path" + pathSelecter).transform;
        targets = path.GetComponentsInChildren<Transform>();
        pathCount = 1; //First point will be point 1 because Path point is the zero

        // GetComponentsInChildren includes the root, so a lane with no points gives length 1 and
        // index 1 is out of range.
        if (targets.Length != 0)
            target = targets[pathCount].transform;
        // The range trigger must be the last child; SetPlaced and TakeDamage use the same index.
        if (transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>() != null)
            rangeRadious = transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>().radius * 2;
        else
            rangeRadious = 0;


        core = GameObject.FindGameObjectWithTag("Core").GetComponent<Core>();

        canvas3d = GameObject.FindGameObjectWithTag("CanvasWorld").GetComponent<Canvas>();

        audioSource = GetComponent<AudioSource>();


        if (landing)
        {
            dust.SetActive(false);
        }

        cc = GetComponent<Collider>();


        lane = pathSelecter;

        // speedTemp stores the normal speed; the slow and lane-dodge checks compare against it to
        // tell whether a slow is active.
        speedTemp = speed;

    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.U))
        {
            if (healthBarCanvas != null)
                healthBarCanvas.enabled = core.healthUIEnable;
        }
    }

    public Transform Target() { return target; }
    public float Damage() { return damage; }
    public int BulletSpeed() { return bulletSpeed; }
    public float Magazine() { return magazine; }
    public void FillMag(int value) { magazine = value; }
    public void SubMag(int value) { magazine -= value; }

    /// <summary>
    /// True once pathCount has passed the final point, for example pathCount 11 with 11 entries
    /// (root plus 10 points).
    /// </summary>
    public bool LastPointInPath()

    {
        if (pathCount >= targets.Length)
            return true;
        else
            return false;
    }
    /// <summary>
    /// The unit will try to go the next point in this path until he reaches the core
    /// </summary>
    public void GotoPointInPath()
    {
        if (LastPointInPath())
        {
            Debug.Log("unit in the last point ignoring any target");
            // At the end of the path, pending targets are dropped so the unit stops turning toward
            // defenders.
            units.Clear(); //No tarteable because enemy unit is already near the core
            return;
        }


        if (target != null)
        {
            // A defender target is swapped back to the current path point before moving.
            if (target.tag == "Unit")
                target = targets[pathCount].transform;
            distance = Vector3.Distance(transform.position, target.transform.position);
            // The arrival tolerance grows with timeScale so fast-forwarded units do not overshoot
            // and circle the point.
            if (distance > 0.4f * Time.timeScale) //if target is more distant than 0.4 he will go to next position but if he reaches the position then go to next point
            {
                if (target != null)
                {
                    if (!landing)
                    {
                        transform.LookAt(target);
                    }
                    Vector3 dir = target.position - transform.position;
                    Vector3 temp = transform.position + dir.normalized * speed * Time.deltaTime;
                    // Lerp with t = 1 returns temp, so this is a plain step of speed * deltaTime
                    // toward the target.
                    transform.position = Vector3.Lerp(transform.position, temp, 1);

                    rayStartPos = transform.position + new Vector3(0, 2, 0); 
                    Vector3 fwd = transform.TransformDirection(Vector3.forward) * .12f;
                    Debug.DrawRay(rayStartPos, fwd, Color.cyan);
                    RaycastHit hit;
              
                 
                    // Lane changes happen only at points 2 to 9 and only when not slowed; the ray
                    // looks 0.12 ahead, 2 units above the pivot.
                    if (pathCount < 10 && speed == speedTemp && Physics.Raycast(rayStartPos, fwd, out hit, 0.12f) && pathCount>1 && (hit.transform.tag == "Block" || hit.transform.tag == "EnemyUnit"))
                    {
                       
                        if (Random.value < 0.5) //50% der caminos
                            lane = lane + 1;
                        else
                            lane = lane - 1;
                        // Stepping back one point keeps the unit from skipping ahead when it joins
                        // the adjacent lane.
                        if (pathCount > 0)
                            pathCount--;

                        // Keeps the lane number between 1 and 32; a lane with fewer points than
                        // pathCount would throw when indexed.
                        if (lane > 32)
                        {
                            lane--;
                        }
                        else if (lane < 1)
                        {
                            lane++;
                        }

                        path = GameObject.FindGameObjectWithTag("Path" + lane.ToString()).transform;
                        targets = path.GetComponentsInChildren<Transform>();

                        target = targets[pathCount].transform;
                    }



                }
            }
            else
            {
                NextPointInPath();
            }
        }
        else
            target = targets[pathCount].transform;
    }

    /// <summary>
    /// Mark next point as target in the current path
    /// </summary>
    private void NextPointInPath()
    {
        pathCount++;
        // From point 11 onward the unit heads straight for the Core regardless of how long the
        // lane is.
        if (pathCount >= 11)
        {
            target = core.transform;
        }
        else
        {
            target = targets[pathCount].transform; //1st time choose 1 and not 0, this is because there is a element in 0 with the position of the Path
        }
    }

    public void SetPathCount(int value) { StartCoroutine(StartSetPathCount(value)); }

    /// <summary>
    /// Set a specific path
    /// </summary>
    /// <param name="value"></param>
    ///
    public IEnumerator StartSetPathCount(int value)
    {
        // Waits one frame so Start has built targets before the index is applied to an air-dropped
        // unit.
        yield return new WaitForSeconds(0.001f);
        pathCount = value;
        if (targets.Length != 0 && pathCount <= targets.Length - 1)
            target = targets[pathCount].transform;
        else if (target == null)
        {
            Debug.LogError("Error with enemy airborn");
        }
    }
    /// <summary>
    /// Defines if the unit will shoot, reload, advance or wait
    /// </summary>
    /// <returns></returns>
    public bool AimAndShoot()
    {
        // With an empty magazine the first candidate is released and removed so another enemy can
        // claim it.
        if (units.Count > 0 && magazine <= 0) //no ammo. Release the current target
        {
            if (units[0] != null)
            {
                Unit lastTarget = units[0].GetComponent<Unit>();
                if (lastTarget != null)
                {
                    lastTarget.SetTargetMe(null);
                    units.RemoveAt(0);
                }
            }
        }
        if (units.Count > 0 && magazine > 0) //enemies on the area
        {

            if (units[0] != null)
            {
                Unit tmp = units[0].GetComponent<Unit>();
                if (tmp.Targeted() && tmp.TargetMe() != this) //Enemy is targeted for other target and this targeted is not me
                {
                    units.RemoveAt(0);
                    return false;
                }
            }

            if (units[0] != null)
            {
                if (!units[0].GetComponent<Unit>().IsPlaced()) //Enemy Unit is not in tile
                {
                    return false;
                }

                // A dead defender that is still claimed is kept in the list but not shot.
                if (units[0].GetComponent<Unit>().IsDead() && units[0].GetComponent<Unit>().Targeted())
                {               
                        return false;                   
                }

                target = units[0].transform;
                units[0].GetComponent<Unit>().SetTargetMe(this); //Becomes target for a unit so any other won't be THIS Target
                return true; //should shoot
            }
            else
            {
                // Removes destroyed entries; only one entry is pruned per call.
                units.RemoveAt(0);
                return false;
            }
        }
        else if (magazine <= 0) //should reload
        {
            return false;
        }

        return false;
    }
    /// <summary>
    /// Once past the last point the unit ignores new defenders.
    /// </summary>
    public void AddUnit(GameObject value) { if (!LastPointInPath()) units.Add(value); }
    public void RemoveUnit(GameObject value) { units.Remove(value); }
    public bool IsDead() { return dead; }

    // ****Receive Damages Functions

    public void TakeDamage(float value, float bulletForce, Vector3 bulletPos, Unit Attacker)
    {
        health -= value;

        if (healthBarCanvas != null && core.healthUIEnable)
        {
            healthBarCanvas.enabled = true;
        }

        healthbar.UpdateHealthbar(maxHealth, health);

        // The dead flag makes the payout and death handling run once even if several hits land on
        // the same frame.
        if (health <= 0 && !dead)
        {
            dead = true;
            core.EnemyDeadCP(moneyValue);
            // Releases the killer's claim if it was this unit, since that attacker will not be
            // told otherwise.
            if ((Attacker != null) && (Attacker.TargetMe() == this)) //Attack was dealt by another Controller, so I won't recieve dmg messege from the unit I attacked
            {
                Attacker.SetTargetMe(null); // I'm not attacking him anymore
            }
            core.GetComponent<MoneySystem>().Add(moneyValue);

            Destroy(healthbar.gameObject);

            GetComponent<Animator>().enabled = false;

            if (dust != null)
            {
                dust.SetActive(false);
            }
            cc.isTrigger = false;


            GameObject tmpReward = Instantiate(awardText);
            tmpReward.transform.position = transform.position + new Vector3(0, 5, 0);

            // Untagging stops bullets, raycasts and tag lookups from treating the corpse as a live
            // enemy.
            transform.tag = "Untagged";
            if(airdrop)
            {
                Debug.Log("Start drop");
                // Air-dropped reinforcements spawn at the LandingProjector and continue from this
                // unit's current path point.
                LandingPlane tmp = Instantiate(lp, GameObject.FindGameObjectWithTag("LandingProjector").transform.position, Quaternion.identity);
                tmp.dropPosition = this.transform.position;
                tmp.unitCount = 3;
                tmp.unitNumber = 0;
                tmp.nextTarget = this.pathCount;
            }
            // Removing the range trigger drops this corpse from defenders' targeting.
            Destroy(transform.GetChild(transform.childCount - 1).gameObject); //Crash reference in case of something goes wrong with Target
            GetComponent<Rigidbody>().isKinematic = false;
            // The ragdoll is pushed away from the hit point, with strength scaling with the
            // distance between them.
            Vector3 forceDirection = transform.position - bulletPos;
            GetComponent<Rigidbody>().AddForceAtPosition(forceDirection * bulletForce, bulletPos);
            Destroy(this.gameObject, waitAfterDie);
        }
    }

    public void SetAudioClip(AudioClip value)
    {
        audioSource.clip = value;
    }
    public AudioSource GetAudioSource() { return audioSource; }


    /// <summary>
    /// Applies only once per unit; later calls are ignored.
    /// </summary>
    public void SetMGEffect(float value)
    {
        if (!wounded)
        {
            speed *= value;
            speedTemp *= value;
            wounded = true;
        }
    }

    public void SlowSpeed(float prec)
    {
        speedTemp = speed;
        speed *= prec;
    }
    public void SlowEffect(float slow)
    {
        // Stacked slows are ignored until ResetSpeed restores the stored speed after 3 seconds;
        // speed never falls below 1.
        if (speed == speedTemp) //First slow
        {
            speed = speedTemp;
            speed -= slow;
            if (speed <= 0)
            {
                speed = 1f;
            }

            StartCoroutine(ResetSpeed());
        }
    }
    public IEnumerator ResetSpeed()
    {
        yield return new WaitForSeconds(3f);
        speed = speedTemp;
    }

    public float GetRange() { return rangeRadious; }

    public void SetAirDrop()
    {
        airdrop = true;
    }


    public void SetPlaced(bool value)
    {
        placed = value;
        if (dust != null)
        {
            dust.SetActive(true);
        }
        // Enables the range trigger on the last child, whether it is a sphere or a mesh collider.
        if (transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>() != null)
        {
            transform.GetChild(transform.childCount - 1).GetComponent<SphereCollider>().enabled = true;//COLLIDER
        }
        else
        {
            if (transform.GetChild(transform.childCount - 1).GetComponent<MeshCollider>() != null)
                transform.GetChild(transform.childCount - 1).GetComponent<MeshCollider>().enabled = true;//COLLIDER
        }

    }
    public bool IsPlaced()
    {
        if (placed)
            return true;
        return false;
    }

}
