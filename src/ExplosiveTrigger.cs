/*
 * Raises inspector-assigned events as hooks: onTrigger on each Trigger call, onReset on each Init
 * call.
 */
using UnityEngine;

public class ExplosiveTrigger : ResettableObject
{
    public UnityEngine.Events.UnityEvent onTrigger;
    public UnityEngine.Events.UnityEvent onReset;

    public override void Init(LevelSegment _segment)
    {
        onReset?.Invoke();
    }

    public void Trigger()
    {
        onTrigger?.Invoke();
    }
}
