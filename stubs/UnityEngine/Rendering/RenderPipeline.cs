// Stand-in for the render pipeline packages (UnityEngine.Rendering, URP): Volume weight, renderer feature on/off.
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

