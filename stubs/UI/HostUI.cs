// Stand-in host part for Unity UI: a click on a Button, as the pointer or submit key would make it.
using UnityEngine.UI;

namespace Stubs
{
    public static partial class Host
    {
        public static bool Click(Button button)
        {
            if (button == null || !button.isActiveAndEnabled || !button.interactable) return false;
            button.onClick.Invoke();
            return true;
        }
    }
}
