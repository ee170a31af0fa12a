// Stand-in for the Unity engine: UnityEngine.EventSystems (pointer events, EventTrigger) and UnityEngine.Events (UnityEvent).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 _arg0);

    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction _call) { calls.Add(_call); }
        public override void RemoveAllListeners() { calls.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction a in calls.ToArray())
                a();
        }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> _call) { calls.Add(_call); }
        public override void RemoveAllListeners() { calls.Clear(); }

        public void Invoke(T0 _arg0)
        {
            foreach (UnityAction<T0> a in calls.ToArray())
                a(_arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public abstract class AbstractEventData
    {
        /// <summary>
        /// This body is empty here. Unity's Use marks the event data as used, which this class
        /// cannot report.
        /// </summary>
        public virtual void Use() { }
    }

    public class BaseEventData : AbstractEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData _event_data); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData _event_data); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData _event_data); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData _event_data); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData _event_data); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData _event_data); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData _event_data); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData _event_data); }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Drop = 6,
        Scroll = 7,
        UpdateSelected = 8,
        Select = 9,
        Deselect = 10,
        Move = 11,
        InitializePotentialDrag = 12,
        BeginDrag = 13,
        EndDrag = 14,
        Submit = 15,
        Cancel = 16,
    }

    /// <summary>
    /// Only the five pointer callbacks are implemented, so entries for other trigger types such as
    /// Drag, BeginDrag or Drop never fire here. Unity's EventTrigger handles those events too.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        private List<Entry> entries = new List<Entry>();

        public List<Entry> triggers { get { return entries; } set { entries = value; } }

        void Execute(EventTriggerType _id, BaseEventData _data)
        {
            foreach (Entry e in entries.ToArray())
                if (e.eventID == _id && e.callback != null)
                    e.callback.Invoke(_data);
        }

        public virtual void OnPointerEnter(PointerEventData _event_data) { Execute(EventTriggerType.PointerEnter, _event_data); }
        public virtual void OnPointerExit(PointerEventData _event_data) { Execute(EventTriggerType.PointerExit, _event_data); }
        public virtual void OnPointerDown(PointerEventData _event_data) { Execute(EventTriggerType.PointerDown, _event_data); }
        public virtual void OnPointerUp(PointerEventData _event_data) { Execute(EventTriggerType.PointerUp, _event_data); }
        public virtual void OnPointerClick(PointerEventData _event_data) { Execute(EventTriggerType.PointerClick, _event_data); }
    }
}
