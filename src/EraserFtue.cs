/*
 * Hands itself to the HUD's eraser hint when a collider tagged Player enters this trigger.
 */
using UnityEngine;

public class EraserFtue : MonoBehaviour
{
    public Vector2 hintOrigin;
    public Vector2 hintTarget;

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            PNL_HUD.Inst.StartEraserFtue(this);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        // Both points are drawn as world positions; this object's transform is not applied.
        Gizmos.DrawLine(hintOrigin, hintTarget);
    }
}
