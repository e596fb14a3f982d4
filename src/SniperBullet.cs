/*
 * Fires a projectile forward using the speed set before its first frame, and removes it after five
 * seconds. When it touches an object tagged EnemyUnit, it applies damage and slowing to that
 * enemy, shows a short blood effect facing the projectile, and then destroys itself.
 */
using UnityEngine;

public class SniperBullet : MonoBehaviour
{
    private float TimeToLive = 5;
    private int speed;
    private int damage;
    public float slowing;
    public GameObject destroyEffect;
    public GameObject bloodImpact;
    public float force;

    Unit attacker;

    void Start()
    {
        GetComponent<Rigidbody>().velocity = transform.forward * speed;
        Destroy(gameObject, TimeToLive);
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "EnemyUnit")
        {
            Debug.Log("Byllet Hit Enemy");
            // Random.Range with int arguments returns -5 to 4, so the reported hit point is
            // shifted by whole units on each axis.
            Vector3 hitPos = transform.position + new Vector3(Random.Range(-5, 5), Random.Range(-5, 5), Random.Range(-5, 5));
            other.GetComponent<EnemyUnit>().TakeDamage(damage, force, hitPos, attacker);
            other.GetComponent<EnemyUnit>().SlowEffect(slowing);
            GameObject blood = Instantiate(bloodImpact, other.transform.position, Quaternion.identity);
            blood.transform.LookAt(this.transform);
            Destroy(blood, 1.5f);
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
