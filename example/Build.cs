/*
 * Static helpers that build game objects, components and persistent listeners in code, the way a
 * scene or prefab file would hold them. Most helpers create or extend one GameObject and return
 * either that object or the component they added. This lets the level and prefab builders chain
 * calls such as Go(...).Tagged(...).Box(...). Blank is the one shared placeholder sprite.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>Small helpers for building objects in code as a scene or prefab file would hold them.</summary>
    public static class Build
    {
        /// <summary>
        /// Every renderer made by Sprite points at this one object, so Driver.Look prints "blank"
        /// for any of them.
        /// </summary>
        public static readonly Sprite Blank = new Sprite { name = "blank" };

        /// <summary>
        /// Parenting happens before localPosition is set, so x and y are relative to parent, or
        /// world coordinates when there is none; z is always 0.
        /// </summary>
        public static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0, bool active = true)
        {
            var g = new GameObject(name);
            if (parent) g.transform.SetParent(parent, false);
            g.transform.localPosition = new Vector3(x, y);
            g.SetActive(active);
            return g;
        }

        /// <summary>
        /// Unlike Go, a parent is required and a RectTransform is added at creation, so UI
        /// components can go on it; position is left untouched.
        /// </summary>
        public static GameObject Ui(string name, Transform parent, bool active = true)
        {
            var g = new GameObject(name, typeof(RectTransform));
            g.transform.SetParent(parent, false);
            g.SetActive(active);
            return g;
        }

        public static T Add<T>(this GameObject g) where T : Component => g.AddComponent<T>();

        /// <summary>Sets a field (public or serialized private) by name, as the inspector does.</summary>
        public static void Set(this object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        public static Text Label(Transform parent, string name, string text = "")
        {
            var t = Ui(name, parent).Add<Text>();
            t.text = text;
            return t;
        }

        /// <summary>
        /// The listener is persistent, like an OnClick entry set in the inspector; with a null
        /// target the button gets no listener at all.
        /// </summary>
        public static Button Btn(Transform parent, string name, Object target, string method, object argument = null, bool active = true)
        {
            var b = Ui(name, parent, active).Add<Button>();
            if (target) b.onClick.AddPersistentListener(target, method, argument);
            return b;
        }

        /// <summary>
        /// With rect false the animator sits on a plain object, as the cannons use.
        /// </summary>
        public static Animator Anim(Transform parent, string name, bool rect = true) =>
            (rect ? Ui(name, parent) : Go(name, parent)).Add<Animator>();

        public static BoxCollider2D Box(this GameObject g, float w, float h, bool trigger = false)
        {
            var c = g.Add<BoxCollider2D>();
            c.size = new Vector2(w, h);
            c.isTrigger = trigger;
            return c;
        }

        public static Rigidbody2D Body(this GameObject g, RigidbodyType2D type = RigidbodyType2D.Static, float mass = 1)
        {
            var rb = g.Add<Rigidbody2D>();
            rb.bodyType = type;
            rb.mass = mass;
            return rb;
        }

        public static SpriteRenderer Sprite(this GameObject g, Color? color = null)
        {
            var r = g.Add<SpriteRenderer>();
            r.sprite = Blank;
            r.color = color ?? Color.white;
            return r;
        }

        /// <summary>
        /// Layer stays unchanged when layer is null, so Tagged("Anchor") sets only the tag.
        /// </summary>
        public static GameObject Tagged(this GameObject g, string tag, string layer = null)
        {
            g.tag = tag;
            if (layer != null) g.layer = LayerMask.NameToLayer(layer);
            return g;
        }

        /// <summary>
        /// A property, so each read builds a new curve running from (0,0) to (1,1).
        /// </summary>
        public static AnimationCurve Linear => AnimationCurve.Linear(0, 0, 1, 1);

        public static Gradient Gradient(Color a, Color b) => new Gradient
        {
            colorKeys = new[] { new GradientColorKey(a, 0), new GradientColorKey(b, 1) }
        };

        /// <summary>Calls OnValidate on every script in the hierarchy, as the editor does when it saves.</summary>
        public static GameObject Validate(this GameObject g)
        {
            // The true argument includes inactive children, so scripts under objects built with
            // active false are validated too.
            foreach (var mb in g.GetComponentsInChildren<MonoBehaviour>(true)) Host.Call(mb, "OnValidate");
            return g;
        }

        /// <summary>
        /// The ParticleSystem is added before T, and T must derive from PooledObject.
        /// </summary>
        public static T Effect<T>(string name) where T : PooledObject
        {
            var g = Host.Prefab(name);
            g.Add<ParticleSystem>();
            return g.Add<T>();
        }
    }
}
