using UnityEngine;

/// <summary>
/// A scrolling list; buttonScroll is off while the list moves.
/// </summary>
public class UI_Scroll : MonoBehaviour
{
    public Behaviour buttonScroll;
}
