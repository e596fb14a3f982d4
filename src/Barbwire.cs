/*
 * Slows each EnemyUnit entering this trigger by slowPerc, and on exit starts the unit's ResetSpeed
 * coroutine, which runs on this barbwire component.
 */
using UnityEngine;

public class Barbwire : MonoBehaviour
{
    public float slowPerc;

    private void OnTriggerEnter(Collider other) {
        if(other.GetComponent<EnemyUnit>() != null) {
            other.GetComponent<EnemyUnit>().SlowSpeed(slowPerc);
        }
    }

    private void OnTriggerExit(Collider other) {
        if(other.GetComponent<EnemyUnit>() != null) {
            StartCoroutine(other.GetComponent<EnemyUnit>().ResetSpeed());
        }
    }
}
