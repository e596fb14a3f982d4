/*
 * Trigger relay: enemy-tagged colliders entering or leaving this object's trigger are added to or
 * removed from the parent's Unit enemy list.
 */
using UnityEngine;

public class UnitRange : MonoBehaviour
{
    private GameObject parent;
    void Start()
    {
        parent = transform.parent.gameObject;
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "EnemyUnit")
        {
            parent.GetComponent<Unit>().AddEnemy(other.gameObject);
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "EnemyUnit")
        {
            Unit u = parent.GetComponent<Unit>();
            u.RemoveEnemy(other.gameObject);
            // Also clears the parent's TargetMe when that enemy leaves.
            if (u.TargetMe() == other.GetComponent<EnemyUnit>())
            {
                u.SetTargetMe(null);
            }

        }
    }
}
