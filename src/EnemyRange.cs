/*
 * A trigger on a child object that reports objects tagged Unit entering or leaving it to the
 * parent's EnemyUnit, through AddUnit and RemoveUnit.
 */
using UnityEngine;

public class EnemyRange : MonoBehaviour
{
    GameObject parent;
    // Start is called before the first frame update
    void Start()
    {
        parent = transform.parent.gameObject;
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Unit")
        {
            parent.GetComponent<EnemyUnit>().AddUnit(other.gameObject);
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Unit")
        {
            parent.GetComponent<EnemyUnit>().RemoveUnit(other.gameObject);
        }
    }
}
