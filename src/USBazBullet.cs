/*
 * Area-damage projectile: once Start runs, it flies along its forward axis at the speed given
 * through SetSpeed and destroys itself after TimeToLive seconds. When it touches a collider tagged
 * EnemyUnit or Block, it damages and slows every EnemyUnit within damageRadius, using three
 * distance rings. It then spawns an explosion effect and a random explosion sound and destroys
 * itself. The setters must be called right after Instantiate, before Start runs, because Start
 * reads speed only once.
 */
using UnityEngine;
using UnityEngine.AI;

public class USBazBullet : MonoBehaviour
{
    private int speed;
    private float damage;
    public float slowing;
    public float force;
    /// <summary>
    /// Seconds before a projectile that hits nothing destroys itself.
    /// </summary>
    private float TimeToLive = 3f;
    private Unit attacker;

    public float damageRadius;
    /// <summary>
    /// When set, rad becomes 1.5 in OnTriggerEnter, which narrows each ring to a smaller share of
    /// damageRadius and divides all damage by 1.5.
    /// </summary>
    public bool daubleRad;

    public GameObject explosion;
    private UpgradesManager upgradesManager;

    public AudioClip[] explosionsAudio;
    public AudioSource audioSourcePrefab;
    void Start()
    {
        upgradesManager = GameObject.FindGameObjectWithTag("UpgradesManager").GetComponent<UpgradesManager>();
        GetComponent<Rigidbody>().velocity = transform.forward * speed;
        Destroy(gameObject, TimeToLive);
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "EnemyUnit" || other.tag == "Block")
        {
            // Random offset of -5 to 4 on each axis, since the int overload excludes its upper
            // bound. The same point is the force origin for every hit and the place the explosion
            // effect appears.
            Vector3 point = transform.position + (new Vector3(Random.Range(-5, 5), Random.Range(-5, 5), Random.Range(-5, 5)));
            Collider[] hitColliders = Physics.OverlapSphere(transform.position, damageRadius);
            foreach (var hitCollider in hitColliders)
            {
                var rad = 1f;
                if (daubleRad)
                {
                    rad = 1.5f;
                }

                if (hitCollider.GetComponent<EnemyUnit>() != null)
                {
                    float distance = Vector3.Distance(transform.position, hitCollider.transform.position);
                    // Rings: with damageRadius 6, damage 90 and rad 1, distances under 2 take 90,
                    // under 3 take 45 and under 6 take 30. With rad 1.5 and radius 12 the limits
                    // become about 2.67, 4 and 12, and the damage 60, 30 and 20.
                    if (distance < damageRadius / (3 * rad))
                    {
                        hitCollider.GetComponent<EnemyUnit>().TakeDamage(damage / (rad), force, point, attacker);
                        hitCollider.GetComponent<EnemyUnit>().SlowEffect(slowing);
                    }
                    else if (distance < damageRadius / (2 * rad))
                    {
                        hitCollider.GetComponent<EnemyUnit>().TakeDamage((damage / 2) / (rad), force, point, attacker);
                        hitCollider.GetComponent<EnemyUnit>().SlowEffect(slowing);
                    }
                    else if (distance < damageRadius)
                    {
                        hitCollider.GetComponent<EnemyUnit>().TakeDamage((damage / 3) / (rad), force, point, attacker);
                        hitCollider.GetComponent<EnemyUnit>().SlowEffect(slowing);
                    }
                }
            }
            Debug.Log("DAMAGE!");


            GameObject destEffect = Instantiate(explosion, point, Quaternion.identity);
            int shootSoundIndx = Random.Range(0, explosionsAudio.Length);
            AudioSource audioSource = Instantiate(audioSourcePrefab, transform.position, Quaternion.identity).GetComponent<AudioSource>();
            audioSource.clip = explosionsAudio[shootSoundIndx];
            audioSource.Play();
            Destroy(destEffect, 0.8f);
            Destroy(gameObject);
        }
    }
    public void SetSpeed(int value)
    {
        speed = value;
    }
    public void SetDamage(float value)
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
