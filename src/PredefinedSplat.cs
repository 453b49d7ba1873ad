/*
 * Local-space offsets where a blood splat appears on this object when it kills the player.
 */
using UnityEngine;

public class PredefinedSplat : MonoBehaviour
{
    public Vector3[] splatPosns;
}
