/*
 * Drives a unit straight at the nearest enemy. Within 0.1 units of it, the unit damages each
 * EnemyUnit inside radious with falloff, spawns an explosion and a sound, and destroys itself.
 * Update handles targeting, a short detour when a Block-tagged object is just ahead, movement and
 * the blast, in that order. The GoAway coroutine toggles goAway, which steers movement across
 * frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitBicycleController : MonoBehaviour
{
    private Unit unit;

    public float radious;
    public float damage;
    public float force;
    public GameObject explosion;
    public Transform myTarget;
    public float speed;
    private Vector3 rayStartPos;
    private bool goAway;
    private UpgradesManager upgradesManager;
    public AudioClip[] explosionsAudio;
    public AudioSource audioSourcePrefab;


    // Start is called before the first frame update
    void Start()
    {
        upgradesManager = GameObject.FindGameObjectWithTag("UpgradesManager").GetComponent<UpgradesManager>();
        unit = GetComponent<Unit>();
        myTarget = null;

        // With the T2I2 upgrade the unit's health is set to 150 at spawn.
        if(upgradesManager.upgradesDic["T2I2"])
        {
            unit.health = 150f;
        }
    }


    // Update is called once per frame
    void Update()
    {
        if (unit.IsPlaced() && !unit.IsDead() && unit.EnemiesCount() >= 1)
        {
            if (myTarget == null)
            {
                if (unit.GetEnemy(0) == null)
                {
                    unit.RemoveEnemyAt(0);
                    return;
                }
                // There is no return here, but movement still waits for the next frame because it
                // lives in the else branch.
                myTarget = unit.GetEnemy(0).transform;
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
                    transform.LookAt(myTarget);

                    Vector3 langth = myTarget.position - transform.position;


                    // The probe starts 2 units up and sweeps a radius-5 sphere only 0.12 units
                    // forward, so it reacts only to a Block almost touching that sphere; the
                    // scaled direction just sets the debug ray's length.
                    rayStartPos = transform.position + new Vector3(0, 2, 0);
                    Vector3 rayDerection = transform.TransformDirection(Vector3.forward) * 10;
                    Debug.DrawRay(rayStartPos, rayDerection, Color.cyan);
                    RaycastHit hit;
                    if (Physics.SphereCast(rayStartPos, 5, rayDerection, out hit, 0.12f))
                    {
                        if(hit.transform.tag == "Block")
                        {
                            Debug.Log("Block Infront");
                            // Every frame the block is still detected starts another GoAway, and
                            // the first of them to finish clears goAway after 0.8 seconds.
                            StartCoroutine(GoAway());
                        }
                    }

                    if(goAway)
                    {
                        // The detour heads for a point 100 units past the target on X, at the
                        // target's height and this unit's Z. From (0,0,0) with the target at
                        // (10,0,50), that point is (110,0,0), so the unit moves along +X.
                        Vector3 temp = new Vector3(myTarget.position.x + 100, myTarget.position.y, transform.position.z);
                        transform.LookAt(temp);
                        Vector3 awayLength = temp - transform.position;
                        transform.Translate(awayLength.normalized * speed * Time.deltaTime, Space.World);
                    }
                    else
                    {
                        // World-space step toward the target at speed units per second.
                        transform.Translate(langth.normalized * speed * Time.deltaTime, Space.World);
                    }



                    // The blast fires when the two pivots are within 0.1 units of each other.
                    if (Vector3.Distance(transform.position, myTarget.transform.position) <= 0.1f)
                    {
                        Collider[] enemies = Physics.OverlapSphere(transform.position, radious);
                        foreach (Collider enemy in enemies)
                        {
                            if (enemy.GetComponent<EnemyUnit>() != null)
                            {
                                float dist = Vector3.Distance(transform.position, enemy.transform.position);
                                // Falloff by centre distance: with radious 9 and damage 90, an
                                // enemy at 2 takes 90, at 5 takes 45 and at 7 takes 30. Colliders
                                // returned by OverlapSphere whose centre lies at or beyond radious
                                // take nothing.
                                if (dist < radious / 3f)
                                {
                                    enemy.GetComponent<EnemyUnit>().TakeDamage(damage, force, transform.position, unit);
                                }
                                else if (dist < radious / 1.5)
                                {
                                    enemy.GetComponent<EnemyUnit>().TakeDamage(damage / 2, force, transform.position, unit);
                                }
                                else if (dist < radious)
                                {
                                    enemy.GetComponent<EnemyUnit>().TakeDamage(damage / 3, force, transform.position, unit);
                                }
                            }
                        }
                        GameObject blowUp = Instantiate(explosion, transform.position, Quaternion.identity);
                        int rand = Random.Range(0, explosionsAudio.Length);
                        AudioSource tempAS = Instantiate(audioSourcePrefab, transform.position, Quaternion.identity).GetComponent<AudioSource>();
                        tempAS.clip = explosionsAudio[rand];
                        tempAS.Play();
                        Destroy(blowUp, 1f);
                        Destroy(gameObject);
                    }
                }
            }
        }
    }

    IEnumerator GoAway()
    {
        goAway = true;
        yield return new WaitForSeconds(0.8f);
        goAway = false;
    }

    /// <summary>
    /// Same nearest-enemy scan as the gun controllers: null entries are skipped, the earlier entry
    /// wins ties and the target is unchanged if none remain.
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
}
