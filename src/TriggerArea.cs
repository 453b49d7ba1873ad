/*
 * Fires onReset whenever its segment resets, and fires onTrigger when a collider on the player's
 * own object enters the trigger.
 */
using UnityEngine;
using UnityEngine.Events;
using static EdUtils;
using static DWTD4.Game;

public class TriggerArea : ResettableObject
{
    public UnityEvent onTrigger;
    public UnityEvent onReset;

    public override void Init(LevelSegment _segment)
    {
        onReset?.Invoke();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (PlayerInstance && other.gameObject == PlayerInstance.gameObject)
            onTrigger?.Invoke();
    }
}
