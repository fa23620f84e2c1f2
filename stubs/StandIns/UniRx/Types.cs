/*
 * Stand-in for UniRx's value and subject types: Unit, Pair<T>, Disposable, Subject<T> and
 * ReactiveProperty<T> with its serializable Int/Long/String/Bool forms. ReactiveProperty notifies
 * on change only (SetValueAndForceNotify always), gives its current value to each new subscriber
 * and completes its subscribers when disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RxDisposable = System.Reactive.Disposables.Disposable;

namespace UniRx
{
	[Serializable]
	public struct Unit : IEquatable<Unit>
	{
		public static readonly Unit Default = new Unit();

		public bool Equals(Unit other) { return true; }
		public override bool Equals(object obj) { return obj is Unit; }
		public override int GetHashCode() { return 0; }
		public override string ToString() { return "()"; }
		public static bool operator ==(Unit first, Unit second) { return true; }
		public static bool operator !=(Unit first, Unit second) { return false; }
	}

	/// <summary>Two successive values, as Pairwise gives them.</summary>
	public struct Pair<T>
	{
		readonly T _previous;
		readonly T _current;

		public Pair(T previous, T current)
		{
			_previous = previous;
			_current = current;
		}

		public T Previous { get { return _previous; } }
		public T Current { get { return _current; } }

		public override string ToString() { return "(" + _previous + ", " + _current + ")"; }
	}

	public static class Disposable
	{
		public static readonly IDisposable Empty = RxDisposable.Empty;

		public static IDisposable Create(Action disposeAction)
		{
			return RxDisposable.Create(disposeAction);
		}
	}

	/// <summary>
	/// Unlike UniRx's Subject, this one has no HasObservers. Completion, errors and disposal behave
	/// as they do in the System.Reactive subject it forwards to.
	/// </summary>
	public sealed class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
	{
		readonly System.Reactive.Subjects.Subject<T> _inner = new System.Reactive.Subjects.Subject<T>();

		public void OnNext(T value) { _inner.OnNext(value); }
		public void OnError(Exception error) { _inner.OnError(error); }
		public void OnCompleted() { _inner.OnCompleted(); }
		public IDisposable Subscribe(IObserver<T> observer) { return _inner.Subscribe(observer); }
		public void Dispose() { _inner.Dispose(); }
	}

	/// <summary>A value that notifies its subscribers when it changes; each new subscriber gets the current value first.</summary>
	public class ReactiveProperty<T> : IObservable<T>, IDisposable
	{
		sealed class Node : IDisposable
		{
			public IObserver<T> Observer;
			public ReactiveProperty<T> Owner;

			public void Dispose()
			{
				if (Owner == null) return;
				Owner._nodes.Remove(this);
				Owner = null;
			}
		}

		[SerializeField]
		T value;

		[NonSerialized]
		List<Node> _nodes = new List<Node>();

		[NonSerialized]
		bool _isDisposed;

		public ReactiveProperty() : this(default(T)) { }

		public ReactiveProperty(T initialValue)
		{
			value = initialValue;
		}

		public T Value
		{
			get { return value; }
			set
			{
				if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
				this.value = value;
				Raise();
			}
		}

		public void SetValueAndForceNotify(T value)
		{
			this.value = value;
			Raise();
		}

		void Raise()
		{
			if (_isDisposed) return;
			foreach (var node in _nodes.ToList())
				if (node.Owner != null) node.Observer.OnNext(value);
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (_isDisposed)
			{
				observer.OnCompleted();
				return Disposable.Empty;
			}
			observer.OnNext(value);
			var node = new Node { Observer = observer, Owner = this };
			_nodes.Add(node);
			return node;
		}

		public void Dispose()
		{
			if (_isDisposed) return;
			_isDisposed = true;
			var nodes = _nodes.ToList();
			_nodes.Clear();
			foreach (var node in nodes)
			{
				node.Owner = null;
				node.Observer.OnCompleted();
			}
		}
	}

	[Serializable]
	public class IntReactiveProperty : ReactiveProperty<int>
	{
		public IntReactiveProperty() { }
		public IntReactiveProperty(int initialValue) : base(initialValue) { }
	}

	[Serializable]
	public class LongReactiveProperty : ReactiveProperty<long>
	{
		public LongReactiveProperty() { }
		public LongReactiveProperty(long initialValue) : base(initialValue) { }
	}

	[Serializable]
	public class StringReactiveProperty : ReactiveProperty<string>
	{
		public StringReactiveProperty() { }
		public StringReactiveProperty(string initialValue) : base(initialValue) { }
	}

	[Serializable]
	public class BoolReactiveProperty : ReactiveProperty<bool>
	{
		public BoolReactiveProperty() { }
		public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
	}
}
