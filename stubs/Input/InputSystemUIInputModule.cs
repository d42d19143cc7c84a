// Stand-in for the Input System package: the UI input module component, which the pause menu only enables and disables.
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour
    {
    }
}
