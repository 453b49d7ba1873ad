using UnityEngine;

public abstract class ResettableObject : MonoBehaviour
{
    /// <summary>
    /// Call This when the level segment gets reset.
    /// </summary>
    public abstract void Init(LevelSegment _segment);
}
