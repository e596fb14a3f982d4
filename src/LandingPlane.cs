/*
 * Flies a transport toward a point 30 units above dropPosition, turning gradually and moving at
 * most speed units per second. On arrival it starts one coroutine that spawns unitCount units
 * three per second, marks them landing, staggers their lanes and retargets the flight to the
 * LandingEnd object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LandingPlane : MonoBehaviour
{
    public Vector3 dropPosition;
    public Transform dropEnd;
    public int nextTarget;
    Vector3 target;
    //  SPAWN UNIT DATA TD
    public int unitNumber;
    public GameObject[] units;
    public int unitCount;
    public int speed;
    bool droped;
    // Start is called before the first frame update
    void Start()
    {
        droped = false;
        // An object tagged LandingEnd must exist, since dropEnd is taken from the scene.
        dropEnd = GameObject.FindGameObjectWithTag("LandingEnd").transform;
    }

    // Update is called once per frame
    void Update()
    {
        // target starts at Vector3.zero and is only set in the else branch, so the first frame
        // compares against the origin.
        if (Vector3.Distance(transform.position, target) < 0.2f && droped == false)
        {
            Debug.Log("Droping");
            droped = true;

            StartCoroutine(SpawnWave());
        }
        else
        {
            target = new Vector3(dropPosition.x, dropPosition.y + 30, dropPosition.z);
            Quaternion rot = Quaternion.LookRotation(target - transform.position);
            transform.rotation = Quaternion.Slerp(transform.rotation, rot, Time.deltaTime);
            var heading = target - transform.position;
            transform.Translate(Vector3.ClampMagnitude(heading, speed * Time.deltaTime), Space.World);
        }
    }

    IEnumerator SpawnWave()
    {
        float pathcounter = 1;
        for (int i = 1; i <= unitCount; i++)
        {
            Debug.Log(pathcounter/2);
            Transform unit = Instantiate(units[unitNumber], transform.position, Quaternion.identity).transform;
            // pathcounter cycles 1, 2, 3, giving z offsets of 1, 1.5 and 2 and pathSelecter values
            // 1, 2 and 3.
            unit.position = new Vector3(unit.position.x, unit.position.y, unit.position.z + (pathcounter/2) + 0.5f);
            unit.GetComponent<EnemyUnit>().landing = true;
            unit.GetComponent<EnemyUnit>().pathSelecter = (int)pathcounter;
            unit.GetComponent<EnemyUnit>().SetPathCount(nextTarget);
            pathcounter += 1;
            if(pathcounter >= 4)
            {
                pathcounter = 1;
            }

            dropPosition = dropEnd.position;
            // Destroy is requested on every spawn; when the object goes, its coroutine ends with
            // it.
            Destroy(gameObject,10f);
            // The real-time wait keeps spawning at three per second even while timeScale is 0.
            yield return new WaitForSecondsRealtime(0.33333333333f);
        }
    }
}
