/*
 * Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour (the base of the UI components),
 * EventSystem (while it is enabled the host's input reaches the UI: see Engine.Tap), the pointer
 * event data and the handler interfaces that components implement to receive pointer and drag
 * events.
 */
using UnityEngine;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	/// <summary>Input reaches the UI only while a live EventSystem is enabled.</summary>
	public class EventSystem : UIBehaviour
	{
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		/// <summary>What the pointer is over: the tapped object.</summary>
		public RaycastResult pointerCurrentRaycast { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		/// <summary>The object that took the pointer down (or, with none, the click).</summary>
		public GameObject pointerPress { get; set; }
	}

	public interface IEventSystemHandler { }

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

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}
}
