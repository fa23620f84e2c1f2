/*
 * Stand-in for UniRx's Observable: the factories and operators the game calls, over
 * System.IObservable<T>. The work is handed on to System.Reactive; the time-based ones run on
 * engine time on the main thread (Scheduler.MainThread), the frame-based ones on the frame loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
	public static class Observable
	{
		//================================================================
		// Factories
		//================================================================

		public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
		{
			return Rx.Create<T>(observer => subscribe(observer) ?? Disposable.Empty);
		}

		public static IObservable<T> Empty<T>()
		{
			return Rx.Empty<T>();
		}

		public static IObservable<T> Never<T>()
		{
			return Rx.Never<T>();
		}

		public static IObservable<Unit> ReturnUnit()
		{
			return Rx.Return(Unit.Default);
		}

		public static IObservable<int> Range(int start, int count)
		{
			return Rx.Create<int>(observer =>
			{
				var cancel = new BooleanDisposable();
				for (int i = 0; i < count && !cancel.IsDisposed; i++) observer.OnNext(start + i);
				if (!cancel.IsDisposed) observer.OnCompleted();
				return cancel;
			});
		}

		/// <summary>Emits 0 after the time (engine time) and completes.</summary>
		public static IObservable<long> Timer(TimeSpan dueTime)
		{
			return Rx.Timer(dueTime, Scheduler.MainThread);
		}

		/// <summary>Emits 0 after the seconds (engine time) and completes.</summary>
		public static IObservable<long> TimerWithSeconds(float seconds)
		{
			return Timer(TimeSpan.FromSeconds(seconds));
		}

		/// <summary>Emits 0, 1, 2, … each period of engine time, at most once a frame.</summary>
		public static IObservable<long> Interval(TimeSpan period)
		{
			return Rx.Interval(period, Scheduler.MainThread);
		}

		/// <summary>Emits 0, 1, 2, … every given number of frames.</summary>
		public static IObservable<long> IntervalFrame(int intervalFrameCount)
		{
			return Rx.Create<long>(observer =>
			{
				long count = 0;
				int frames = 0;
				return FrameLoop.EveryFrame(() =>
				{
					if (++frames < Math.Max(1, intervalFrameCount)) return;
					frames = 0;
					observer.OnNext(count++);
				});
			});
		}

		/// <summary>Emits the frame count once a frame.</summary>
		public static IObservable<long> EveryUpdate()
		{
			return Rx.Create<long>(observer => FrameLoop.EveryFrame(() => observer.OnNext(Time.frameCount)));
		}

		public static IObservable<T> Concat<T>(params IObservable<T>[] sources)
		{
			return Rx.Concat(sources);
		}

		/// <summary>Emits once when every source has completed (whether or not it emitted), then completes.</summary>
		public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources)
		{
			return WhenAll((IEnumerable<IObservable<Unit>>)sources);
		}

		public static IObservable<Unit> WhenAll(IEnumerable<IObservable<Unit>> sources)
		{
			return Rx.Create<Unit>(observer =>
			{
				var list = sources.ToList();
				if (list.Count == 0)
				{
					observer.OnNext(Unit.Default);
					observer.OnCompleted();
					return Disposable.Empty;
				}
				var left = list.Count;
				var subscriptions = new CompositeDisposable();
				foreach (var source in list)
				{
					var done = false;
					subscriptions.Add(System.ObservableExtensions.Subscribe(source, _ => { }, observer.OnError, () =>
					{
						if (done) return;
						done = true;
						if (--left > 0) return;
						observer.OnNext(Unit.Default);
						observer.OnCompleted();
					}));
				}
				return subscriptions;
			});
		}

		//================================================================
		// Operators
		//================================================================

		public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
		{
			return Rx.Select(source, selector);
		}

		public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
		{
			return Rx.SelectMany(source, selector);
		}

		public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, IObservable<TR> other)
		{
			return Rx.SelectMany(source, other);
		}

		public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return Rx.Where(source, predicate);
		}

		public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
		{
			return Rx.Do(source, onNext);
		}

		public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted)
		{
			return Rx.Do(source, _ => { }, onCompleted);
		}

		public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError)
		{
			return Rx.Do(source, _ => { }, onError);
		}

		/// <summary>Calls the action each time the sequence is subscribed, before subscribing to it.</summary>
		public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> source, Action onSubscribe)
		{
			return Rx.Defer(() =>
			{
				onSubscribe();
				return source;
			});
		}

		/// <summary>On an error of the type, switches to the sequence the handler gives.</summary>
		public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
			where TException : Exception
		{
			return Rx.Catch(source, errorHandler);
		}

		/// <summary>Resubscribes on error; the error goes on after retryCount subscriptions in all.</summary>
		public static IObservable<T> Retry<T>(this IObservable<T> source, int retryCount)
		{
			return Rx.Retry(source, retryCount);
		}

		/// <summary>On an error of the type: calls onError, then resubscribes at once, without end.</summary>
		public static IObservable<T> OnErrorRetry<T, TException>(this IObservable<T> source, Action<TException> onError)
			where TException : Exception
		{
			return OnErrorRetry(source, onError, int.MaxValue);
		}

		/// <summary>On an error of the type: calls onError, then resubscribes, up to retryCount subscriptions in all; then the error goes on.</summary>
		public static IObservable<T> OnErrorRetry<T, TException>(this IObservable<T> source, Action<TException> onError, int retryCount)
			where TException : Exception
		{
			return Rx.Defer(() =>
			{
				var count = 0;
				IObservable<T> self = null;
				self = Rx.Catch(source, (TException ex) =>
				{
					onError(ex);
					return ++count < retryCount ? self : Rx.Throw<T>(ex);
				});
				return self;
			});
		}

		/// <summary>Shifts each notification (completion too) by the time, on engine time.</summary>
		public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			return Rx.Delay(source, dueTime, Scheduler.MainThread);
		}

		public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			return Rx.Throttle(source, dueTime, Scheduler.MainThread);
		}

		public static IObservable<T> Concat<T>(this IObservable<T> first, params IObservable<T>[] seconds)
		{
			return Rx.Concat(new[] { first }.Concat(seconds));
		}

		/// <summary>The first value, then completes; an error when the sequence completes empty (not blocking).</summary>
		public static IObservable<T> First<T>(this IObservable<T> source)
		{
			return Rx.FirstAsync(source);
		}

		/// <summary>The last value, or default when the sequence completes empty (not blocking).</summary>
		public static IObservable<T> LastOrDefault<T>(this IObservable<T> source)
		{
			return Rx.LastOrDefaultAsync(source);
		}

		public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return Rx.TakeWhile(source, predicate);
		}

		public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other)
		{
			return Rx.TakeUntil(source, other);
		}

		public static IObservable<T> Skip<T>(this IObservable<T> source, int count)
		{
			return Rx.Skip(source, count);
		}

		public static IObservable<T> SkipWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return Rx.SkipWhile(source, predicate);
		}

		public static IObservable<T> SkipUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other)
		{
			return Rx.SkipUntil(source, other);
		}

		public static IObservable<T> Scan<T>(this IObservable<T> source, Func<T, T, T> accumulator)
		{
			return Rx.Scan(source, accumulator);
		}

		/// <summary>
		/// Resubscribes each time the sequence completes. A subscription that completes at once,
		/// inside Subscribe (a finished subject, a destroyed object's trigger), ends the repetition
		/// instead of spinning without end.
		/// </summary>
		public static IObservable<T> Repeat<T>(this IObservable<T> source)
		{
			return Rx.Create<T>(observer =>
			{
				var serial = new SerialDisposable();
				Action subscribe = null;
				subscribe = () =>
				{
					var subscribing = true;
					var completedInside = false;
					var inner = new SingleAssignmentDisposable();
					serial.Disposable = inner;
					inner.Disposable = System.ObservableExtensions.Subscribe(source, observer.OnNext, observer.OnError, () =>
					{
						if (subscribing) completedInside = true;
						else if (!serial.IsDisposed) subscribe();
					});
					subscribing = false;
					if (completedInside) observer.OnCompleted();
				};
				subscribe();
				return serial;
			});
		}

		/// <summary>Emits (previous, current) for each value after the first.</summary>
		public static IObservable<Pair<T>> Pairwise<T>(this IObservable<T> source)
		{
			return Rx.Create<Pair<T>>(observer =>
			{
				var has = false;
				var previous = default(T);
				return System.ObservableExtensions.Subscribe(source, value =>
				{
					if (has) observer.OnNext(new Pair<T>(previous, value));
					previous = value;
					has = true;
				}, observer.OnError, observer.OnCompleted);
			});
		}

		public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source)
		{
			return Rx.DistinctUntilChanged(source);
		}

		public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source)
		{
			return Rx.Select(source, _ => Unit.Default);
		}

		public static IObservable<T> AsObservable<T>(this IObservable<T> source)
		{
			return Rx.AsObservable(source);
		}

		//================================================================
		// From sequences and coroutines
		//================================================================

		/// <summary>Emits each element, then completes, synchronously on subscription.</summary>
		public static IObservable<T> ToObservable<T>(this IEnumerable<T> source)
		{
			return Rx.Create<T>(observer =>
			{
				var cancel = new BooleanDisposable();
				foreach (var item in source)
				{
					if (cancel.IsDisposed) return cancel;
					observer.OnNext(item);
				}
				if (!cancel.IsDisposed) observer.OnCompleted();
				return cancel;
			});
		}

		public static IObservable<T> ToObservable<T>(this IEnumerable<T> source, IScheduler scheduler)
		{
			return Rx.ToObservable(source, Scheduler.ToRx(scheduler));
		}

		/// <summary>Runs the coroutine on the engine (on the dispatcher's host object); emits Unit when it ends, then completes.</summary>
		public static IObservable<Unit> ToObservable(this IEnumerator coroutine)
		{
			return Rx.Create<Unit>(observer =>
			{
				var cancel = new BooleanDisposable();
				var host = MainThreadDispatcher.Host;
				var running = host.StartCoroutine(MainThreadDispatcher.Wrap(coroutine, observer, cancel));
				return Disposable.Create(() =>
				{
					cancel.Dispose();
					if (host != null) host.StopCoroutine(running);
				});
			});
		}
	}
}
