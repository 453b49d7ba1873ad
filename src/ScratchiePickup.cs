using DWTD4;
using UnityEngine;

/// <summary>
/// The scratch ticket in a level; the player touching it collects it.
/// </summary>
public class ScratchiePickup : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            Game.ScratchieTicketCollected = true;
            PNL_HUD.Inst.ScratchieFlyout(transform.position);
            gameObject.SetActive(false);
        }
    }
}
