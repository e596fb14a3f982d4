/*
 * Explodes when its trigger meets a collider tagged EnemyPath. It damages each EnemyUnit found
 * within radious by distance band, spawns an effect and a random explosion sound, then destroys
 * itself.
 */
using System;
using UnityEngine;

public class Bomb : MonoBehaviour
{
    public float damage;
    public int force;
    public float radious;
    public GameObject effect;

    public AudioClip[] explosionsAudio;
    public AudioSource audioSourcePrefab;

    private void OnTriggerEnter(Collider other) {
        if(other.tag == "EnemyPath") {
            foreach (Collider obj in Physics.OverlapSphere(transform.position, radious)) {
                if(obj.GetComponent<EnemyUnit>() != null) {
                    // Distance is measured between transform positions, so a unit whose collider
                    // overlaps the sphere but whose centre lies at radious or beyond takes no
                    // damage.
                    float distancia = Vector3.Distance(transform.position, obj.transform.position);

                    // With radious 7, a unit under 2 takes full damage, under 2.8 half, and under
                    // 7 a third.
                    if(distancia < radious/3.5) {
                        obj.GetComponent<EnemyUnit>().TakeDamage(damage, force, transform.position, null);
                    }else if(distancia < radious/2.5) {
                        obj.GetComponent<EnemyUnit>().TakeDamage(damage/2, force, transform.position, null);
                    }else if(distancia < radious) {
                        obj.GetComponent<EnemyUnit>().TakeDamage(damage/3, force, transform.position, null);
                    }

                }
            }

            // The effect appears 6 units above the bomb and is removed after 1.5 seconds.
            GameObject prefabEfecto = Instantiate(effect, transform.position + new Vector3(0, 6, 0), Quaternion.identity);
            
            int soundNumber = UnityEngine.Random.Range(0, explosionsAudio.Length);

            AudioSource explosionSoundPrefab = Instantiate(audioSourcePrefab, transform.position, Quaternion.identity).GetComponent<AudioSource>();
            explosionSoundPrefab.clip = explosionsAudio[soundNumber];
            explosionSoundPrefab.Play();
            Destroy(prefabEfecto, 1.5f);
            
            
            
            Destroy(gameObject);
        }
    }
}
