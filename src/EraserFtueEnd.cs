/*
 * Turns the HUD's eraser hint flag off when a collider tagged Player enters this trigger.
 */
using UnityEngine;

public class EraserFtueEnd : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            PNL_HUD.EraserFtueActive = false;
        }
    }
}
