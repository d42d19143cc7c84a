// Stand-in for Unity UI (UnityEngine.UI and Canvas): graphics keeping their state, Selectable navigation and selection, Button.onClick.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
    }

    public class Image : Graphic
    {
        float fill = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public void SetNativeSize()
        {
            if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
        }
    }

    public struct Navigation
    {
        public enum Mode { Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };

        public Selectable FindSelectableOnUp() => FindSelectable(Vector3.up, navigation.selectOnUp);
        public Selectable FindSelectableOnDown() => FindSelectable(Vector3.down, navigation.selectOnDown);
        public Selectable FindSelectableOnLeft() => FindSelectable(Vector3.left, navigation.selectOnLeft);
        public Selectable FindSelectableOnRight() => FindSelectable(Vector3.right, navigation.selectOnRight);

        // Explicit navigation gives its target; otherwise the active interactable Selectable that lies
        // most nearly along the direction and nearest (score = dot / distance^2).
        Selectable FindSelectable(Vector3 localDirection, Selectable explicitTarget)
        {
            if (navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            // Distances run between transform positions, while Unity measures from a point on this
            // rect's edge to each other rect's centre.
            Vector3 direction = transform.rotation * localDirection, from = transform.position;
            Selectable best = null;
            float bestScore = 0f;
            foreach (var other in FindObjectsByType<Selectable>(FindObjectsSortMode.None))
            {
                if (other == this || !other.interactable || !other.isActiveAndEnabled) continue;
                Vector3 offset = other.transform.position - from;
                float along = Vector3.Dot(direction, offset);
                if (along <= 0f) continue;
                float score = along / offset.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = other; }
            }
            return best;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        float current;
        /// <summary>
        /// The range is fixed at 0 to 1, with no minValue, maxValue, wholeNumbers or onValueChanged
        /// as Unity's Slider has.
        /// </summary>
        public float value { get => current; set => current = Mathf.Clamp01(value); }
    }

    public class Scrollbar : Selectable
    {
        float current;
        public float value { get => current; set => current = Mathf.Clamp01(value); }
    }

    public class ScrollRect : UIBehaviour
    {
    }
}
