using UnityEngine;

/// <summary>
/// Rocket that explodes on hitting a Unit or Block and deals falloff damage to every Unit inside
/// damageRadius; it also damages the Core it hits.
/// </summary>
public class GRBazBullet : MonoBehaviour
{
    private int speed;
    private float damage;
    public float force;
    Transform target;
    public float damageRadius;

    public GameObject explosion;

    public AudioClip[] shooting; //Firing sounds
    public AudioSource audioSourcePrefab;

    float TimeToLive = 3f;

    #region Awake/Update

    void Start()
    {
        // Speed must be set through SetSpeed before Start, or the rocket does not move.
        GetComponent<Rigidbody>().velocity = transform.forward * speed;
        Destroy(this.gameObject, TimeToLive); // destroy object after time
    }

    private void OnTriggerEnter(Collider other)
    {
        // For the case to trigger Collition with units and blocks

        if (other.tag == "Unit" || other.tag == "Block")
        {
            // Integer Random.Range excludes the upper bound, so the hit point is offset by -5 to 4
            // per axis; the explosion is also spawned there.
            Vector3 hitPos = transform.position + new Vector3(Random.Range(-5, 5), Random.Range(-5, 5), Random.Range(-5, 5));

            //Damage Radius
            Collider[] colliders = Physics.OverlapSphere(transform.position, damageRadius); //sphere for detection
            // Falloff with damageRadius 9: under 3 gives full damage, under 4.5 half, under 9 a
            // third. Colliders the sphere only grazes, whose centre lies beyond the radius, take
            // nothing.
            foreach (Collider nearbyObject in colliders)
            {

                //For Units
                if (nearbyObject.GetComponent<Unit>() != null)
                {
                    float distance = Vector3.Distance(transform.position, nearbyObject.transform.position);
                    //full damage
                    if (distance < damageRadius / 3)
                        nearbyObject.GetComponent<Unit>().TakeDamage(damage, force, hitPos);
                    //half of damage
                    else if (distance < damageRadius / 2)
                        nearbyObject.GetComponent<Unit>().TakeDamage(damage / 2, force, hitPos);
                    //a third of damage
                    else if (distance < damageRadius)
                        nearbyObject.GetComponent<Unit>().TakeDamage(damage / 3, force, hitPos);

                }
            }
            //Inst VFX
            GameObject expFX = Instantiate(explosion, hitPos, Quaternion.identity);
            //Do Sound
            int randSFX = Random.Range(0, shooting.Length);

            // The sound plays on a separate instance so it keeps playing after the rocket is
            // destroyed.
            AudioSource audioSourceInstance = Instantiate(audioSourcePrefab, transform.position, Quaternion.identity).GetComponent<AudioSource>();
            audioSourceInstance.clip = shooting[randSFX];
            audioSourceInstance.Play();

            Destroy(expFX, 1f);
            Destroy(this.gameObject);
        }
        else if (other.tag == "Core")
        {
            // Started on the Core, so the coroutine outlives this rocket.
            Core core = other.GetComponent<Core>();
            core.StartCoroutine(core.CoreDamage((int)damage));
        }

    }

    //Setter
    public void SetSpeed(int value) { speed = value; }
    public void SetDamage(float value) { damage = value; }
    public void SetTarget(Transform value) { target = value; }



    #endregion
}
