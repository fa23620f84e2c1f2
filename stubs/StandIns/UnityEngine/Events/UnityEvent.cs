/*
 * Stand-in for Unity's UnityEngine.Events: UnityAction and the UnityEvent lists of listeners that
 * the UI components raise (Button.onClick, the onValueChanged events) and that game code subclasses.
 * A UnityEvent also keeps the persistent (inspector) calls that the host's layout gives it: they are
 * copied with a cloned object and run before the listeners added from code.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A call saved with an event: a method, by name, of an object.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
	}

	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] readonly List<UnityAction> _listeners = new List<UnityAction>();
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		public void AddListener(UnityAction call) { _listeners.Add(call); }

		/// <summary>Saves a call with the event, as the editor's UnityEventTools.AddPersistentListener does.</summary>
		public void AddPersistentListener(Component target, string methodName)
		{
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
		}

		public void RemoveListener(UnityAction call) { _listeners.RemoveAll(l => l == call); }

		public void RemoveAllListeners() { _listeners.Clear(); }

		/// <summary>Calls the saved calls, then the listeners in the order they were added; those added or removed meanwhile count from the next call.</summary>
		public void Invoke()
		{
			foreach (var call in m_PersistentCalls.ToArray())
				if (call.target != null) Engine.Call((Component)call.target, call.methodName, null);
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
