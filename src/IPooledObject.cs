/// <summary>
/// A pooled object that resets its own state each time ObjectPooler.SpawnFromPool hands it out.
/// </summary>
public interface IPooledObject
{
    void OnObjectSpawn();
}
