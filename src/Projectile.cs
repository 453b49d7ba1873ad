/*
 * Drives a pooled projectile that turns to face its velocity, bounces off most surfaces and
 * explodes on layers in autoDetonationLayers. Detonate pushes nearby rigidbodies with raycast
 * impulses. It then kills the player if the player is in range and in sight, and otherwise spawns
 * an effect. Finally it triggers the segment's explosive triggers within triggerRadius and returns
 * the object to the pool.
 */
using UnityEngine;
using static EdUtils;
using static DWTD4.Game;

public class Projectile : PooledObject
{
    public enum BounceMode
    {
        Forward,
        Backward,
        UpNormal,
        None
    }

    public Rigidbody2D rb;
    public new Collider2D collider;
    public TimedDestroy[] detonatePfx;
    public float explosionRadius;
    public float explosionForce;
    public int detonationCasts;
    public LayerMask detonationForceLayers;
    public LayerMask autoDetonationLayers;
    public float triggerRadius;
    public float rotationSpeedMax;
    public float rotationSpeedMin;
    public BounceMode bounceMode;
    public float bounceMultiplier;

    void Update()
    {
        if (rb.velocity.magnitude > rotationSpeedMin)
        {
            // The 90 degree offset lines the object's up axis with its velocity: moving straight
            // up, (0, 1), gives 90 - 90 = 0. The turn fraction grows with speed; with min 1 and
            // max 5, a speed of 3 turns halfway toward the target this frame.
            float targetRotation = Mathf.Atan2(rb.velocity.y, rb.velocity.x) * Mathf.Rad2Deg - 90f;
            targetRotation = MatchRevolution(targetRotation, rb.rotation);
            float speedNormal = Mathf.InverseLerp(rotationSpeedMin, rotationSpeedMax, rb.velocity.magnitude);
            rb.MoveRotation(Mathf.Lerp(rb.rotation, targetRotation, speedNormal));
        }
    }

    internal void Detonate()
    {
        // Stops an object that has already gone back to the pool from detonating again.
        if (!InUse)
            return;

        for (int i = 0; i < detonationCasts; i++)
        {
            // Each ray gets a random angle inside its own slice of the circle; with four casts,
            // ray 1 falls between 90 and 180 degrees. Only the first hit on each ray is pushed, so
            // a body struck by several rays receives several impulses.
            Vector2 rayDir = Quaternion.Euler(0, 0, 360 * (Random.Range(i, i + 1f) / detonationCasts)) * Vector2.up;
            RaycastHit2D hit = Physics2D.Raycast(transform.position, rayDir, explosionRadius, detonationForceLayers);
            if (hit.rigidbody)
            {
                hit.rigidbody.AddForceAtPosition(rayDir * explosionForce, transform.position, ForceMode2D.Impulse);
            }
        }

        if (PlayerInstance && (((Vector2) PlayerInstance.transform.position) - rb.position).magnitude <= explosionRadius && CanSee(
                collider, PlayerInstance.collider))
        {
            PlayerInstance.Kill(gameObject);
        }
        else
        {
            Pooling.Spawn(GetRandom(detonatePfx).gameObject, position: rb.position).Destroy(2f);
        }

        foreach (ExplosiveTrigger trigger in Inst.CurrentLevelSegment.explosiveTriggers)
        {
            if ((trigger.transform.position - transform.position).magnitude < triggerRadius)
            {
                trigger.Trigger();
            }
        }

        Recycle();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (IsInLayerMask(collision.gameObject.layer, autoDetonationLayers))
        {
            Detonate();
        }
        else
        {
            // Only the first contact is used; None keeps whatever velocity the physics engine
            // produced.
            switch (bounceMode)
            {
                case BounceMode.Forward:
                    rb.velocity = Vector2.Reflect(-collision.contacts[0].relativeVelocity, collision.contacts[0].normal) * bounceMultiplier;
                    break;
                case BounceMode.Backward:
                    rb.velocity = collision.contacts[0].relativeVelocity * bounceMultiplier;
                    break;
                case BounceMode.UpNormal:
                    rb.velocity = collision.contacts[0].relativeVelocity.magnitude * collision.contacts[0].normal * bounceMultiplier;
                    break;
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, triggerRadius);
    }
}
