// Stand-in for Unity's rendering and animation components: data holders with no drawing. Animator
// records the states played and sends their animation events; the scene sets clips, transitions and
// events.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Dictionary<string, int> ints = new Dictionary<string, int>();
        public Material() { }
        public Material(Material source) { name = source.name; ints = new Dictionary<string, int>(source.ints); }
        public int GetInt(string property) => ints.TryGetValue(property, out var v) ? v : 0;
        public void SetInt(string property, int value) => ints[property] = value;
    }

    public class Sprite : Object
    {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        /// <summary>
        /// The body is empty here, while Unity recomputes the mesh bounds from its vertices.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [NonSerialized] Material instance;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        /// <summary>The renderer's own copy of its shared material, made on first use as in Unity.</summary>
        public Material material
        {
            get => instance ?? (instance = sharedMaterial ? new Material(sharedMaterial) : new Material());
            set { sharedMaterial = value; instance = null; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        /// <summary>
        /// The box is centered on the transform and ignores both rotation and the sprite's own
        /// center. Unity fits its box around the rotated sprite as drawn.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, sprite ? Vector3.Scale(sprite.bounds.size, transform.lossyScale) : Vector3.zero);
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public float startWidth = 1, endWidth = 1;
        public Color startColor = Color.white, endColor = Color.white;
        public Gradient colorGradient = new Gradient();
        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
        public void SetPositions(Vector3[] p) => Array.Copy(p, positions, Math.Min(p.Length, positions.Length));
        public int GetPositions(Vector3[] p)
        {
            int n = Math.Min(p.Length, positions.Length);
            Array.Copy(positions, p, n);
            return n;
        }
    }

    public enum ParticleSystemShapeType { Sphere, Box, Mesh }

    public class ParticleSystem : Component
    {
        float rate = 10;
        ParticleSystemShapeType shapeType;
        Mesh shapeMesh;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;

        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => new MinMaxCurve(ps.rate); set => ps.rate = value.constant; }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public ParticleSystemShapeType shapeType { get => ps.shapeType; set => ps.shapeType = value; }
            public Mesh mesh { get => ps.shapeMesh; set => ps.shapeMesh = value; }
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main { get; internal set; }
        public bool orthographic = true;
        public float orthographicSize = 5;
        public Color backgroundColor = Color.black;

        /// <summary>The scene's main camera (tag MainCamera).</summary>
        public void MakeMain() => main = this;

        float Scale => orthographicSize * 2 / Screen.height;
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * Scale, c.y + (p.y - Screen.height / 2f) * Scale, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3((p.x - c.x) / Scale + Screen.width / 2f, (p.y - c.y) / Scale + Screen.height / 2f, p.z - c.z);
        }
    }

    public struct AnimatorStateInfo
    {
        public float length;
    }

    public class Animator : Behaviour
    {
        /// <summary>Clip length in seconds per state, as the controller the scene sets holds them.</summary>
        public Dictionary<string, float> clipLengths = new Dictionary<string, float>();
        /// <summary>The state each trigger leads to, as the controller's transitions hold them.</summary>
        public Dictionary<string, string> triggerStates = new Dictionary<string, string>();
        /// <summary>Animation events: a method sent to this object's scripts at a time into a state.</summary>
        public List<(string state, float time, string method)> events = new List<(string, float, string)>();
        public string CurrentState { get; private set; } = "";
        public readonly List<string> Triggers = new List<string>();
        int plays;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Animator is not playing an AnimatorController");
                return;
            }
            CurrentState = stateName;
            plays++;
            foreach (var e in events)
                if (e.state == stateName)
                    foreach (var mb in GetComponents<MonoBehaviour>())
                        mb.StartCoroutine(SendEvent(mb, e.time, e.method, plays));
        }

        IEnumerator SendEvent(MonoBehaviour receiver, float time, string method, int play)
        {
            yield return new WaitForSeconds(time);
            // Another Play since then cancels the event.
            if (play == plays) Host.Call(receiver, method);
        }

        public void SetTrigger(string name)
        {
            Triggers.Add(name);
            // The target state is entered at once here. In Unity the trigger stays set until a
            // transition uses it in a later animator update, and the transition can blend over
            // time.
            if (triggerStates.TryGetValue(name, out var state)) Play(state);
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { length = clipLengths.TryGetValue(CurrentState, out var l) ? l : 1 };
    }
}
