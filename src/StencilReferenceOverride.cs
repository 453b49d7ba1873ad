using UnityEngine;

/// <summary>
/// Marks a sprite that gets its own stencil value from its LevelSegment.
/// </summary>
public class StencilReferenceOverride : MonoBehaviour
{
}
