using UnityEngine;

/// <summary>
/// Bullet fired by armored enemies; hits objects tagged "Unit" and damages the Core, anything
/// else is passed through until the lifetime runs out.
/// </summary>
public class EnemyArmoredBullet : MonoBehaviour
{
    private int speed;
    private float damage;
    public float force;

    public GameObject destroyEffect;
    public GameObject bloodImpact;

    Transform soldierTag;
    float TimeToLive = 5f;

    void Start()
    {
        // Speed must be set through SetSpeed before Start runs, otherwise the bullet has zero
        // velocity.
        GetComponent<Rigidbody>().velocity = transform.forward * speed;
        Destroy(this.gameObject, TimeToLive); // destroy object after time
    }

    private void OnTriggerEnter(Collider other)
    {
        // For the case to trigger Collition with units and the Core

        if (other.tag == "Unit")
        {   

            // Integer Random.Range excludes the upper bound, so each axis is offset by -5 to 4.
            Vector3 hitPos = transform.position + new Vector3(Random.Range(-5, 5), Random.Range(-5, 5), Random.Range(-5, 5));

            other.GetComponent<Unit>().TakeDamage(damage, force, hitPos);

            GameObject blood = Instantiate(bloodImpact, other.transform.position, Quaternion.identity);
            blood.transform.LookAt(transform);
            Destroy(blood, 1.5f);
            Destroy(this.gameObject);
        }
        else if (other.tag == "Core")
        {
            // Started on the Core, so the coroutine outlives this bullet.
            Core core = other.GetComponent<Core>();
            core.StartCoroutine(core.CoreDamage((int)damage));
        }
        
    }

    /// <summary>
    /// Called right after Instantiate, before Start reads it.
    /// </summary>
    public void SetSpeed(int value) { speed = value; }
    public void SetDamage(float value) { damage = value; }
}
