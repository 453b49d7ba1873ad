/*
 * Opens the trap door by making its Rigidbody2D dynamic, so physics takes over.
 */
using UnityEngine;

public class TrapDoor : MonoBehaviour
{
    public void Open()
    {
        GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
    }
}
