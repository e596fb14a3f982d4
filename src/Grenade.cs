/*
 * Explodes on touching an EnemyPath-tagged surface, damaging EnemyUnits whose colliders overlap a
 * sphere of radious in three distance bands, then spawns an effect and destroys itself.
 */
using UnityEngine;

public class Grenade : MonoBehaviour
{
    public float damage;
    public int force;
    public float radious;
    public GameObject effect;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.tag == "EnemyPath")
        {
            Collider[] overlaps = Physics.OverlapSphere(transform.position, radious);
            for (int i = 0; i < overlaps.Length; i++)
            {
                // A unit with several colliders inside the sphere is damaged once per collider.
                if(overlaps[i].GetComponent<EnemyUnit>() != null)
                {
                    // Distance is measured to the unit's transform, not its collider. Example with
                    // radious 6 and damage 90: under 2 takes 90, under 3 takes 45, under 6 takes
                    // 30, and 6 or more takes nothing.
                    float distance = Vector3.Distance(transform.position, overlaps[i].transform.position);
                    if (distance < (radious / 3)) {
                        overlaps[i].GetComponent<EnemyUnit>().TakeDamage(damage, force, transform.position, null);
                    } else if (distance < (radious / 2))
                    {
                        overlaps[i].GetComponent<EnemyUnit>().TakeDamage(damage/2, force, transform.position, null);
                    }
                    else if (distance < radious)
                    {
                        overlaps[i].GetComponent<EnemyUnit>().TakeDamage(damage / 3, force, transform.position, null);
                    }
                }
                
            }
            // The effect is removed 1.5 seconds after spawning.
            GameObject explosion = Instantiate(effect, transform.position, Quaternion.identity);
            Destroy(explosion, 1.5f);
            Destroy(gameObject);
        }
    }
}
