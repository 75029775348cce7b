// Stand-in for Unity's UnityEngine.EventSystems (engine not rebuilt): event system, pointer data, raycast results, handlers and EventTrigger.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public abstract partial class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public partial class BaseEventData
	{
		/// <summary>
		/// The event system argument is dropped; Unity's BaseEventData keeps it.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public partial class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 delta { get; set; }
		public InputButton button { get; set; }
	}

	public partial struct RaycastResult
	{
		public GameObject gameObject;
		public BaseRaycaster module;
		public float distance;
		public float index;
		public int depth;
		public int sortingOrder;
		public Vector3 worldNormal;
		public Vector2 screenPosition;
		public override string ToString() { return "Name: " + (gameObject != null ? gameObject.name : "null") + " depth: " + depth + " distance: " + distance; }
	}

	public abstract partial class BaseRaycaster : UIBehaviour
	{
		internal static readonly List<BaseRaycaster> s_Active = new List<BaseRaycaster>();
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
		public abstract Camera eventCamera { get; }
		protected override void OnEnable() { if (!s_Active.Contains(this)) s_Active.Add(this); }
		protected override void OnDisable() { s_Active.Remove(this); }
	}

	public partial class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();
		public static EventSystem current
		{
			get { s_Systems.RemoveAll(e => e == null); return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null; }
			set { s_Systems.Remove(value); if (value != null) s_Systems.Add(value); }
		}
		GameObject m_Selected;
		public bool alreadySelecting { get; private set; }

		protected override void OnEnable() { current = this; }
		protected override void OnDisable() { s_Systems.Remove(this); }

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
			if (selected == m_Selected) return;
			alreadySelecting = true;
			try
			{
				ExecuteEvents.Execute<IDeselectHandler>(m_Selected, pointer, (h, e) => h.OnDeselect(e));
				m_Selected = selected;
				ExecuteEvents.Execute<ISelectHandler>(m_Selected, pointer, (h, e) => h.OnSelect(e));
			}
			finally { alreadySelecting = false; }
		}

		// every active raycaster, results front-most first
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			BaseRaycaster.s_Active.RemoveAll(r => r == null);
			foreach (var r in BaseRaycaster.s_Active.ToArray())
				if (r.IsActive()) r.Raycast(eventData, raycastResults);
			// A reduced ordering: raycasters without an event camera come first, then higher
			// sortingOrder, then depth within one raycaster, then distance and index. Unity's
			// comparer also weighs camera depth, raycaster priorities and sorting layers.
			raycastResults.Sort((a, b) =>
			{
				if (a.module != b.module)
				{
					bool ao = a.module.eventCamera == null, bo = b.module.eventCamera == null;
					if (ao != bo) return ao ? -1 : 1;
					if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
				}
				if (a.depth != b.depth && a.module == b.module) return b.depth.CompareTo(a.depth);
				if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
				return a.index.CompareTo(b.index);
			});
		}
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public static partial class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
		static PointerEventData P(BaseEventData e) { return e as PointerEventData; }
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown(P(e));
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp(P(e));
		public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, e) => h.OnBeginDrag(P(e));
		public static EventFunction<IDragHandler> dragHandler { get; } = (h, e) => h.OnDrag(P(e));
		public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, e) => h.OnEndDrag(P(e));

		// calls the handler on every active, enabled component of target implementing T; true if one was found
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy) return false;
			bool any = false;
			foreach (var c in target.GetComponents<Component>())
			{
				if (!(c is T h) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
				any = true;
				try { functor(h, eventData); }
				catch (Exception e) { Debug.LogException(e); }
			}
			return any;
		}
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				foreach (var c in t.GetComponents<Component>())
					if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
			return null;
		}
	}

	public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7, UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16 }

	public partial class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler,
		IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, ISelectHandler, IDeselectHandler
	{
		[Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
		[Serializable] public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}
		[SerializeField] List<Entry> m_Delegates;
		public List<Entry> triggers { get { return m_Delegates ??= new List<Entry>(); } set { m_Delegates = value; } }

		/// <summary>
		/// Only the eight handler interfaces this stub implements ever call Run. Entries for
		/// PointerEnter, PointerExit, Drop, Scroll, UpdateSelected, Move, InitializePotentialDrag,
		/// Submit and Cancel therefore never fire here, unlike Unity's EventTrigger, which handles
		/// all seventeen types.
		/// </summary>
		void Run(EventTriggerType id, BaseEventData eventData)
		{
			foreach (var e in triggers.ToArray())
				if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
		}
		public virtual void OnPointerDown(PointerEventData eventData) { Run(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Run(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Run(EventTriggerType.PointerClick, eventData); }
		public virtual void OnBeginDrag(PointerEventData eventData) { Run(EventTriggerType.BeginDrag, eventData); }
		public virtual void OnDrag(PointerEventData eventData) { Run(EventTriggerType.Drag, eventData); }
		public virtual void OnEndDrag(PointerEventData eventData) { Run(EventTriggerType.EndDrag, eventData); }
		public virtual void OnSelect(BaseEventData eventData) { Run(EventTriggerType.Select, eventData); }
		public virtual void OnDeselect(BaseEventData eventData) { Run(EventTriggerType.Deselect, eventData); }
	}
}
