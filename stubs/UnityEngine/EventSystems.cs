// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem (selection), event data, the
// handler interfaces and ExecuteEvents, through which the host sends pointer and select events.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Imitates Unity's UI event layer only in part. EventSystem keeps the list of enabled systems
    /// and the current selection but polls no input, so pointer and select events reach handlers
    /// only when code calls ExecuteEvents.Execute. As in Unity, Execute skips inactive objects and
    /// disabled behaviours.
    /// </summary>
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        // Lifecycle hooks for the engine's by-name calls; subclasses override them (or hide them,
        // as the project's Button subclasses do with a private Start).
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored and nothing is stored. Unity's BaseEventData keeps
        /// it and offers selectedObject, currentInputModule, Use and used.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>
        /// Only the button is carried. Unity's PointerEventData also holds position, delta, the
        /// pressed and entered objects, click count and more, and none of these reach handlers
        /// here.
        /// </summary>
        public InputButton button { get; set; } = InputButton.Left;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        // The first enabled EventSystem; destroyed ones (e.g. after Engine.Reset) are dropped.
        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(es => es == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
            set
            {
                int index = s_EventSystems.IndexOf(value);
                if (index > 0)
                {
                    s_EventSystems.RemoveAt(index);
                    s_EventSystems.Insert(0, value);
                }
                else if (index < 0)
                {
                    Debug.LogError("Failed setting EventSystem.current to unknown EventSystem " + value);
                }
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_EventSystems.Contains(this))
            {
                s_EventSystems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        // Sends OnDeselect to the old selection's handlers, then OnSelect to the new one's.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + (selected == null ? "null" : selected.name) + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }
    }

    // Unity's dispatcher; the host uses it to send events to every handler on a GameObject.
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if ((data as T) == null)
            {
                throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data?.GetType(), typeof(T)));
            }
            return data as T;
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } =
            (h, e) => h.OnPointerEnter(ValidateEventData<PointerEventData>(e));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } =
            (h, e) => h.OnPointerExit(ValidateEventData<PointerEventData>(e));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } =
            (h, e) => h.OnPointerDown(ValidateEventData<PointerEventData>(e));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } =
            (h, e) => h.OnPointerUp(ValidateEventData<PointerEventData>(e));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (h, e) => h.OnPointerClick(ValidateEventData<PointerEventData>(e));
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

        // Calls functor on each component of target implementing T (Behaviours only when active and
        // enabled); a handler that throws is logged and the others still run. True if any handled it.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            var handlers = GetHandlers<T>(target);
            foreach (var handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        private static List<T> GetHandlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy)
            {
                return list;
            }
            foreach (var component in go.GetComponents<Component>())
            {
                if (component is T handler)
                {
                    if (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                    {
                        list.Add(handler);
                    }
                }
            }
            return list;
        }
    }
}
