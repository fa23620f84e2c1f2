/*
 * Stand-in for Unity's UnityEngine.Events: UnityAction and the UnityEvent lists of listeners that
 * the UI components raise (Button.onClick, the onValueChanged events) and that game code subclasses.
 * Only listeners added from code exist: there are no persistent (inspector) calls.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] readonly List<UnityAction> _listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { _listeners.Add(call); }

		public void RemoveListener(UnityAction call) { _listeners.RemoveAll(l => l == call); }

		public void RemoveAllListeners() { _listeners.Clear(); }

		/// <summary>Calls the listeners in the order they were added; those added or removed meanwhile count from the next call.</summary>
		public void Invoke()
		{
			foreach (var listener in _listeners.ToArray()) listener();
		}
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		[NonSerialized] readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }

		public void RemoveListener(UnityAction<T0> call) { _listeners.RemoveAll(l => l == call); }

		public void RemoveAllListeners() { _listeners.Clear(); }

		public void Invoke(T0 arg0)
		{
			foreach (var listener in _listeners.ToArray()) listener(arg0);
		}
	}
}
