/*
 * Stand-in for UniRx.Triggers: hidden components added to an object on demand that turn its
 * messages (Update, OnDestroy) and its pointer and drag events into streams; each completes its
 * streams when the object is destroyed. ObservableDestroyTrigger also disposes what AddTo gave it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Rx = System.Reactive.Linq.Observable;
using RxCompositeDisposable = System.Reactive.Disposables.CompositeDisposable;

namespace UniRx.Triggers
{
	/// <summary>
	/// Unlike UniRx's trigger base, which also offers Awake, Start and OnDestroy streams, this one
	/// only hands its destroy message on, so each subclass can complete its own streams.
	/// </summary>
	internal abstract class ObservableTriggerBase : MonoBehaviour
	{
		/// <summary>The object's trigger of that kind, added when it has none yet.</summary>
		internal static T Of<T>(GameObject gameObject) where T : ObservableTriggerBase
		{
			var trigger = gameObject.GetComponent<T>();
			return trigger != null ? trigger : gameObject.AddComponent<T>();
		}

		/// <summary>A stream of the subject, made on first use; after the object is gone it completes at once.</summary>
		internal IObservable<TValue> Stream<TValue>(ref Subject<TValue> subject)
		{
			if (this == null) return Rx.Empty<TValue>();
			return subject ?? (subject = new Subject<TValue>());
		}

		protected static void Raise<TValue>(Subject<TValue> subject, TValue value)
		{
			if (subject != null) subject.OnNext(value);
		}

		protected static void Complete<TValue>(Subject<TValue> subject)
		{
			if (subject != null) subject.OnCompleted();
		}

		void OnDestroy()
		{
			RaiseOnCompletedOnDestroy();
		}

		protected abstract void RaiseOnCompletedOnDestroy();
	}

	internal sealed class ObservableUpdateTrigger : ObservableTriggerBase
	{
		[NonSerialized] Subject<Unit> _update;

		void Update() { Raise(_update, Unit.Default); }

		internal IObservable<Unit> UpdateAsObservable() { return Stream(ref _update); }

		protected override void RaiseOnCompletedOnDestroy() { Complete(_update); }
	}

	/// <summary>Disposes what was added to it when its object is destroyed (also when the object never became active).</summary>
	internal sealed class ObservableDestroyTrigger : ObservableTriggerBase
	{
		[NonSerialized] RxCompositeDisposable _disposables;
		[NonSerialized] IDisposable _watch;

		internal void AddDisposableOnDestroy(IDisposable disposable)
		{
			if (this == null)
			{
				disposable.Dispose();
				return;
			}
			if (_disposables == null) _disposables = new RxCompositeDisposable();
			_disposables.Add(disposable);
			// OnDestroy reaches only components that have woken; until then the object is watched.
			if (!_awoken && _watch == null && !gameObject._isPrefab)
				_watch = FrameLoop.EveryFrame(() =>
				{
					if (this == null) RaiseOnCompletedOnDestroy();
					else if (_awoken) _watch.Dispose();
				}, true);
		}

		protected override void RaiseOnCompletedOnDestroy()
		{
			if (_watch != null) _watch.Dispose();
			if (_disposables != null) _disposables.Dispose();
		}
	}

	internal sealed class ObservablePointerDownTrigger : ObservableTriggerBase, IPointerDownHandler
	{
		[NonSerialized] Subject<PointerEventData> _onPointerDown;

		void IPointerDownHandler.OnPointerDown(PointerEventData eventData) { Raise(_onPointerDown, eventData); }

		internal IObservable<PointerEventData> OnPointerDownAsObservable() { return Stream(ref _onPointerDown); }

		protected override void RaiseOnCompletedOnDestroy() { Complete(_onPointerDown); }
	}

	internal sealed class ObservablePointerUpTrigger : ObservableTriggerBase, IPointerUpHandler
	{
		[NonSerialized] Subject<PointerEventData> _onPointerUp;

		void IPointerUpHandler.OnPointerUp(PointerEventData eventData) { Raise(_onPointerUp, eventData); }

		internal IObservable<PointerEventData> OnPointerUpAsObservable() { return Stream(ref _onPointerUp); }

		protected override void RaiseOnCompletedOnDestroy() { Complete(_onPointerUp); }
	}

	internal sealed class ObservableBeginDragTrigger : ObservableTriggerBase, IBeginDragHandler
	{
		[NonSerialized] Subject<PointerEventData> _onBeginDrag;

		void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) { Raise(_onBeginDrag, eventData); }

		internal IObservable<PointerEventData> OnBeginDragAsObservable() { return Stream(ref _onBeginDrag); }

		protected override void RaiseOnCompletedOnDestroy() { Complete(_onBeginDrag); }
	}

	internal sealed class ObservableEndDragTrigger : ObservableTriggerBase, IEndDragHandler
	{
		[NonSerialized] Subject<PointerEventData> _onEndDrag;

		void IEndDragHandler.OnEndDrag(PointerEventData eventData) { Raise(_onEndDrag, eventData); }

		internal IObservable<PointerEventData> OnEndDragAsObservable() { return Stream(ref _onEndDrag); }

		protected override void RaiseOnCompletedOnDestroy() { Complete(_onEndDrag); }
	}

	public static class ObservableTriggerExtensions
	{
		public static IObservable<Unit> UpdateAsObservable(this Component component)
		{
			if (component == null) return Rx.Empty<Unit>();
			return ObservableTriggerBase.Of<ObservableUpdateTrigger>(component.gameObject).UpdateAsObservable();
		}

		public static IObservable<Unit> UpdateAsObservable(this GameObject gameObject)
		{
			if (gameObject == null) return Rx.Empty<Unit>();
			return ObservableTriggerBase.Of<ObservableUpdateTrigger>(gameObject).UpdateAsObservable();
		}

		public static IObservable<PointerEventData> OnPointerDownAsObservable(this UIBehaviour component)
		{
			if (component == null) return Rx.Empty<PointerEventData>();
			return ObservableTriggerBase.Of<ObservablePointerDownTrigger>(component.gameObject).OnPointerDownAsObservable();
		}

		public static IObservable<PointerEventData> OnPointerUpAsObservable(this UIBehaviour component)
		{
			if (component == null) return Rx.Empty<PointerEventData>();
			return ObservableTriggerBase.Of<ObservablePointerUpTrigger>(component.gameObject).OnPointerUpAsObservable();
		}

		public static IObservable<PointerEventData> OnBeginDragAsObservable(this UIBehaviour component)
		{
			if (component == null) return Rx.Empty<PointerEventData>();
			return ObservableTriggerBase.Of<ObservableBeginDragTrigger>(component.gameObject).OnBeginDragAsObservable();
		}

		public static IObservable<PointerEventData> OnEndDragAsObservable(this UIBehaviour component)
		{
			if (component == null) return Rx.Empty<PointerEventData>();
			return ObservableTriggerBase.Of<ObservableEndDragTrigger>(component.gameObject).OnEndDragAsObservable();
		}
	}
}
