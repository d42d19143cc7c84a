// Stand-in for Unity UI's event system (UnityEngine.EventSystems): the current EventSystem, its selection and OnSelect.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
    }

    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        static EventSystem()
        {
            Stubs.Host.OnReset += enabledSystems.Clear;
        }

        /// <summary>
        /// The most recently enabled system is current here, while Unity returns the first one in
        /// its list.
        /// </summary>
        public static EventSystem current => enabledSystems.Count > 0 ? enabledSystems[enabledSystems.Count - 1] : null;

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// No OnDeselect reaches the previous selection here, unlike Unity.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            currentSelectedGameObject = selected;
            if (selected == null) return;
            var data = new BaseEventData();
            foreach (var handler in selected.GetComponentsInChildren<ISelectHandler>())
                if (handler is Component c && c.gameObject == selected && (!(c is Behaviour b) || b.isActiveAndEnabled)) handler.OnSelect(data);
        }

        void OnEnable() => enabledSystems.Add(this);
        void OnDisable() => enabledSystems.Remove(this);
    }
}
