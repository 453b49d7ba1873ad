using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of instances per prefab: Spawn reuses a recycled instance or instantiates a new one.
/// </summary>
public static class Pooling
{
    public enum OverflowAction
    {
        GrowPool
    }

    static Dictionary<GameObject, List<PooledObject>> pools = new Dictionary<GameObject, List<PooledObject>>();

    public static PooledObject Spawn(GameObject prefab, Transform parent = null, Vector3? position = null, Quaternion? rotation = null, Vector3? scale = null, OverflowAction overflow = OverflowAction.GrowPool)
    {
        if (!pools.TryGetValue(prefab, out List<PooledObject> pool))
            pools[prefab] = pool = new List<PooledObject>();
        // Instances destroyed with their parent drop out of the pool.
        pool.RemoveAll(p => !p);

        PooledObject obj = pool.Find(p => !p.InUse);
        if (obj == null)
        {
            // Instantiated where it is active, so it has woken before OnSpawn.
            obj = Object.Instantiate(prefab).GetComponent<PooledObject>();
            pool.Add(obj);
        }
        obj.transform.SetParent(parent, false);

        obj.OnSpawn(prefab);

        Transform t = obj.transform;
        t.localPosition = prefab.transform.localPosition;
        t.localRotation = prefab.transform.localRotation;
        t.localScale = scale ?? prefab.transform.localScale;
        if (position.HasValue)
            t.position = position.Value;
        if (rotation.HasValue)
            t.rotation = rotation.Value;

        obj.gameObject.SetActive(true);
        return obj;
    }

    public static void Recycle(PooledObject obj)
    {
        if (!obj || !obj.InUse)
            return;
        obj.gameObject.SetActive(false);
        obj.OnRecycle();
    }
}
