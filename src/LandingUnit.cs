/*
 * Flies like LandingPlane toward a point 30 units above dropPosition and spawns unitCount landing
 * units three per second on arrival. Between spawns it heads for lastDrop, and only after the
 * final unit does it head for the LandingEnd object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LandingUnit : MonoBehaviour
{
    public Vector3 dropPosition;
    public Vector3 lastDrop;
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
        dropEnd = GameObject.FindGameObjectWithTag("LandingEnd").transform;
    }

    // Update is called once per frame
    void Update()
    {
        // The arrival radius scales with timeScale: at 2 it is 0.4 units, and at 0 nothing can
        // arrive because a distance is never negative.
        if (Vector3.Distance(transform.position, target) < 0.2f * Time.timeScale && droped == false)
        {
            Debug.Log("Droping");
            droped = true;
            
            StartCoroutine(SpawnWave());
        }
        else
        {
            // target is rebuilt each frame from dropPosition, so changes made by SpawnWave
            // redirect the flight on the next frame.
            target = new Vector3(dropPosition.x, dropPosition.y + 30, dropPosition.z);
            var lookPos = target - transform.position;
            var rotation = Quaternion.LookRotation(lookPos);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime);
           var heading = target - transform.position;
            transform.Translate(Vector3.ClampMagnitude(heading, speed * Time.deltaTime),Space.World);
        }
    }

    IEnumerator SpawnWave()
    {
        for (int i = 1; i <= unitCount; i++)
        {
            Transform unit = Instantiate(units[unitNumber], transform.position, Quaternion.identity).transform;
            unit.GetComponent<Unit>().landing = true;

            // Example with unitCount 3: after spawns 1 and 2 dropPosition becomes lastDrop, and
            // after spawn 3 it becomes dropEnd.
            if (i >= unitCount)
            {
                dropPosition = dropEnd.position;
            }
            else
            {
                dropPosition = lastDrop;
            }
            Destroy(gameObject,10f);
            yield return new WaitForSecondsRealtime(0.33333333333f);
        }
    }
}
