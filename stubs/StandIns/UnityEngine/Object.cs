/*
 * Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
 * MonoBehaviour): components on game objects, active state, messages called by reflection as
 * Unity calls them, coroutines, destroy at the end of the frame and Unity's null comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string _name;
		[NonSerialized] internal bool _destroyed;

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		internal virtual bool IsAlive { get { return !_destroyed; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || !o.IsAlive; }

		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(b, null)) return IsNull(a);
			if (ReferenceEquals(a, null)) return IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other)
		{
			if (other == null) return IsNull(this);
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// Uses the short type name, so an object named Cube shows as "Cube (GameObject)", while
		/// Unity prints the full name, "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.Clone(original, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Engine.Clone(original, parent);
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Clone(original, null);
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			Engine.Destroy(obj, t);
		}

		public static void DestroyObject(Object obj, float t = 0f)
		{
			Engine.Destroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			Engine.KeepAcrossLoads(target);
		}

		public static Object FindObjectOfType(Type type)
		{
			return Engine.FindAll(type).FirstOrDefault();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Engine.FindAll(typeof(T)).Cast<T>().ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _isPrefab;
		internal SceneData _scene;
		readonly RectTransform _transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			_isPrefab = Engine.BuildingPrefab;
			_transform = new RectTransform();
			_transform._gameObject = this;
			_components.Add(_transform);
			if (!_isPrefab)
				Engine.AddRoot(this);
			foreach (var type in components)
				AddComponent(type);
		}

		public Transform transform { get { return _transform; } }
		public int layer { get; set; }
		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!_activeSelf || _isPrefab || _destroyed) return false;
				var parent = _transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public GameObject gameObject { get { return this; } }

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			_activeSelf = value;
			Engine.Refresh(this);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			return _components.FirstOrDefault(c => type.IsInstanceOfType(c) && c.IsAlive);
		}

		public T[] GetComponents<T>() { return _components.Where(c => c is T && c.IsAlive).Cast<T>().ToArray(); }

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Engine.Walk(this)
				.Where(go => includeInactive || go.activeInHierarchy || go._isPrefab && go._activeSelf)
				.SelectMany(go => go.GetComponents<T>()).ToArray();
		}

		/// <summary>
		/// Checks this object and each parent without looking at active state, unlike Unity, where
		/// this overload skips components on inactive objects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; t != null; t = t.parent)
			{
				var found = t.gameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return _transform;
			var component = (Component)Activator.CreateInstance(type, true);
			component._gameObject = this;
			_components.Add(component);
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (required.m_Type0 != null && GetComponent(required.m_Type0) == null)
					AddComponent(required.m_Type0);
			Engine.Added(component);
			return component;
		}

		public void SendMessage(string methodName, object value = null)
		{
			foreach (var component in _components.OfType<MonoBehaviour>().ToList())
				Engine.Call(component, methodName, value);
		}

		/// <summary>
		/// Matches the whole name only, unlike Unity's Find, which treats a name containing '/' as
		/// a path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			return Engine.FindAll(typeof(Transform)).Cast<Transform>().Select(t => t.gameObject)
				.FirstOrDefault(go => go.name == name);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject _gameObject;
		[NonSerialized] internal bool _awoken, _live, _started;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }

		public override string name
		{
			get { return _gameObject.name; }
			set { _gameObject.name = value; }
		}

		internal override bool IsAlive { get { return !_destroyed && !ReferenceEquals(_gameObject, null) && _gameObject.IsAlive; } }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName, object value = null)
		{
			_gameObject.SendMessage(methodName, value);
		}
	}

	public class Behaviour : Component
	{
		bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				Engine.Refresh(gameObject);
			}
		}

		public bool isActiveAndEnabled { get { return _enabled && IsAlive && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// Starts the coroutine even when the object is inactive, unlike Unity, which logs an
			// error and starts nothing in that case.
			var coroutine = new Coroutine(this, routine);
			_coroutines.Add(coroutine);
			Engine.Coroutines.Add(coroutine);
			coroutine.MoveNext();
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.Stop();
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in _coroutines.Where(c => c.Routine == routine).ToList()) c.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (var c in _coroutines.ToList()) c.Stop();
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;
		public WaitForSeconds(float seconds) { Seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	/// <summary>A running coroutine: steps its iterator each frame, nesting what it yields.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour _owner;
		readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal readonly IEnumerator Routine;
		object _waitingFor;
		float _resumeAt;
		internal bool Done;
		int _steppedFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_owner = owner;
			Routine = routine;
			_stack.Push(routine);
		}

		internal void Stop()
		{
			Done = true;
			_owner._coroutines.Remove(this);
			Engine.Coroutines.Remove(this);
		}

		bool Waiting()
		{
			var w = _waitingFor;
			if (w == null) return false;
			if (w is WaitForSeconds) return Time.time < _resumeAt;
			if (w is Coroutine) return !((Coroutine)w).Done;
			if (w is AsyncOperation) return !((AsyncOperation)w).isDone;
			return false;
		}

		/// <summary>Runs the coroutine until its next yield; called on start and once a frame.</summary>
		internal void MoveNext()
		{
			if (Done || _steppedFrame == Time.frameCount || Waiting()) return;
			_steppedFrame = Time.frameCount;
			_waitingFor = null;
			while (_stack.Count > 0)
			{
				var top = _stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!more)
				{
					_stack.Pop();
					continue;
				}
				var current = top.Current;
				if (current is IEnumerator && !(current is CustomYieldInstruction))
				{
					_stack.Push((IEnumerator)current);
					continue;
				}
				if (current is CustomYieldInstruction)
				{
					if (((CustomYieldInstruction)current).keepWaiting) _stack.Push((IEnumerator)current);
					return;
				}
				_waitingFor = current;
				if (current is WaitForSeconds) _resumeAt = Time.time + ((WaitForSeconds)current).Seconds;
				return;
			}
			Stop();
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	/// <summary>
	/// Takes a single required type, unlike Unity's RequireComponent, which also has constructors
	/// for two and three types, so only the first required type of a class is added here.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
