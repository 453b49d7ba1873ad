// Stand-ins for Spine's SkeletonRenderer (a renderer component with nothing to draw here) and
// NaughtyAttributes' Button attribute (an inspector button in the editor).
namespace Spine.Unity
{
    public class SkeletonRenderer : UnityEngine.MonoBehaviour { }
}

namespace NaughtyAttributes
{
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class ButtonAttribute : System.Attribute
    {
        public ButtonAttribute(string text = null) { }
    }
}
