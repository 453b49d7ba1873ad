// Stand-in for the Unity player loop: messages by reflection in Unity's order, coroutines, Instantiate's
// copy, deferred Destroy, and a frame loop that the host (example, tests) steps in game time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static List<GameObject> objects = new List<GameObject>();
        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool loading;
        static float fixedAccumulator;

        /// <summary>Seconds per frame the host steps at.</summary>
        public static float FrameTime = 1 / 60f;
        /// <summary>Everything logged since the last reset.</summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>Drops the whole scene and every engine state, as a fresh player start.</summary>
        public static void Reset()
        {
            foreach (var g in objects.ToArray())
                if (g && g.transform.parent == null && !g.asset) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroys.Clear(); Log.Clear();
            fixedAccumulator = 0;
            Time.Reset();
            Input.Reset();
            Camera.main = null;
            Gizmos.Drawn.Clear();
            Application.QuitRequested = false;
            Application.systemLanguage = SystemLanguage.English;
            RemoteSettings.Reset();
        }

        /// <summary>A prefab asset: a hierarchy outside the scene whose scripts never run.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var g = new GameObject(name, components);
            g.asset = true;
            return g;
        }

        /// <summary>Objects created between BeginScene and LoadScene wait, as a scene file does, and then wake together.</summary>
        public static void BeginScene() => loading = true;
        public static void LoadScene()
        {
            loading = false;
            foreach (var g in objects.ToArray())
                if (g && g.transform.parent == null && g.activeInHierarchy) Activate(g);
        }

        public static IEnumerable<GameObject> SceneObjects => objects.Where(g => g && !g.IsAsset);
        public static IEnumerable<Component> SceneComponents() => SceneObjects.SelectMany(g => g.components).Where(c => c);
        public static GameObject Find(string name, bool activeOnly = true) =>
            SceneObjects.FirstOrDefault(g => g.name == name && (!activeOnly || g.activeInHierarchy));

        internal static void Register(GameObject g) => objects.Add(g);
        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (!loading && c.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        static IEnumerable<GameObject> Subtree(GameObject g) =>
            new[] { g }.Concat(g.transform.children.ToArray().SelectMany(c => Subtree(c.gameObject)));

        static void Activate(GameObject root)
        {
            foreach (var g in Subtree(root))
                if (g.activeInHierarchy)
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                        if (g.activeInHierarchy && mb) Wake(mb);
        }

        static void Deactivate(GameObject root)
        {
            foreach (var g in Subtree(root))
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    StopCoroutines(c => c.owner == mb);
                    if (mb.onEnableCalled)
                    {
                        mb.onEnableCalled = false;
                        Call(mb, "OnDisable");
                    }
                }
        }

        internal static void ActivationChanged(GameObject g, bool wasActive)
        {
            if (loading) return;
            bool now = g.activeInHierarchy;
            if (now && !wasActive) Activate(g);
            else if (!now && wasActive) Deactivate(g);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (loading || !(b is MonoBehaviour mb) || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Wake(mb);
            else if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && !x.IsAbstract);
            return methods[(type, name)] = m;
        }

        /// <summary>Calls a message on a script if it has it; an exception is logged, as Unity does, and play goes on.</summary>
        public static bool Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                object result = m.Invoke(mb, ps.Length == 0 ? null : ps.Select((p, i) => args != null && i < args.Length ? args[i] : null).ToArray());
                if (result is IEnumerator e) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
            return true;
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(which).ToArray())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void Advance(Coroutine c)
        {
            c.frame = Time.frameCount;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    moved = false;
                    c.stack.Clear();
                }
                if (c.done) return;
                if (!moved)
                {
                    if (c.stack.Count > 0) c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; coroutines.Remove(c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.ToArray())
                if (!c.done && ready(c)) Advance(c);
        }

        static bool ReadyAfterUpdate(Coroutine c)
        {
            if (c.frame == Time.frameCount) return false;
            switch (c.wait)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= c.until;
                case Coroutine other: return other.done;
                case WaitForFixedUpdate _: return false;
                // Any other yielded object resumes right after the next frame's Update in this
                // stub. Unity gives some yield instructions, such as WaitForEndOfFrame, their own
                // later point in the frame.
                default: return true;
            }
        }

        // ---- Frame loop ----

        static MonoBehaviour[] Live() => behaviours.Where(b => b && b.isActiveAndEnabled && b.onEnableCalled).ToArray();

        static void RunStarts()
        {
            foreach (var mb in Live())
                if (!mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
        }

        /// <summary>Runs frames of FrameTime seconds each.</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs as many frames as fill the given game seconds.</summary>
        public static void Run(float seconds) => Step(Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4)));

        /// <summary>
        /// The frame sends only Start, FixedUpdate and Update. Unlike Unity, which also calls
        /// LateUpdate after Update each frame, this stub never runs a script's LateUpdate.
        /// </summary>
        static void Frame()
        {
            Time.BeginFrame(FrameTime);
            RunStarts();
            fixedAccumulator += FrameTime * Time.timeScale;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) Call(mb, "FixedUpdate");
                Resume(c => c.wait is WaitForFixedUpdate);
                Time.inFixedStep = false;
            }
            RunStarts();
            foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) Call(mb, "Update");
            Resume(ReadyAfterUpdate);
            ProcessDestroys();
            Input.EndFrame();
        }

        // ---- Destroy ----

        internal static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            pendingDestroys.Add((obj, Time.time + t));
            if (loading) ProcessDestroys();
        }

        static void ProcessDestroys()
        {
            foreach (var p in pendingDestroys.ToArray())
                if (p.at <= Time.time || loading)
                {
                    pendingDestroys.Remove(p);
                    DestroyNow(p.obj);
                }
        }

        static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject g)
            {
                if (g.activeInHierarchy) Deactivate(g);
                foreach (var sub in Subtree(g).ToArray())
                {
                    foreach (var mb in sub.components.OfType<MonoBehaviour>().ToArray())
                        if (mb.awoken) Call(mb, "OnDestroy");
                    foreach (var c in sub.components) c.destroyed = true;
                    sub.destroyed = true;
                    objects.Remove(sub);
                }
                g.transform.parentTr?.children.Remove(g.transform);
                g.transform.parentTr = null;
                behaviours.RemoveAll(b => b.destroyed);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(x => x.owner == mb);
                    if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
                    if (mb.awoken) Call(mb, "OnDestroy");
                    behaviours.Remove(mb);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, Transform parent)
        {
            var srcRoot = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            bool wasLoading = loading;
            loading = true;
            var dstRoot = CopyObject(srcRoot, map);
            dstRoot.name = srcRoot.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component sc) CopyFields(sc, pair.Value, sc.GetType(), map);
            dstRoot.transform.SetParent(parent, false);
            loading = wasLoading;
            if (!loading && dstRoot.activeInHierarchy) Activate(dstRoot);
            return map[original];
        }

        static GameObject CopyObject(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { layer = src.layer, tag = src.tag };
            dst.active = src.active;
            map[src] = dst;
            foreach (var c in src.components)
            {
                Component copy = c is Transform ? dst.transform : dst.AddComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
                CopyObject(child.gameObject, map).transform.SetParent(dst.transform, false);
            return dst;
        }

        static bool IsEngine(Type t) => t.Assembly == typeof(Host).Assembly;

        static bool Serialized(FieldInfo f, bool engine)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (engine) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsEngine(t)) return true;
            return !t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map)
        {
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f, IsEngine(t)))
                        f.SetValue(dst, Clone(f.GetValue(src), map));
        }

        static object Clone(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                // A null field of a serializable class stays null in the copy here. Unity's
                // serializer instead gives such a field a new default instance on Instantiate.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate _: return null;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Clone(a.GetValue(i), map), i);
                    return arr;
                case IDictionary d:
                    var nd = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry e in d) nd[e.Key] = Clone(e.Value, map);
                    return nd;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(Clone(e, map));
                    return nl;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum) return v;
            // The copy keeps the value's runtime type, so a derived object stays derived in this
            // stub. Unity's default field serialization rebuilds it as the field's declared type.
            object copy = type.IsValueType ? v : (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type));
            CopyFields(v, copy, type, map);
            return copy;
        }
    }
}
