// Stand-in for Unity UI and events (UnityEngine.UI, UnityEngine.Events, Canvas): data holders;
// UnityEvent keeps runtime listeners and the persistent target/method entries a scene sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }

    [Serializable]
    public class UnityEvent
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        /// <summary>Scene: a persistent call, invoked on its target by reflection.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null) =>
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });

        public void AddListener(UnityAction call) => (listeners ??= new List<UnityAction>()).Add(call);
        public Object GetPersistentTarget(int index) => persistentCalls[index].target;
        public string GetPersistentMethodName(int index) => persistentCalls[index].methodName;

        public void Invoke()
        {
            foreach (var p in persistentCalls.ToArray())
            {
                if (!p.target) continue;
                var args = p.argument == null ? new object[0] : new[] { p.argument };
                var m = p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(x => x.Name == p.methodName && x.GetParameters().Length == args.Length);
                try { m.Invoke(p.target, args); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            }
            foreach (var l in (listeners ?? new List<UnityAction>()).ToArray()) l();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Slider : Behaviour
    {
        public float value;
    }

    public class Button : Behaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        /// <summary>
        /// Nothing in this stub raises onClick on a press, unlike Unity's Button, which invokes it
        /// when clicked through the event system.
        /// </summary>
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}
