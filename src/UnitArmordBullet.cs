/*
 * Single-target projectile that flies forward at the speed given through SetSpeed and expires
 * after TimeToLive seconds. On entering a collider tagged EnemyUnit, it applies its integer
 * damage, force and slowing to that enemy, shows a blood effect turned toward itself for 1.5
 * seconds and destroys itself.
 */
using UnityEngine;
using UnityEngine.AI;

public class UnitArmordBullet : MonoBehaviour
{
    private int speed;
    private int damage;
    public float slowing;
    public float force;
    private float TimeToLive = 5f;
    public GameObject destroyEffect;
    public GameObject bloodImpact;
    private Unit attacker;

    void Start()
    {
        GetComponent<Rigidbody>().velocity = transform.forward * speed;
        Destroy(gameObject, TimeToLive);
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "EnemyUnit")
        {
            // Force origin offset by -5 to 4 units on each axis from the bullet.
            Vector3 point = transform.position + (new Vector3(Random.Range(-5, 5), Random.Range(-5, 5), Random.Range(-5, 5)));

            other.GetComponent<EnemyUnit>().TakeDamage(damage, force, point, attacker);
            other.GetComponent<EnemyUnit>().SlowEffect(slowing);
            GameObject objPart = Instantiate(bloodImpact, other.transform.position, Quaternion.identity);
            objPart.transform.LookAt(transform);
            Destroy(objPart, 1.5f);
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
