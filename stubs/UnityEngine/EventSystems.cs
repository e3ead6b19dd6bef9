// Stand-in for UnityEngine.EventSystems: the EventSystem that knows the selected object, pointer
// event data, and ExecuteEvents that sends a click to the handlers of a GameObject.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    /// Base of the UI components; they are scripts of the object they sit on.
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        [System.NonSerialized] GameObject selected;

        /// The last enabled EventSystem of the scene, as the engine keeps it.
        public static EventSystem current
        {
            get { systems.RemoveAll(s => !s); return systems.LastOrDefault(); }
            set { systems.Remove(value); if (value) systems.Add(value); }
        }

        public GameObject currentSelectedGameObject => selected ? selected : null;

        /// The object the player pressed last (the host selects what its input presses).
        public void SetSelectedGameObject(GameObject g) => selected = g;

        void OnEnable() => current = this;
        void OnDisable() => systems.Remove(this);
    }

    public class BaseEventData
    {
        readonly EventSystem system;
        public BaseEventData(EventSystem eventSystem) { system = eventSystem; }
        public GameObject selectedObject => system ? system.currentSelectedGameObject : null;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position;
        public GameObject pointerPress;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (h, data) => h.OnPointerClick(data as PointerEventData);

        /// Calls the function on every active handler of type T on the object; true if any was found.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (var h in handlers) functor(h, eventData);
            return handlers.Count > 0;
        }
    }

    public abstract class BaseRaycaster : UIBehaviour { }
}
