// Stand-in for Unity's UI (UnityEngine.UI), its events (UnityEngine.Events) and its EventSystem:
// the components with the fields the mods set, clicks as plain events, selection as a plain field.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>A callback without arguments, made from a System.Action.</summary>
    public sealed class UnityAction
    {
        private readonly Action _action;

        public UnityAction(Action action) { _action = action; }

        public static implicit operator UnityAction(Action action) => new UnityAction(action);

        public void Invoke() => _action();
    }

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => _calls.Add(call);

        /// <summary>Calls every listener, in the order they were added.</summary>
        public void Invoke()
        {
            foreach (UnityAction call in _calls.ToArray()) call.Invoke();
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Keeps which object is selected; the host moves the selection.</summary>
    public sealed class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint }

        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;
    }

    public class Button : Selectable
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }

    public sealed class RectMask2D : MonoBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public sealed class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
        public RectTransform viewport, content;

        /// <summary>
        /// A wheel step over the viewport, as the EventSystem hands it on: the content moves by the
        /// step times scrollSensitivity, up for a step down, and stays within the content's height.
        /// </summary>
        public void OnScroll(Vector2 scrollDelta)
        {
            if (!vertical || content == null || viewport == null) return;
            float max = Mathf.Max(0f, content.rect.height - viewport.rect.height);
            float y = Mathf.Clamp(content.anchoredPosition.y - scrollDelta.y * scrollSensitivity, 0f, max);
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, y);
        }
    }
}
