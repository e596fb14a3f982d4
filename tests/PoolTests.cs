using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PoolTests
{
    // J13: pools built on waking, spawned in turn, each resetting itself; unknown tag warns and gives null.
    [Fact]
    public void SpawningTestCyclesThePoolAndShellsResetThemselves()
    {
        Play.Reset();

        var shellPrefab = Host.Prefab("Shell");
        shellPrefab.AddComponent<Rigidbody>().useGravity = false;
        shellPrefab.AddComponent<Shell>();
        ObjectPooler pooler = null;
        GameObject spawner = null;
        Host.Load(() =>
        {
            pooler = new GameObject("ObjectPooler").AddComponent<ObjectPooler>();
            pooler.pools.Add(new ObjectPooler.Pool { tag = "Shells", prefab = shellPrefab, size = 3 });
            spawner = new GameObject("SpawningTest");
            spawner.transform.position = new Vector3(4, 1, 2);
            spawner.AddComponent<SpawningTest>();
        });
        // Awake has run, Start not yet: a spawn from another component's Awake or Start is served.
        Assert.NotNull(pooler.SpawnFromPool("Shells", Vector3.zero, Quaternion.identity));

        var seen = new List<GameObject>();
        for (int i = 0; i < 6; i++)
        {
            Play.Frames(1);
            seen.Add(pooler.SpawnFromPool("Shells", spawner.transform.position, Quaternion.identity));
        }

        var shells = Object.FindObjectsOfType<Shell>();
        Assert.Equal(3, shells.Length);
        Assert.Equal(seen[0], seen[3]);
        Assert.NotEqual(seen[0], seen[1]);
        var body = seen[5].GetComponent<Rigidbody>();
        Assert.Equal(new Vector3(4, 1, 2), seen[5].transform.position);
        Assert.InRange(body.velocity.y, 0.5f, 1f);
        Assert.InRange(body.velocity.x, -0.1f, 0.1f);

        Assert.Null(pooler.SpawnFromPool("Nothing", Vector3.zero, Quaternion.identity));
        Assert.Contains("Warning: Pool with tag Nothing doesn't exist", Play.Logs);
    }

    // J13 on the battle level: after 10 s of play the pool's casings are still alive and reused in turn.
    [Fact]
    public void LevelPoolKeepsItsCasingsAlive()
    {
        Play.Reset();
        Level.Build();
        Play.Seconds(10);
        var seen = new List<GameObject>();
        for (int i = 0; i < 11; i++) seen.Add(Level.Pooler.SpawnFromPool("Shells", Vector3.zero, Quaternion.identity));
        Assert.All(seen, s => Assert.True(s));
        Assert.Equal(10, seen.Distinct().Count());
        Assert.Same(seen[0], seen[10]);
        Assert.DoesNotContain(Play.Logs, l => l.StartsWith("Exception"));
    }
}
