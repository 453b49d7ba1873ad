using UnityEngine;

/// <summary>
/// The coin, hint and star counters shown over the menus.
/// </summary>
public class PNL_Currency : MonoBehaviour
{
    public static PNL_Currency Inst { get; private set; }

    public GameObject starDisplay;

    void Awake()
    {
        Inst = this;
    }
}
