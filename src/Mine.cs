/*
 * When an armed mine is touched by an enemy unit, it damages the enemy units around it by
 * distance, spawns a timed effect and removes itself.
 */
using UnityEngine;

public class Mine : MonoBehaviour
{
    public float damage;
    public int force;
    public float radious;
    /// <summary>
    /// Only an armed mine reacts to triggers; it is disarmed right before it is destroyed.
    /// </summary>
    public bool placed;

    public GameObject effect;

    private void OnTriggerEnter(Collider other)
    {
        if (placed == true)
        {
            if (other.GetComponent<EnemyUnit>() != null)
            {
                //Explosion
                var colliders = Physics.OverlapSphere(transform.position, radious);
                foreach (var col in colliders)
                {
                    if (col.GetComponent<EnemyUnit>() != null)
                    {
                        // Damage falls in three bands by center distance: with radious 9, units
                        // under 3 take full damage, under 4.5 half, and under 9 a third.
                        // OverlapSphere reports colliders whose bounds touch the sphere, so a unit
                        // whose center is at or beyond radious is found but takes nothing.
                        var distance = Vector3.Distance(transform.position, col.transform.position);

                        if (distance < radious / 3)
                        {
                            col.GetComponent<EnemyUnit>().TakeDamage(damage, force, transform.position, null);
                        }
                        else if (distance < radious / 2)
                        {
                            col.GetComponent<EnemyUnit>().TakeDamage(damage / 2, force, transform.position, null);
                        }
                        else if (distance < radious)
                        {
                            col.GetComponent<EnemyUnit>().TakeDamage(damage / 3, force, transform.position, null);
                        }
                    }
                }

                // The effect instance is destroyed after 1.5 seconds. Destroy waits for the frame's
                // end, so clearing placed keeps a second enemy in the same step from firing it again.
                placed = false;
                Destroy(Instantiate(effect, transform.position, Quaternion.identity), 1.5f);
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Draws the blast radius in the editor while the mine is selected.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, radious);
    }
}
