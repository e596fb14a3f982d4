using UnityEngine;
using TMPro;

/// <summary>
/// Walks its tent's medic to the weakest wounded unit, heals it in timed ticks, then walks back and
/// idles near the tent.
/// </summary>
public class MedicSoldierController : MonoBehaviour
{
    public MedicTentController myTent;  // Reference to the CurrentMedicTent

    public Unit u;                      // Reference to the Unit the Unit is currently healing

    public int speed;                  // Speed of the Unit
    private float distance;            // The current distance to the next goal

    public Transform myTarget;         // The position for the Unit to move towards.

    private float healingElapsedTime;
    public float healRate;

    private Animator anim;
    RaycastHit collisionHit;

    bool goingUp;

    public LayerMask layerMask;

    // Upgrades
    private UpgradesManager upgradesManager;

    void Start()
    {
        upgradesManager = GameObject.FindGameObjectWithTag("UpgradesManager").GetComponent<UpgradesManager>();

        goingUp = true;

        anim = GetComponent<Animator>();
    }

    void Update()
    {
        // The target is picked again every frame, so a unit that becomes weaker mid-walk takes
        // over as the target.
        u = myTent.GetWoundedUnit();

        if (u != null && !u.IsDead())
        {
            // Check if the unit has a healer
            if (u.Healer() == null)
            {
                // The first medic to reach an unclaimed unit claims it; other medics pass the
                // healer check below only if they are that healer.
                u.SetHealer(this);
            }

            // Check if it is near the unit
            if (!NearUnit(u.transform) && !u.IsDead() && u.Healer() == this)
            {
                // Go to Unit
                GoToUnit();
                return;
            }
            else if (u.Healer() == this)
            {
                // Once it is within 3 units, the unit is marked as under healing every frame until
                // a tick ends.
                u.SetUnderHealing(true);        // The Unit is now being Healed

                anim.SetBool("Healing", true);
                anim.SetBool("Moving", false);

                healingElapsedTime += Time.deltaTime;

                // Healing happens once per healRate seconds; the timer keeps running across frames
                // until then.
                if (healingElapsedTime >= healRate)
                {
                    healingElapsedTime = 0;

                    // Check if the Unit is more than an amount of health; from 75% it is topped up,
                    // with T2I3 too.
                    if (!upgradesManager.upgradesDic["T2I3"] || u.Health() >= u.MaxHealth() * 0.75f)
                    {
                        // Heal the Unit
                        if (u.Health() >= u.MaxHealth() * 0.75f)
                        {
                            u.SetUnderHealing(false);   // Ended healing...
                            u.ResetHealth();            // Reset the Unit health
                        }
                        else
                        {
                            int combinedAmount = (int)((u.MaxHealth() - u.Health()) * 0.35f);

                            u.SetUnderHealing(false);               // Ended healing...
                            u.Heal(combinedAmount);                 // Heal the health...
                        }
                    }
                    else
                    {
                        // With T2I3, below 75% each tick heals half of the missing health,
                        // truncated. With 100 and 40 that is 30.
                        int combinedAmount = (int)((u.MaxHealth() - u.Health()) * 0.5f);

                        u.SetUnderHealing(false);               // Ended healing...
                        u.Heal(combinedAmount);                 // Heal the health...

                    }

                    // After one tick the unit leaves the list and is released, so it must be found
                    // again by the tent's search to get more healing.
                    myTent.RemoveWoundedUnit(u);
                    u.RemoveHealer();           // Remove the SoldierMedic from Healing
                    u = null;

                    return;
                }


            }
        }
        else
        {
            // Check if it is near the Base
            if (!NearTent(myTent.transform))
            {
                // Go to the Base (Respawn position)
                GoToMyTent();
                return;
            }
            else
            {
                // Is in Tent
                anim.SetBool("Healing", false);
                anim.SetBool("Moving", false);

                // While idle at the tent, a ground hit within 10 units nudges the medic up a tiny
                // step each frame.
                Vector3 dwn = transform.TransformDirection(Vector3.down) * 10;

                if (Physics.Raycast(transform.position, dwn, out collisionHit, 10f))
                {
                    transform.Translate(new Vector3(0, 0.00005f, 0));
                }

                return;
            }
        }
    }

    public void SetMyTent(MedicTentController value)
    {
        myTent = value;
    }

    // Go to the Base (Respawn position)
    void GoToMyTent()
    {
        myTarget = myTent.transform;

        // Look at the Target
        transform.LookAt(myTarget);

        var dir = myTarget.position - transform.position;
        Vector3 fwd = transform.TransformDirection(Vector3.forward) * 1.2f;

        Vector3 dwn = transform.TransformDirection(Vector3.down) * 5;
        Debug.DrawRay(transform.position, dwn, Color.cyan);

        Debug.DrawRay(transform.position, fwd, Color.red);

        if (Physics.Raycast(transform.position, fwd, out collisionHit, 1.2f, layerMask))
        {
            Debug.Log("Infront something: " + collisionHit.transform.tag);

            if (collisionHit.transform.tag == "CanPlaceOn" || collisionHit.transform.tag == "EnemyPath" || collisionHit.transform.tag == "EnemyPathBicycle")
            {
                // goingUp lets one forward step happen after climbing, so the medic clears the
                // ledge before it starts sinking again.
                goingUp = true;

                transform.Translate(new Vector3(0, 0.05f, 0));
            }

            // This runs even after a climb; the ground check within 0.05 keeps it from moving
            // forward while lifted.
            if (Physics.Raycast(transform.position, dwn, out collisionHit, 5f) && Vector3.Distance(transform.position, collisionHit.point) <= 0.05f)
            {
                transform.Translate(dir.normalized * speed * Time.deltaTime, Space.World);
            }
        }
        else
        {
            if (Physics.Raycast(transform.position, dwn, out collisionHit, 5f))
            {
                if (Vector3.Distance(transform.position, collisionHit.point) <= 0.05f)
                {
                    transform.Translate(dir.normalized * speed * Time.deltaTime, Space.World);
                }
                else
                {
                    if (!goingUp)
                    {
                        transform.Translate(new Vector3(0, -0.05f, 0));
                    }
                    else
                    {
                        transform.Translate(dir.normalized * speed * Time.deltaTime, Space.World);
                        goingUp = false;
                    }
                }
            }
            else
            {
                Debug.Log("Nothing go down");
            }
        }

        anim.SetBool("Healing", false);
        anim.SetBool("Moving", true);
    }

    /// <summary>
    /// Same terrain-following as GoToMyTent, but a climb and a forward step never happen in the
    /// same frame here.
    /// </summary>
    void GoToUnit()
    {
        // This calls GetWoundedUnit again, so the target can differ from u if the list changed.
        myTarget = myTent.GetWoundedUnit().transform;

        // Look at the Target
        transform.LookAt(myTarget);

        var dir = myTarget.position - transform.position;
        Vector3 fwd = transform.TransformDirection(Vector3.forward) * 1.2f;

        Vector3 dwn = transform.TransformDirection(Vector3.down) * 5;
        Debug.DrawRay(transform.position, dwn, Color.cyan);

        Debug.DrawRay(transform.position, fwd, Color.red);

        if (Physics.Raycast(transform.position, fwd, out collisionHit, 1.2f, layerMask))
        {
            Debug.Log("Infront something: " + collisionHit.transform.tag);

            if (collisionHit.transform.tag == "CanPlaceOn" || collisionHit.transform.tag == "EnemyPath" || collisionHit.transform.tag == "EnemyPathBicycle")
            {
                goingUp = true;

                transform.Translate(new Vector3(0, 0.05f, 0));
            }
            else
            {
                if (Physics.Raycast(transform.position, dwn, out collisionHit, 5f) && Vector3.Distance(transform.position, collisionHit.point) <= 0.05f)
                {
                    transform.Translate(dir.normalized * speed * Time.deltaTime, Space.World);
                }
            }
        }
        else
        {
            if (Physics.Raycast(transform.position, dwn, out collisionHit, 5f))
            {
                if (Vector3.Distance(transform.position, collisionHit.point) <= 0.05f)
                {
                    transform.Translate(dir.normalized * speed * Time.deltaTime, Space.World);
                }
                else
                {
                    if (!goingUp)
                    {
                        transform.Translate(new Vector3(0, -0.05f, 0));
                    }
                    else
                    {
                        transform.Translate(dir.normalized * speed * Time.deltaTime, Space.World);
                        goingUp = false;
                    }
                }
            }
            else
            {
                Debug.Log("Nothing go down");
            }
        }

        anim.SetBool("Healing", false);
        anim.SetBool("Moving", true);   // Set the animation to Moving
    }

    // Check if it is close to the Goal's Position
    bool NearTent(Transform target)
    {
        distance = Vector3.Distance(transform.position, target.position);

        // 3.5 matches the distance the tent uses in NearTent, so the tent only searches while the
        // medic is idle beside it.
        if (distance < 3.5f)
        {
            return true;
        }

        return false;
    }

    // Check if it is close to the Unit's Position
    bool NearUnit(Transform target)
    {
        distance = Vector3.Distance(transform.position, target.position);

        if (distance < 3f)
        {
            return true;
        }

        return false;
    }
}
