// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour, ScriptableObject): objects that read as null once destroyed, a hierarchy, and
// components found by type. Messages and copies are run by Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && IsNull(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives only the name, whereas Unity's ToString adds the type in parentheses after the
        /// name.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)Host.Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Host.Instantiate(original, parent);
        public static void Destroy(Object obj) => Host.Destroy(obj, 0);
        public static void Destroy(Object obj, float t) => Host.Destroy(obj, t);
        /// <summary>
        /// Does nothing in this stub, while Unity keeps the target alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Host.SceneComponents().Where(c => c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true;
        [NonSerialized] internal bool asset;
        [NonSerialized] readonly Transform tr;
        public int layer;
        /// <summary>
        /// Any string can be set as the tag here, while Unity throws when the tag is not defined in
        /// the project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tr = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            tr.go = this;
            this.components.Add(tr);
            Host.Register(this);
            foreach (var t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        internal bool IsAsset => tr.root.gameObject.asset;
        /// <summary>Active with every parent, assets included (what GetComponentsInChildren looks at).</summary>
        internal bool ActiveChain => active && (tr.parent == null || tr.parent.gameObject.ActiveChain);
        public bool activeInHierarchy => !destroyed && ActiveChain && !IsAsset;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            Host.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Host.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => !(c as Object).destroyed);
        public Component GetComponent(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !active) yield break;
            yield return this;
            foreach (var c in tr.children.ToArray())
                foreach (var g in c.gameObject.Subtree(includeInactive)) yield return g;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !ActiveChain) return new T[0];
            return Subtree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform parentTr;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        public Transform parent { get => parentTr; set => SetParent(value, true); }
        public Transform root => parentTr == null ? this : parentTr.root;

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p == parentTr) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = go.activeInHierarchy;
            parentTr?.children.Remove(this);
            parentTr = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            Host.ActivationChanged(go, was);
        }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 position
        {
            get => parentTr == null ? lp : parentTr.TransformPoint(lp);
            set => lp = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTr == null ? lr : parentTr.rotation * lr;
            set => lr = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTr == null ? ls : Vector3.Scale(parentTr.lossyScale, ls);
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(v.x / s.x, v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);
        /// <summary>
        /// The rect is always centered on the pivot at the middle, as with Unity's default pivot of
        /// (0.5, 0.5). Unity moves it by the actual pivot and works the size out from the anchors.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Host.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => isEnabled && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onEnableCalled;
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Host.StopCoroutines(c => c.owner == this && c.root == routine);
        public void StopCoroutine(Coroutine routine) => Host.StopCoroutines(c => c == routine);
        public void StopAllCoroutines() => Host.StopCoroutines(c => c.owner == this);
    }

    public class ScriptableObject : Object { }

    public class TextAsset : Object
    {
        public string text;
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
        public int order;
    }
}
