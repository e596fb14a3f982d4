/*
 * Launches a pooled shell at a random velocity on each spawn: mostly upward, with slight sideways
 * drift.
 */
using UnityEngine;

public class Shell : MonoBehaviour, IPooledObject
{
    public float upForce = 1f;
    public float sideFroce = .1f;

    Rigidbody rb;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    public void OnObjectSpawn()
    {

        
        float xForce = Random.Range(-sideFroce, sideFroce);
        // Upward speed falls between half and all of upForce, for example 0.5 to 1 with the
        // default.
        float yForce = Random.Range(upForce / 2, upForce);
        float zForce = Random.Range(-sideFroce, sideFroce);

        Vector3 force = new Vector3(xForce, yForce, zForce);

        rb.velocity = force;
    }


}
