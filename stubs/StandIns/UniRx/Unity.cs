/*
 * Stand-in for UniRx's Unity bridges: AddTo (DisposableExtensions), AsyncOperation streams
 * (AsyncOperationExtensions), the main-thread dispatcher's host object that runs coroutines made
 * into streams, and the UI component streams (UnityUIComponentExtensions: Button clicks, Toggle,
 * InputField and ScrollRect value changes, Text.SubscribeToText).
 */
using System;
using System.Collections;
using System.Reactive.Disposables;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
	public static class DisposableExtensions
	{
		/// <summary>Disposes the disposable when the component's object is destroyed (at once when it already is).</summary>
		public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
		{
			if (gameObjectComponent == null)
			{
				disposable.Dispose();
				return disposable;
			}
			return AddTo(disposable, gameObjectComponent.gameObject);
		}

		/// <summary>Disposes the disposable when the object is destroyed (at once when it already is).</summary>
		public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
		{
			if (gameObject == null)
			{
				disposable.Dispose();
				return disposable;
			}
			ObservableTriggerBase.Of<ObservableDestroyTrigger>(gameObject).AddDisposableOnDestroy(disposable);
			return disposable;
		}
	}

	public static class AsyncOperationExtensions
	{
		/// <summary>Emits the operation once it is done (at once when it already is), then completes.</summary>
		public static IObservable<AsyncOperation> AsObservable(this AsyncOperation asyncOperation)
		{
			return WhenDone(asyncOperation);
		}

		/// <summary>Emits the operation once it is done (at once when it already is), then completes.</summary>
		public static IObservable<T> AsAsyncOperationObservable<T>(this T asyncOperation) where T : AsyncOperation
		{
			return WhenDone(asyncOperation);
		}

		static IObservable<T> WhenDone<T>(T operation) where T : AsyncOperation
		{
			return Rx.Create<T>(observer =>
			{
				if (operation.isDone)
				{
					observer.OnNext(operation);
					observer.OnCompleted();
					return Disposable.Empty;
				}
				IDisposable poll = null;
				poll = FrameLoop.EveryFrame(() =>
				{
					if (!operation.isDone) return;
					poll.Dispose();
					observer.OnNext(operation);
					observer.OnCompleted();
				});
				return poll;
			});
		}
	}

	/// <summary>The hidden object (kept across scene loads) whose behaviour runs the coroutines that streams are made of.</summary>
	internal sealed class MainThreadDispatcher : MonoBehaviour
	{
		static MainThreadDispatcher _host;

		internal static MainThreadDispatcher Host
		{
			get
			{
				if (_host == null)
				{
					var go = new GameObject("MainThreadDispatcher");
					DontDestroyOnLoad(go);
					_host = go.AddComponent<MainThreadDispatcher>();
				}
				return _host;
			}
		}

		/// <summary>Steps the routine (what it yields is waited for as usual); an exception becomes OnError, the end OnNext(Unit) and OnCompleted.</summary>
		internal static IEnumerator Wrap(IEnumerator routine, IObserver<Unit> observer, BooleanDisposable cancel)
		{
			while (!cancel.IsDisposed)
			{
				object current;
				try
				{
					if (!routine.MoveNext())
					{
						observer.OnNext(Unit.Default);
						observer.OnCompleted();
						yield break;
					}
					current = routine.Current;
				}
				catch (Exception e)
				{
					observer.OnError(e);
					yield break;
				}
				yield return current;
			}
		}
	}

	public static class UnityUIComponentExtensions
	{
		static IObservable<Unit> FromEvent(UnityEvent unityEvent)
		{
			return Rx.Create<Unit>(observer =>
			{
				UnityAction call = () => observer.OnNext(Unit.Default);
				unityEvent.AddListener(call);
				return Disposable.Create(() => unityEvent.RemoveListener(call));
			});
		}

		static IObservable<T> FromEvent<T>(UnityEvent<T> unityEvent)
		{
			return Rx.Create<T>(observer =>
			{
				UnityAction<T> call = observer.OnNext;
				unityEvent.AddListener(call);
				return Disposable.Create(() => unityEvent.RemoveListener(call));
			});
		}

		/// <summary>The current value first, then each change.</summary>
		static IObservable<T> CurrentThenChanges<T>(Func<T> current, UnityEvent<T> changed)
		{
			return Rx.Create<T>(observer =>
			{
				observer.OnNext(current());
				return FromEvent(changed).Subscribe(observer);
			});
		}

		public static IObservable<Unit> OnClickAsObservable(this Button button)
		{
			return FromEvent(button.onClick);
		}

		/// <summary>Emits isOn at once, then each change.</summary>
		public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle)
		{
			return CurrentThenChanges(() => toggle.isOn, toggle.onValueChanged);
		}

		/// <summary>Emits the text at once, then each change.</summary>
		public static IObservable<string> OnValueChangedAsObservable(this InputField inputField)
		{
			return CurrentThenChanges(() => inputField.text, inputField.onValueChanged);
		}

		/// <summary>Emits the normalized position each time it changes.</summary>
		public static IObservable<Vector2> OnValueChangedAsObservable(this ScrollRect scrollRect)
		{
			return FromEvent(scrollRect.onValueChanged);
		}

		/// <summary>Shows each value in the text.</summary>
		public static IDisposable SubscribeToText<T>(this Text text, IObservable<T> source)
		{
			return ObservableExtensions.Subscribe(source, value => text.text = value == null ? "" : value.ToString());
		}
	}
}
