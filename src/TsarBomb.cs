/*
 * Bomb that detonates on touching anything but an enemy-tagged object or one carrying EnemyRange:
 * it damages EnemyUnit objects within radious with falloff by distance, spawns an effect and
 * destroys itself.
 */
using UnityEngine;

public class TsarBomb : MonoBehaviour
{
    public float damage;
    public int force;
    public float radious;

    public GameObject effect;
    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("Tsar bomb");
        if (other.tag != "EnemyUnit" && other.GetComponent<EnemyRange>()==null )
        {
            Debug.Log("bomb collider with " + other.name);
            Collider[] cols = Physics.OverlapSphere(this.transform.position, radious);
            foreach (var col in cols)
            {
                if (col.GetComponent<EnemyUnit>() != null)
                {
                    // Distance is measured between object centres while the overlap tests
                    // colliders, so a unit whose collider reaches the sphere but whose centre lies
                    // beyond radious takes nothing. With radious 30 and damage 90: under 10 deals
                    // 90, under 15 deals 45, under 30 deals 30.
                    float dist1 = Vector3.Distance(transform.position, col.transform.position);

                    if (dist1 < (radious / 3))
                    {
                        Debug.Log("Distance between " + col.name + " and mine is: " + dist1 + " do damage: " + damage);
                        col.GetComponent<EnemyUnit>().TakeDamage(damage, force, transform.position, null);
                    }
                    else if (dist1 < (radious / 2))
                    {
                        Debug.Log("Distance between " + col.name + " and mine is: " + dist1 + " do damage: " + damage/2);
                        col.GetComponent<EnemyUnit>().TakeDamage(damage/2, force, transform.position, null);
                    }
                    else if (dist1 < radious)
                    {
                        Debug.Log("Distance between " + col.name + " and mine is: " + dist1 + " do damage: " + damage/3);
                        col.GetComponent<EnemyUnit>().TakeDamage(damage/3, force, transform.position, null);
                    }
                }
            }
            //VFX
            Destroy(Instantiate(effect, transform.position + new Vector3(0, 2, 0), Quaternion.identity), 1.5f);
            // The effect spawns 2 units up and is removed after 1.5 seconds; the bomb object is
            // destroyed straight away.
            Destroy(this.gameObject);
        }
    }
}
