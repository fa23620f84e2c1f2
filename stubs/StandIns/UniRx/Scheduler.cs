/*
 * Stand-in for UniRx's schedulers (UniRx.IScheduler, Scheduler.DefaultSchedulers, the main-thread
 * scheduler): time runs on engine time on the main thread. The frame loop below hangs on
 * Engine.FrameUpdate; the main-thread scheduler hands System.Reactive's operators work that runs in
 * the frame where Time.time reaches it, and the frame streams (EveryUpdate, IntervalFrame, polls of
 * WWW and AsyncOperation) tick once a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;
using RxScheduler = System.Reactive.Concurrency.IScheduler;

namespace UniRx
{
	/// <summary>A UniRx scheduler; the stand-in's ones carry the System.Reactive scheduler they stand for.</summary>
	public interface IScheduler
	{
		DateTimeOffset Now { get; }
	}

	public static class Scheduler
	{
		sealed class Wrapped : IScheduler
		{
			internal readonly RxScheduler Rx;
			internal Wrapped(RxScheduler rx) { Rx = rx; }
			public DateTimeOffset Now { get { return Rx.Now; } }
		}

		/// <summary>Engine time on the main thread: what UniRx's time-based operators use in the player.</summary>
		internal static readonly RxScheduler MainThread = new EngineScheduler();

		public static class DefaultSchedulers
		{
			/// <summary>Iteration of sequences: on the current thread, as in UniRx.</summary>
			public static IScheduler Iteration { get; } = new Wrapped(CurrentThreadScheduler.Instance);
		}

		internal static RxScheduler ToRx(IScheduler scheduler)
		{
			var wrapped = scheduler as Wrapped;
			return wrapped != null ? wrapped.Rx : CurrentThreadScheduler.Instance;
		}
	}

	/// <summary>Work run once a frame (after the behaviours' Update) or when engine time reaches it.</summary>
	internal static class FrameLoop
	{
		sealed class Entry : IDisposable
		{
			public Action Action;
			public float Due;
			public int NotBeforeFrame;
			public long Order;
			public int Run = Engine.Run;
			public bool Disposed;
			public void Dispose() { Disposed = true; }
		}

		static readonly object Gate = new object();
		static readonly List<Entry> EveryFrameEntries = new List<Entry>();
		static readonly List<Entry> Timed = new List<Entry>();
		static long _order;

		static FrameLoop()
		{
			Engine.FrameUpdate += Run;
		}

		/// <summary>Runs the action every frame until disposed (first: before the others); one added while the frame's work runs starts next frame.</summary>
		public static IDisposable EveryFrame(Action action, bool first = false)
		{
			var entry = new Entry { Action = action };
			lock (Gate)
			{
				if (first) EveryFrameEntries.Insert(0, entry);
				else EveryFrameEntries.Add(entry);
			}
			return entry;
		}

		/// <summary>
		/// Runs the action once, in the first frame whose Time.time is at or past the given time
		/// (work that comes due while the frame's timed work runs still runs in that frame, unless
		/// nextFrame holds it back to the next one).
		/// </summary>
		public static IDisposable At(float time, Action action, bool nextFrame = false)
		{
			var entry = new Entry { Action = action, Due = time, NotBeforeFrame = nextFrame ? Time.frameCount + 1 : 0 };
			lock (Gate)
			{
				entry.Order = _order++;
				Timed.Add(entry);
			}
			return entry;
		}

		static void Run()
		{
			List<Entry> frame;
			lock (Gate)
			{
				// Engine.Reset starts the player anew: what was waiting belongs to the old start.
				EveryFrameEntries.RemoveAll(e => e.Disposed || e.Run != Engine.Run);
				Timed.RemoveAll(e => e.Run != Engine.Run);
				frame = EveryFrameEntries.ToList();
			}
			foreach (var e in frame) Invoke(e);
			// Passes, so that work scheduled without delay by due work runs in the same frame; the
			// cap keeps endless zero-delay rescheduling from holding the frame.
			for (int pass = 0; pass < 100; pass++)
			{
				List<Entry> due;
				lock (Gate)
				{
					due = Timed.Where(e => e.Disposed || e.Due <= Time.time && e.NotBeforeFrame <= Time.frameCount)
						.OrderBy(e => e.Due).ThenBy(e => e.Order).ToList();
					foreach (var e in due) Timed.Remove(e);
				}
				if (due.Count == 0) break;
				foreach (var e in due) Invoke(e);
			}
		}

		static void Invoke(Entry entry)
		{
			if (entry.Disposed) return;
			try
			{
				entry.Action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	/// <summary>System.Reactive's view of engine time: work runs in the frame where Time.time reaches it.</summary>
	internal sealed class EngineScheduler : RxScheduler, ISchedulerPeriodic, IServiceProvider
	{
		static readonly DateTimeOffset Epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

		public DateTimeOffset Now { get { return Epoch + TimeSpan.FromSeconds(Time.time); } }

		public IDisposable Schedule<TState>(TState state, Func<RxScheduler, TState, IDisposable> action)
		{
			return Schedule(state, TimeSpan.Zero, action);
		}

		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<RxScheduler, TState, IDisposable> action)
		{
			var inner = new SingleAssignmentDisposable();
			var seconds = Math.Max(0.0, dueTime.TotalSeconds);
			var timer = FrameLoop.At(Time.time + (float)seconds, () =>
			{
				if (!inner.IsDisposed) inner.Disposable = action(this, state);
			});
			return StableCompositeDisposable.Create(timer, inner);
		}

		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<RxScheduler, TState, IDisposable> action)
		{
			return Schedule(state, dueTime - Now, action);
		}

		/// <summary>Ticks at most once a frame, each tick re-armed from the frame it ran in (as UniRx's main-thread periodic work).</summary>
		public IDisposable SchedulePeriodic<TState>(TState state, TimeSpan period, Func<TState, TState> action)
		{
			var seconds = (float)Math.Max(0.0, period.TotalSeconds);
			var current = state;
			var serial = new SerialDisposable();
			Action tick = null;
			tick = () =>
			{
				current = action(current);
				if (!serial.IsDisposed) serial.Disposable = FrameLoop.At(Time.time + seconds, tick, true);
			};
			serial.Disposable = FrameLoop.At(Time.time + seconds, tick, true);
			return serial;
		}

		public object GetService(Type serviceType)
		{
			return serviceType == typeof(ISchedulerPeriodic) ? this : null;
		}
	}
}
