/*
 * Counts elapsed frame time and destroys its game object once the timer reaches deathtimer
 * seconds.
 */
using UnityEngine;

public class destroyMe : MonoBehaviour
{
    public float deathtimer = 8f; // 死亡時間
    private float timer; // 累計時間

    void Start()
    {}

    void Update()
    {
        timer += Time.deltaTime;

        if (timer >= deathtimer)
        {
            Destroy(gameObject);
        }
    }
}
