/*
 * Flies at height 12 to a fixed drop point, releases one bomb there, then heads for the object
 * tagged LandingEnd.
 */
using UnityEngine;

public class TsarPlane : MonoBehaviour
{
    private Vector3 dropPosition;
    private Transform dropEnd;
    private Vector3 target;
    public TsarBomb bomb;
    public int speed;
    private bool droped;
    void Start()
    {
        dropPosition = new Vector3(0, 12, 7.5f);
        droped = false;
        dropEnd = GameObject.FindGameObjectWithTag("LandingEnd").transform;
    }

    // Update is called once per frame
    void Update()
    {
        // The last step stops on the point, so the plane comes within the 0.2 tolerance at any speed.
        if (Vector3.Distance(transform.position, target) < .2f && droped==false)
        {
            Debug.Log("Droping");
            droped = true;
            Drop();
        }
        else
        {
            target = new Vector3(dropPosition.x, 12, dropPosition.z);
            Quaternion targetRotation = Quaternion.LookRotation(target - transform.position);
            // Slerp by Time.deltaTime turns a share of the remaining angle each frame, so the nose
            // catches up gradually, while ClampMagnitude caps each step at speed times deltaTime.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime);
            Vector3 moveDir = target - transform.position;
            transform.Translate(Vector3.ClampMagnitude(moveDir, speed * Time.deltaTime), Space.World);
        }
    }

    void Drop()
    {
        // Retargeting after the spawn sends the plane on toward LandingEnd, whose height is
        // ignored.
        Instantiate(bomb, transform.position, Quaternion.Euler(new Vector3(-90, 0, 0)));
        dropPosition = dropEnd.position;
    }

}
