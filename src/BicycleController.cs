/*
 * Runs a bicycle bomber enemy. After an airdrop landing, once it drops to y 0.65 or below, it
 * removes its dust child a single time. While alive and not engaging, it detonates if its target
 * is tagged Core: each Unit within radious takes full, half or third damage by distance band, an
 * explosion and a random sound spawn, and the bike is destroyed. Otherwise it keeps walking its
 * path.
 */
using UnityEngine;

public class BicycleController : MonoBehaviour
{
    EnemyUnit enemyUnit;

    public float radious, damage, force;
    public GameObject explosion;
    public AudioClip[] explosionsAudio;

    public AudioSource audioSourcePrefab;

    // Start is called before the first frame update
    void Start()
    {
        enemyUnit = GetComponent<EnemyUnit>();
    }

    // Update is called once per frame
    void Update()
    {
        if (enemyUnit.landing && transform.position.y <= 0.65)
        {
            // The dust is assumed to be child index 17 of the prefab; landing is cleared so this
            // runs once.
            Destroy(transform.GetChild(17).gameObject); //Dust
            enemyUnit.landing = false;
        }

        // Only detonates on frames where AimAndShoot reports nothing to shoot.
        if (!enemyUnit.IsDead() && !enemyUnit.AimAndShoot())
        {
            if (enemyUnit.Target().tag == "Core")
            {

                transform.LookAt(enemyUnit.Target());
                Debug.Log("Bycile BOMB");
                //Damage Radius
                Collider[] colliders = Physics.OverlapSphere(transform.position, radious); //sphere for detection
                foreach (Collider nearbyObject in colliders)
                {

                    //For Units
                    if (nearbyObject.GetComponent<Unit>() != null)
                    {
                        // Bands use the distance to each object's centre: with radious 9, under 3
                        // takes full damage, under 6 half, and under 9 a third.
                        float distance = Vector3.Distance(transform.position, nearbyObject.transform.position);
                        //full damage
                        if (distance < radious / 3)
                            nearbyObject.GetComponent<Unit>().TakeDamage(damage, force, transform.position);
                        //half of damage
                        else if (distance < radious / 1.5)
                            nearbyObject.GetComponent<Unit>().TakeDamage(damage / 2, force, transform.position);
                        //a third of damage
                        else if (distance < radious)
                            nearbyObject.GetComponent<Unit>().TakeDamage(damage / 3, force, transform.position);

                    }
                }
                //Inst VFX
                GameObject explosionInst = Instantiate(explosion, transform.position, Quaternion.identity);
                //Do Sound
                int randSFX = Random.Range(0, explosionsAudio.Length);

                // A separate AudioSource instance lets the sound keep playing after the bike is
                // destroyed.
                AudioSource audioSourceInstance = Instantiate(audioSourcePrefab, transform.position, Quaternion.identity).GetComponent<AudioSource>();
                audioSourceInstance.clip = explosionsAudio[randSFX];
                audioSourceInstance.Play();

                Destroy(explosionInst, 1f);

                //destroy car
                Destroy(this.gameObject);
            }
            // Destroy takes effect after this frame's updates, so the path step still runs on the
            // detonation frame.
            enemyUnit.GotoPointInPath();
        }
    }

    /// <summary>
    /// Draws the three damage bands in the editor: green full radius, yellow half band edge, red
    /// full-damage core.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, radious);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, radious / 1.5f);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, radious / 3);
    }
}
