/*
 * Deactivates the object when something with one of the listed tags hits it hard enough,
 * optionally leaving a pooled effect that is destroyed after three seconds. Init turns the object
 * back on.
 */
using System.Collections.Generic;
using DWTD4;
using UnityEngine;

public class Breakable : ResettableObject
{
    public List<string> effectedTags = new List<string> {"Kill", "FallingKill"};
    public float impactToBreak = .1f;
#pragma warning disable 649
    public TimedDestroy destructionPfx;
#pragma warning restore 649

    public override void Init(LevelSegment ls)
    {
        gameObject.SetActive(true);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (effectedTags.Contains(collision.gameObject.tag))
        {
            for (int i = 0; i < collision.contactCount; i++)
            {
                // The first contact whose normal impulse exceeds the threshold breaks the object;
                // break stops a second effect from spawning for the same collision.
                if (collision.GetContact(i).normalImpulse > impactToBreak)
                {
                    if (destructionPfx)
                    {
                        var td = Pooling.Spawn(destructionPfx.gameObject, null, transform.position) as TimedDestroy;
                        td.Destroy(3f);
                    }
                    gameObject.SetActive(false);
                    break;
                }
            }
        }
    }
}
