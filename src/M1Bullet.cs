/*
 * Moves a spawned projectile straight along its forward axis at the speed set before its first
 * frame and removes it after five seconds. On touching a trigger tagged EnemyUnit it applies
 * damage, force and slowing to that enemy, leaves a short-lived blood splash and destroys itself.
 */
using UnityEngine;

public class M1Bullet : MonoBehaviour
{
    private int speed = 0;
    public int damage;
    public float slowing;
    public float force;
    private float TimeToLive = 5f;

    public GameObject destroyEffect;
    public GameObject bloodImpact;

    private Unit attacker;

    // Start is called before the first frame update
    void Start()
    {
        // speed starts at 0, so SetSpeed must run in the frame the bullet is spawned, before Start
        // reads it; later calls do not change the velocity.
        GetComponent<Rigidbody>().velocity = transform.forward * speed;

        Destroy(gameObject, TimeToLive);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "EnemyUnit")
        {
            // Integer Random.Range excludes its upper bound, so each axis offset is a whole number
            // from -5 to 4.
            Vector3 popLocation = transform.position + new Vector3(Random.Range(-5, 5), Random.Range(-5, 5), Random.Range(-5, 5));
            other.GetComponent<EnemyUnit>().TakeDamage(damage, force, popLocation, attacker);
            other.GetComponent<EnemyUnit>().SlowEffect(slowing);
            GameObject splash = Instantiate(bloodImpact, other.transform.position, Quaternion.identity);
            splash.transform.LookAt(transform);
            Destroy(splash, 1.5f);
            Destroy(gameObject);
        }
    }

    public void SetSpeed(int value)
    {
        speed = value;
    }
    public void SetDamage(int value)
    {
        damage = value;
    }
    public void SetAttacker(Unit u)
    {
        attacker = u;
    }
    public void SetSlowing(float value)
    {
        slowing = value;
    }
}
