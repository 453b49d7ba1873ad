/*
 * Grows a pooled splat sprite from near-zero scale to a random size over a random duration. Before
 * that it copies the target sprite's stencil value onto its own material, so both sprites use the
 * same stencil masking.
 */
using System.Collections;
using DWTD4;
using UnityEngine;

public class BloodSplat : PooledObject
{
    public SpriteRenderer spriteRenderer;
    public float minScale;
    public float maxScale;
    public float minSplatTime;
    public float maxSplatTime;

    private IEnumerator splatIe;

    public void Init(Transform target)
    {
        var targetRenderer = target.GetComponent<SpriteRenderer>();
        if (targetRenderer)
            spriteRenderer.material.SetInt("_StencilVal", targetRenderer.material.GetInt("_StencilVal"));

        float splatTime = Random.Range(minSplatTime, maxSplatTime);
        Vector3 startScale = Vector3.one * .001f;
        Vector3 endScale = Random.Range(minScale, maxScale) * EdUtils.InverseScale(Vector3.one, transform.parent.lossyScale);

        // The coroutine runs on Game.Inst, so it keeps going if this object is disabled. The this
        // check stops scale writes once the object is destroyed.
        Game.Inst.StartCoroutine(splatIe = EdUtils.TimerLoop(splatTime, (float t) =>
        {
            if (this)
                transform.localScale = Vector3.Lerp(startScale, endScale, t);
        }, false));
    }
}
