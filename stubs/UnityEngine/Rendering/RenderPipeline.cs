// Stand-in for the render pipeline packages (UnityEngine.Rendering, URP, GlobalIllumination): Volume weight, renderer feature on/off.
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ScriptableRendererFeature : ScriptableObject
    {
        bool active = true;
        public bool isActive => active;
        public void SetActive(bool active) => this.active = active;
    }
}

// CarController imports this namespace and uses none of its types; a namespace needs a type to exist.
namespace UnityEngine.Experimental.GlobalIllumination { public enum LightMode { } }
