using UnityEngine;

/// <summary>
/// An instance handed out by Pooling; it goes back to its pool instead of being destroyed.
/// </summary>
public class PooledObject : MonoBehaviour
{
    public bool InUse { get; private set; }

    public virtual void OnSpawn(GameObject prefab)
    {
        InUse = true;
    }

    public virtual void OnRecycle()
    {
        InUse = false;
    }

    public void Recycle() => Pooling.Recycle(this);

    public T As<T>() where T : PooledObject => this as T;

    /// <summary>
    /// Recycles after the delay; the timer dies with the object if it is recycled sooner.
    /// </summary>
    public void Destroy(float seconds)
    {
        StartCoroutine(EdUtils.Delay(seconds, Recycle));
    }
}
