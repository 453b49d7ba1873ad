// Stand-in for Unity's 2D physics: no simulation. Bodies hold their values, forces change velocity,
// ray casts answer from the enabled colliders' shapes, contacts from their bounds; the host delivers
// collision and trigger messages in place of the physics engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }
    public enum ForceMode2D { Force, Impulse }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    public class PhysicsMaterial2D : Object { }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1;
        public float gravityScale = 1;
        public RigidbodyType2D bodyType;
        public bool simulated = true;
        public RigidbodyConstraints2D constraints;
        public Vector2 centerOfMass;

        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0, 0, value); }
        public Vector2 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public void MoveRotation(float angle) => rotation = angle;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic || !simulated) return;
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime);
        }
        /// <summary>
        /// The position is ignored, so no spin is added. In Unity, a force applied away from the
        /// center of mass also changes angularVelocity.
        /// </summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) => AddForce(force, mode);
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal abstract Vector2[] WorldShape();

        public Bounds bounds
        {
            get
            {
                var s = WorldShape();
                if (s.Length == 0) return new Bounds(transform.position, Vector3.zero);
                float minX = s.Min(p => p.x), maxX = s.Max(p => p.x), minY = s.Min(p => p.y), maxY = s.Max(p => p.y);
                return new Bounds(new Vector3((minX + maxX) / 2, (minY + maxY) / 2), new Vector3(maxX - minX, maxY - minY));
            }
        }

        internal bool Live => isActiveAndEnabled;

        /// <summary>
        /// Touching is judged by overlapping bounding boxes, so two shapes whose boxes overlap
        /// count as touching even when the shapes themselves do not meet. Unity uses the contacts
        /// found in the last physics step.
        /// </summary>
        IEnumerable<Collider2D> Touching() => Physics2D.All().Where(c => c != this && !c.isTrigger && c.bounds.Intersects(bounds));

        public bool OverlapPoint(Vector2 point) => Live && Physics2D.Inside(WorldShape(), point);

        public bool IsTouching(Collider2D other) => Live && other && other.Live && other != this && other.bounds.Intersects(bounds);

        public int GetContacts(Collider2D[] results)
        {
            Array.Clear(results, 0, results.Length);
            int n = 0;
            foreach (var c in Touching()) if (n < results.Length) results[n++] = c;
            return n;
        }

        public int GetContacts(ContactPoint2D[] results)
        {
            int n = 0;
            var b = bounds;
            foreach (var c in Touching())
            {
                if (n >= results.Length) break;
                var o = c.bounds;
                float overlapX = Math.Min(b.max.x, o.max.x) - Math.Max(b.min.x, o.min.x);
                float overlapY = Math.Min(b.max.y, o.max.y) - Math.Max(b.min.y, o.min.y);
                Vector2 normal = overlapY <= overlapX
                    ? new Vector2(0, b.center.y >= o.center.y ? 1 : -1)
                    : new Vector2(b.center.x >= o.center.x ? 1 : -1, 0);
                results[n++] = new ContactPoint2D { normal = normal };
            }
            return n;
        }

        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity)
        {
            var b = bounds;
            Vector3 end = b.center + (Vector3)(direction.normalized * distance);
            // Any live collider whose bounds meet the box swept from this collider's bounds is
            // reported. Its point is that collider's bounds center, and its distance stays 0.
            // Unity gives the first contact point of the real shapes and the distance travelled to
            // it.
            var swept = new Bounds((b.center + end) / 2, b.size + new Vector3(Math.Abs(end.x - b.center.x), Math.Abs(end.y - b.center.y)));
            var own = attachedRigidbody;
            int n = 0;
            foreach (var c in Physics2D.All())
            {
                if (n >= results.Length) break;
                if (c == this || (own && c.attachedRigidbody == own) || !c.bounds.Intersects(swept)) continue;
                results[n++] = new RaycastHit2D { collider = c, point = c.bounds.center, normal = -direction.normalized };
            }
            return n;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2[] WorldShape()
        {
            Vector2 h = size / 2;
            return new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) }
                .Select(p => (Vector2)transform.TransformPoint(offset + p)).ToArray();
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Vector2[] WorldShape()
        {
            Vector2 c = transform.TransformPoint(offset);
            var s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            // The circle is treated as a 24-sided polygon, so rays and point tests can miss close
            // to its edge where Unity's exact circle would give a hit.
            return Enumerable.Range(0, 24).Select(i => c + new Vector2(Mathf.Cos(i * Mathf.PI / 12), Mathf.Sin(i * Mathf.PI / 12)) * r).ToArray();
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];
        internal override Vector2[] WorldShape() => points.Select(p => (Vector2)transform.TransformPoint(offset + p)).ToArray();
    }

    public abstract class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        /// <summary>
        /// This is a plain field that keeps whatever is written to it, while Unity computes it from
        /// the joint solver every physics step.
        /// </summary>
        public Vector2 reactionForce;
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
    }

    public abstract class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor, connectedAnchor;
    }

    public class HingeJoint2D : AnchoredJoint2D { }

    public class DistanceJoint2D : AnchoredJoint2D
    {
        public float distance = 1;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point, normal;
        public float distance;
        public Rigidbody2D rigidbody => collider ? collider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider;
    }

    public struct ContactPoint2D
    {
        public Vector2 normal, relativeVelocity;
        public float normalImpulse;
    }

    /// <summary>Built by the host, which reports collisions in place of the physics engine.</summary>
    public class Collision2D
    {
        public Collider2D collider;
        public ContactPoint2D[] contacts;
        public Collision2D(Collider2D collider, Vector2 relativeVelocity, float normalImpulse, Vector2 normal)
        {
            this.collider = collider;
            contacts = new[] { new ContactPoint2D { relativeVelocity = relativeVelocity, normalImpulse = normalImpulse, normal = normal } };
        }
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => collider.gameObject;
        public int contactCount => contacts.Length;
        public ContactPoint2D GetContact(int index) => contacts[index];
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~4;
        internal static IEnumerable<Collider2D> All() => Host.SceneComponents().OfType<Collider2D>().Where(c => c.Live);

        /// <summary>
        /// Every layer is reported as colliding with every other layer, whatever the argument.
        /// Unity reads the project's layer collision matrix.
        /// </summary>
        public static int GetLayerCollisionMask(int layer) => ~0;

        static IEnumerable<RaycastHit2D> Hits(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            foreach (var c in All())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var s = c.WorldShape();
                if (s.Length < 2) continue;
                if (Inside(s, origin))
                {
                    yield return new RaycastHit2D { collider = c, point = origin, normal = -d, distance = 0 };
                    continue;
                }
                float best = float.MaxValue;
                Vector2 normal = Vector2.zero;
                for (int i = 0; i < s.Length; i++)
                {
                    Vector2 a = s[i], b = s[(i + 1) % s.Length], e = b - a;
                    float den = d.x * e.y - d.y * e.x;
                    if (Math.Abs(den) < 1e-9f) continue;
                    Vector2 w = a - origin;
                    float t = (w.x * e.y - w.y * e.x) / den, u = (w.x * d.y - w.y * d.x) / den;
                    if (t >= 0 && t <= distance && u >= 0 && u <= 1 && t < best)
                    {
                        best = t;
                        normal = new Vector2(-e.y, e.x).normalized;
                        if (Vector2.Dot(normal, d) > 0) normal = -normal;
                    }
                }
                if (best < float.MaxValue)
                    yield return new RaycastHit2D { collider = c, point = origin + d * best, normal = normal, distance = best };
            }
        }

        internal static bool Inside(Vector2[] poly, Vector2 p)
        {
            bool inside = false;
            if (poly.Length < 3) return false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            return inside;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Hits(origin, direction, distance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) =>
            Raycast(start, end - start, (end - start).magnitude, layerMask);
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) =>
            Hits(start, end - start, (end - start).magnitude, layerMask).OrderBy(h => h.distance).ToArray();
    }
}
