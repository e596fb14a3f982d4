/*
 * Rifle bullet. Start sets the Rigidbody velocity from forward and speed and schedules destruction
 * after TimeToLive. Hitting a Unit deals damage at a randomized point, spawns blood facing the
 * bullet and removes the bullet. Hitting the Core runs CoreDamage as a coroutine started on the
 * bullet itself.
 */
using UnityEngine;

public class EnemyM1Bullet : MonoBehaviour
{
    private int speed;
    public float damage;
    public float force;

    public GameObject destroyEffect;
    public GameObject bloodImpact;

    Transform soldierTag;
    float TimeToLive = 5f;

    void Start()
    {
        GetComponent<Rigidbody>().velocity = transform.forward * speed;
        Destroy(this.gameObject, TimeToLive); // destroy object after time
    }

    private void OnTriggerEnter(Collider other)
    {
        // For the case to trigger Collition with: Objective and units 

        if (other.tag == "Unit")
        {
            // The integer Random.Range gives offsets from -5 to 4 on each axis.
            Vector3 hitPos = transform.position + new Vector3(Random.Range(-5, 5), Random.Range(-5, 5), Random.Range(-5, 5));
            other.GetComponent<Unit>().TakeDamage(damage, force, hitPos);
            GameObject blood = Instantiate(bloodImpact, other.transform.position, Quaternion.identity);
            blood.transform.LookAt(transform);
            Destroy(blood, 1.5f);
            Destroy(this.gameObject);
        }
        else if (other.tag == "Core")
        {
            StartCoroutine(other.GetComponent<Core>().CoreDamage((int)damage));
        }

    }

    /// <summary>
    /// Must be called before Start runs, since speed is applied to the velocity only once there.
    /// </summary>
    public void SetSpeed(int value) { speed = value; }
    public void SetDamage(float value) { damage = value; }
}
