/*
 * Keeps named queues of inactive prefab copies, built once at start-up, and hands them out in
 * rotation through the static Instance. SpawnFromPool activates the next copy, moves it, lets an
 * IPooledObject component reset itself, and puts the copy back at the end of its queue. The pools
 * therefore never grow or shrink after start-up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools are prebuilt in Awake, so SpawnFromPool can be called from another component's Start.
/// </summary>
public class ObjectPooler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; when several poolers exist, the one whose Awake runs last is kept.
    /// </summary>
    public static ObjectPooler Instance;

    public enum Pooltype
    {
        GameObject,
    }

    [System.Serializable]
    public class Pool
    {
        public string tag;
        public GameObject prefab;
        public Pooltype type;
        public int size;
    }

    public List<Pool> pools;

    private Dictionary<string, Queue<GameObject>> poolDictionary;

    private void Awake()
    {
        Instance = this;
        MakePools();
    }

    private void MakePools()
    {
        poolDictionary = new Dictionary<string, Queue<GameObject>>();

        foreach (var pool in pools)
        {
            if (pool.type == Pooltype.GameObject)
            {
                MakeGameObjectPool(pool);
            }
        }
    }

    public GameObject SpawnFromPool(string tag, Vector3 position, Quaternion rotation)
    {
        if (!poolDictionary.ContainsKey(tag))
        {
            Debug.LogWarning("Pool with tag " + tag + " doesn't exist");
            return null;
        }

        // A pool of size 0 has an empty queue, and Dequeue then throws InvalidOperationException.
        var objToSpawn = poolDictionary[tag].Dequeue();
        objToSpawn.SetActive(true);
        objToSpawn.transform.position = position;
        objToSpawn.transform.rotation = rotation;

        // The reset hook runs after position and rotation are set, so it sees the new placement.
        var pooledObj = objToSpawn.GetComponent<IPooledObject>();
        if (pooledObj != null)
        {
            pooledObj.OnObjectSpawn();
        }

        // Re-queuing at the back makes reuse round-robin. With size 3, spawns return A, B, C, then
        // A again, even if A is still active in the scene.
        poolDictionary[tag].Enqueue(objToSpawn);

        return objToSpawn;
    }

    private void MakeGameObjectPool(Pool pool)
    {
        var objPool = new Queue<GameObject>();
        for (int i = 0; i < pool.size; i++)
        {
            var newGameObjToSpawn = Instantiate(pool.prefab);
            newGameObjToSpawn.SetActive(false);
            objPool.Enqueue(newGameObjToSpawn);
        }

        // A second pool with the same tag makes Add throw ArgumentException during Awake.
        poolDictionary.Add(pool.tag, objPool);
    }
}
