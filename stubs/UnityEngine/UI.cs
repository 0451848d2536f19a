// Stand-in for UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems,
// UnityEngine.Analytics and UnityEngine.SceneManagement. Nothing is drawn: the UI components hold
// their values and raise their events.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        string value = "";

        public string text { get { return value; } set { this.value = value ?? ""; } }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1;
        public TextGenerator cachedTextGenerator { get { return new TextGenerator(value); } }
    }

    public class Image : Graphic
    {
    }

    public class RawImage : Graphic
    {
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : MonoBehaviour
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool on;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        // A change of value notifies the listeners.
        public bool isOn
        {
            get { return on; }
            set
            {
                if (value == on)
                    return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveAllListeners() { calls.Clear(); }

        public void Invoke()
        {
            foreach (var call in calls.ToArray())
                call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { calls.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public Vector3 worldPosition;
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>
    /// The real AnalyticsResult also has failure values; here Ok is the only one.
    /// </summary>
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        // Every event sent, in order.
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        /// <summary>
        /// Unity Analytics sends the event to its service and can report failure; this stub only
        /// adds the event to events, logs it and always returns Ok.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            var data = eventData == null ? "" : " {" + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)) + "}";
            Debug.Log("Analytics: " + customEventName + data);
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    // The game only imports this namespace; scenes load through Application.
    public static class SceneManager
    {
    }
}
