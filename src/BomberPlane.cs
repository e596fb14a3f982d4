/*
 * Flies toward a point 30 units above dropPosition, turning with Slerp and moving at most speed
 * times deltaTime per frame. On first arrival, DropBomb starts once. It drops unitCount bombs a
 * third of a real second apart and moves dropPosition to lastDrop, then to the LandingEnd object's
 * position after the last bomb, so Update keeps steering the plane there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BomberPlane : MonoBehaviour
{
    public Vector3 dropPosition;
    public Vector3 lastDrop;
    public Transform dropEnd;
    public int nextTarget = 0;
    Vector3 target;
    public int unitNumber;
    public Bomb bomb;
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
        // The arrival distance scales with timeScale, since faster time means longer steps per
        // frame.
        if (Vector3.Distance(transform.position, target) < 0.2f*Time.timeScale && droped == false) {
            droped = true;
            StartCoroutine(DropBomb());
        }else {
            target = new Vector3(dropPosition.x, dropPosition.y + 30, dropPosition.z);
            
            Quaternion toRotate = Quaternion.LookRotation(target - transform.position);
            transform.rotation = Quaternion.Slerp(transform.rotation, toRotate, Time.deltaTime * 10f);
        
            Vector3 to = (target - transform.position);
            transform.Translate(Vector3.ClampMagnitude(to, speed * Time.deltaTime), Space.World);
        }
    }

    IEnumerator DropBomb() {
        for (int i = 1; i <= unitCount; i++) {
                Instantiate(bomb, 
                this.transform.position, 
                Quaternion.Euler(new Vector3(-90, 0, 0)));
            if(i >= unitCount) {
                dropPosition = dropEnd.position;
            }else {
                dropPosition = lastDrop;
            }
                Destroy(this.gameObject, 10f);
            // Waiting in real time keeps the bomb spacing independent of timeScale.
            yield return new WaitForSecondsRealtime(0.33333334f);
            
        }
    }
}
