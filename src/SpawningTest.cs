using UnityEngine;

/// <summary>
/// Spawns one pooled "Shells" object every physics step to exercise the pool.
/// </summary>
public class SpawningTest : MonoBehaviour
{
    private ObjectPooler objectPooler;

    // Start is called before the first frame update
    private void Start()
    {
        objectPooler = ObjectPooler.Instance;
    }

    private void FixedUpdate()
    {
        objectPooler.SpawnFromPool("Shells", transform.position, Quaternion.identity);
    }
}
