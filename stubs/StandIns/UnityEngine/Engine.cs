/*
 * Stand-in for the Unity engine itself: the host's side of the stand-in. It keeps the loaded
 * scenes and their objects, calls the messages (Awake, OnEnable, Start, Update, OnDisable,
 * OnDestroy) as Unity does, runs coroutines and the frame loop on one main thread with a
 * TaskScheduler that the game's task continuations land on, fills serialized fields as a saved
 * layout would (the deserialization stand-in), clones hierarchies for Instantiate and holds the
 * scene and prefab registries that the host fills.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	internal sealed class SceneData
	{
		public readonly string Name;
		public readonly List<GameObject> Roots = new List<GameObject>();
		public bool Loaded = true;

		public SceneData(string name) { Name = name; }
	}

	public static partial class Engine
	{
		static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
		static readonly Dictionary<string, Func<GameObject>> _prefabBuilders = new Dictionary<string, Func<GameObject>>();
		static readonly List<KeyValuePair<Type, KeyValuePair<string, Func<Component, Type, object>>>> _layout =
			new List<KeyValuePair<Type, KeyValuePair<string, Func<Component, Type, object>>>>();
		static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
		static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

		internal static readonly List<SceneData> Loaded = new List<SceneData>();
		internal static readonly SceneData Persistent = new SceneData("DontDestroyOnLoad");
		internal static SceneData Active;
		static SceneData _loading;

		static readonly List<Component> _pendingStart = new List<Component>();
		static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();

		static int _buildDepth;
		static List<Component> _built = new List<Component>();
		internal static bool BuildingPrefab;

		static readonly MainThreadScheduler _scheduler = new MainThreadScheduler();
		static readonly AutoResetEvent _posted = new AutoResetEvent(false);
		static Thread _mainThread;

		/// <summary>Runs once a frame after the behaviours' Update: the UniRx frame streams and timers hang here.</summary>
		internal static event Action FrameUpdate;

		/// <summary>The folder of PlayerPrefs and persistentDataPath: JALRERA_DATA_DIR, or ./data.</summary>
		public static string DataFolder { get; private set; } =
			Environment.GetEnvironmentVariable("JALRERA_DATA_DIR") ?? Path.Combine(Environment.CurrentDirectory, "data");

		/// <summary>Counts the resets: each one is a new start of the player, so the SDK stand-ins begin again.</summary>
		internal static int Run { get; private set; }

		//================================================================
		// The host's registries
		//================================================================

		/// <summary>Registers what a scene holds: the action creates its root objects.</summary>
		public static void RegisterScene(string name, Action build) { _sceneBuilders[name] = build; }

		/// <summary>Registers the prefab that Resources gives for "prefabs/name".</summary>
		public static void RegisterPrefab(string name, Func<GameObject> build) { _prefabBuilders[name] = build; }

		/// <summary>A list or array field of owner (or a subclass) gets count elements, each filled as a field would be.</summary>
		public static void LayoutCount(Type owner, string field, int count)
		{
			LayoutValue(owner, field, (component, type) => MakeList(type, field, count, component));
		}

		/// <summary>A field of owner holds the prefab registered under that name (or its component of the field's type).</summary>
		public static void LayoutPrefab(Type owner, string field, string prefabName)
		{
			LayoutValue(owner, field, (component, type) =>
			{
				var prefab = Prefab(prefabName);
				return type == typeof(GameObject) || prefab == null ? (object)prefab : prefab.GetComponent(type);
			});
		}

		/// <summary>A field of owner gets what the function gives for the component being laid out.</summary>
		public static void LayoutValue(Type owner, string field, Func<Component, object> value)
		{
			LayoutValue(owner, field, (component, type) => value(component));
		}

		static void LayoutValue(Type owner, string field, Func<Component, Type, object> value)
		{
			_layout.Add(new KeyValuePair<Type, KeyValuePair<string, Func<Component, Type, object>>>(owner,
				new KeyValuePair<string, Func<Component, Type, object>>(field, value)));
		}

		/// <summary>Starts the player anew: drops every object and scene, sets the time to zero and points the data folder at the given place.</summary>
		public static void Reset(string dataFolder)
		{
			foreach (var scene in Loaded.Concat(new[] { Persistent }).ToList())
			{
				foreach (var root in scene.Roots.ToList())
					foreach (var go in Walk(root).ToList())
					{
						go._destroyed = true;
						go._components.ForEach(c => c._destroyed = true);
					}
				scene.Roots.Clear();
			}
			Loaded.Clear();
			Active = null;
			_prefabs.Clear();
			_pendingStart.Clear();
			_behaviours.Clear();
			Coroutines.Clear();
			_destroyQueue.Clear();
			Task task;
			while (_scheduler.TryTake(out task)) { }
			Time.time = 0;
			Time.deltaTime = 0;
			Time.frameCount = 0;
			DataFolder = dataFolder;
			Directory.CreateDirectory(dataFolder);
			Run++;
		}

		//================================================================
		// The frame loop and the main thread
		//================================================================

		/// <summary>Queues work for the main thread; it runs at the start of the next frame. Safe from any thread.</summary>
		public static void Post(Action action)
		{
			new Task(() =>
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}).Start(_scheduler);
		}

		/// <summary>Runs one frame: posted work, Start, Update, the frame streams, coroutines, then pending destroys.</summary>
		public static void Step(float deltaTime)
		{
			_mainThread = Thread.CurrentThread;
			var context = SynchronizationContext.Current;
			// Unity keeps its synchronization context on the main thread all the time. Here
			// MainThreadContext is installed only for the length of this step, and the caller's
			// context is put back afterwards, so an await that begins outside Step does not come
			// back through it.
			SynchronizationContext.SetSynchronizationContext(MainThreadContext.Instance);
			try
			{
				var frame = new Task(() =>
				{
					_scheduler.RunPending();
					Frame(deltaTime);
				});
				frame.RunSynchronously(_scheduler);
				if (frame.Exception != null) Debug.LogException(frame.Exception.InnerException);
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(context);
			}
		}

		/// <summary>Steps frames of a fixed length until the condition holds; waits for outside work (HTTP, tasks) between frames without sleeping otherwise.</summary>
		public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 20f, float deltaTime = 1f / 30f)
		{
			var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
			while (!condition())
			{
				if (DateTime.UtcNow > deadline) return false;
				Step(deltaTime);
				if (!_scheduler.HasPending) _posted.WaitOne(2);
			}
			return true;
		}

		/// <summary>Steps the given number of frames.</summary>
		public static void RunFrames(int count, float deltaTime = 1f / 30f)
		{
			for (int i = 0; i < count; i++) Step(deltaTime);
		}

		/// <summary>Sends OnApplicationPause to every live behaviour, as the player does when sent to the background.</summary>
		public static void ApplicationPause(bool paused)
		{
			foreach (var b in _behaviours.ToList()) Call(b, "OnApplicationPause", paused);
		}

		/// <summary>
		/// Unlike Unity's player loop, a frame calls no FixedUpdate or LateUpdate. It also advances
		/// Time.time by exactly the deltaTime it is given, so thirty steps of 1/30 s move the clock
		/// by about one second, whatever time passed outside.
		/// </summary>
		static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount++;

			foreach (var c in _pendingStart.ToList())
			{
				if (!c.IsAlive) { _pendingStart.Remove(c); continue; }
				if (!c._live) continue;
				_pendingStart.Remove(c);
				c._started = true;
				Call(c, "Start", null);
			}
			foreach (var b in _behaviours.ToList())
				if (b._live && b._started) Call(b, "Update", null);
			if (FrameUpdate != null) FrameUpdate();
			foreach (var c in Coroutines.ToList()) c.MoveNext();

			foreach (var entry in _destroyQueue.ToList())
			{
				if (entry.Value > Time.time) continue;
				_destroyQueue.Remove(entry);
				DestroyNow(entry.Key);
			}
		}

		sealed class MainThreadScheduler : TaskScheduler
		{
			readonly ConcurrentQueue<Task> _queue = new ConcurrentQueue<Task>();

			public bool HasPending { get { return !_queue.IsEmpty; } }

			protected override void QueueTask(Task task)
			{
				_queue.Enqueue(task);
				_posted.Set();
			}

			protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
			{
				return Thread.CurrentThread == _mainThread && !taskWasPreviouslyQueued && TryExecuteTask(task);
			}

			protected override IEnumerable<Task> GetScheduledTasks() { return _queue.ToArray(); }

			public bool TryTake(out Task task) { return _queue.TryDequeue(out task); }

			/// <summary>Runs what was queued before this call; later work waits for the next frame.</summary>
			public void RunPending()
			{
				Task task;
				for (int count = _queue.Count; count > 0 && _queue.TryDequeue(out task); count--)
					TryExecuteTask(task);
			}
		}

		sealed class MainThreadContext : SynchronizationContext
		{
			public static readonly MainThreadContext Instance = new MainThreadContext();

			public override void Post(SendOrPostCallback d, object state) { Engine.Post(() => d(state)); }
			/// <summary>
			/// Unity's Send, called from another thread, queues the callback and blocks until the
			/// main thread has run it. This Send runs the callback at once on whichever thread
			/// calls it.
			/// </summary>
			public override void Send(SendOrPostCallback d, object state) { d(state); }
		}

		//================================================================
		// Messages
		//================================================================

		/// <summary>Calls a message method by name as Unity does (any access, the most derived one); false when there is none.</summary>
		internal static bool Call(Component target, string name, object arg)
		{
			var type = target.GetType();
			var key = type.AssemblyQualifiedName + "|" + name;
			MethodInfo method;
			if (!_methods.TryGetValue(key, out method))
			{
				for (var t = type; t != null && method == null; t = t.BaseType)
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition);
				_methods[key] = method;
			}
			if (method == null) return false;
			try
			{
				var routine = method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg }) as IEnumerator;
				if (routine != null && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static void Added(Component component)
		{
			if (component.gameObject._isPrefab) return;
			if (_buildDepth > 0) _built.Add(component);
			else Refresh(component.gameObject);
		}

		/// <summary>Brings the messages of a hierarchy up to date with its active and enabled state.</summary>
		internal static void Refresh(GameObject root)
		{
			if (_buildDepth > 0 || root._isPrefab) return;
			foreach (var go in Walk(root).ToList())
			{
				var active = go.activeInHierarchy;
				foreach (var c in go._components.ToList())
				{
					if (c._destroyed) continue;
					var behaviour = c as Behaviour;
					if (active && !c._awoken)
					{
						c._awoken = true;
						Call(c, "Awake", null);
						if (!go.activeInHierarchy) break;
					}
					var live = active && (behaviour == null || behaviour.enabled) && !c._destroyed;
					if (live && !c._live)
					{
						c._live = true;
						if (c is MonoBehaviour) _behaviours.Add((MonoBehaviour)c);
						if (!c._started && !_pendingStart.Contains(c)) _pendingStart.Add(c);
						Call(c, "OnEnable", null);
					}
					else if (!live && c._live)
					{
						c._live = false;
						_behaviours.Remove(c as MonoBehaviour);
						Call(c, "OnDisable", null);
					}
					if (!active && c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
				}
			}
		}

		//================================================================
		// Objects, scenes and finding
		//================================================================

		internal static IEnumerable<GameObject> Walk(GameObject root)
		{
			yield return root;
			foreach (var child in root.transform._children.ToList())
				foreach (var go in Walk(child.gameObject))
					yield return go;
		}

		/// <summary>Every object of the loaded scenes and of DontDestroyOnLoad, depth first.</summary>
		internal static IEnumerable<GameObject> AllObjects()
		{
			return Loaded.Concat(new[] { Persistent }).SelectMany(s => s.Roots.ToList()).SelectMany(Walk).Where(go => !go._destroyed);
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			var active = AllObjects().Where(go => go.activeInHierarchy);
			if (type == typeof(GameObject)) return active.Cast<Object>();
			return active.SelectMany(go => go._components).Where(c => type.IsInstanceOfType(c) && c.IsAlive).Cast<Object>();
		}

		internal static void AddRoot(GameObject go)
		{
			var scene = _loading ?? Active;
			if (scene == null)
			{
				scene = new SceneData("Untitled");
				Loaded.Add(scene);
				Active = scene;
			}
			go._scene = scene;
			scene.Roots.Add(go);
		}

		internal static void RemoveRoot(GameObject go)
		{
			if (go._scene != null) go._scene.Roots.Remove(go);
			go._scene = null;
		}

		internal static void KeepAcrossLoads(Object target)
		{
			var go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go == null) return;
			while (go.transform.parent != null) go = go.transform.parent.gameObject;
			RemoveRoot(go);
			go._scene = Persistent;
			Persistent.Roots.Add(go);
		}

		internal static SceneData FindScene(string name)
		{
			return Loaded.FirstOrDefault(s => s.Name == name);
		}

		/// <summary>Loads a registered scene: its objects are built, laid out and awoken; Single mode unloads the others first.</summary>
		internal static void LoadScene(string name, bool additive)
		{
			// Unity's scene loading finishes in the frame after the call. Here the old scenes are
			// unloaded and the new one is built, filled and woken before this method returns.
			Action build;
			if (!_sceneBuilders.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			if (!additive)
				foreach (var other in Loaded.ToList()) UnloadScene(other);
			var scene = new SceneData(name);
			Loaded.Add(scene);
			if (!additive || Active == null) Active = scene;
			var previous = _loading;
			_loading = scene;
			try
			{
				Build(build);
			}
			finally
			{
				_loading = previous;
			}
		}

		internal static void UnloadScene(SceneData scene)
		{
			foreach (var root in scene.Roots.ToList()) DestroyNow(root);
			scene.Loaded = false;
			Loaded.Remove(scene);
			if (Active == scene) Active = Loaded.FirstOrDefault();
		}

		//================================================================
		// Building: the deserialization stand-in
		//================================================================

		/// <summary>Runs a builder, then fills the serialized fields of everything it made, then wakes it up.</summary>
		static void Build(Action build)
		{
			var outer = _built;
			_built = new List<Component>();
			_buildDepth++;
			try
			{
				build();
				for (int i = 0; i < _built.Count; i++) Fill(_built[i]);
			}
			finally
			{
				_buildDepth--;
			}
			var built = _built;
			_built = outer;
			if (_buildDepth > 0)
			{
				outer.AddRange(built);
				return;
			}
			var roots = built.Select(c => c.gameObject).Distinct().ToList();
			foreach (var go in roots.Where(go => go.transform.parent == null || !roots.Contains(go.transform.parent.gameObject)))
				Refresh(go);
		}

		internal static GameObject Prefab(string name)
		{
			GameObject prefab;
			if (_prefabs.TryGetValue(name, out prefab)) return prefab;
			Func<GameObject> builder;
			if (!_prefabBuilders.TryGetValue(name, out builder))
			{
				var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
					.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition);
				if (type == null) return null;
				builder = () => new GameObject(name, type);
			}
			var wasPrefab = BuildingPrefab;
			BuildingPrefab = true;
			try
			{
				Build(() => prefab = builder());
			}
			finally
			{
				BuildingPrefab = wasPrefab;
			}
			prefab.name = name;
			_prefabs[name] = prefab;
			return prefab;
		}

		static IEnumerable<Type> SafeTypes(Assembly assembly)
		{
			try { return assembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}

		internal static bool IsSerialized(FieldInfo field)
		{
			if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		static bool IsOwnSerializable(Type type)
		{
			return type.IsClass && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false)
				&& type.Assembly != typeof(object).Assembly && !(type.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
		}

		/// <summary>Fills each null serialized field of a game component as a saved layout would.</summary>
		static void Fill(Component component)
		{
			if (component.GetType().Assembly == typeof(Engine).Assembly) return;
			FillFields(component, component, component.GetType());
		}

		static void FillFields(object target, Component owner, Type type)
		{
			foreach (var field in Fields(type))
			{
				if (!IsSerialized(field) || field.DeclaringType.Assembly == typeof(Engine).Assembly) continue;
				if (field.GetValue(target) != null) continue;
				var layout = ReferenceEquals(target, owner)
					? _layout.LastOrDefault(l => l.Key.IsAssignableFrom(owner.GetType()) && l.Value.Key == field.Name).Value.Value
					: null;
				var value = layout != null ? layout(owner, field.FieldType) : Make(field.FieldType, field.Name, owner);
				if (value != null) field.SetValue(target, value);
			}
		}

		static object MakeList(Type listType, string name, int count, Component owner)
		{
			var elementType = listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
			var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
			for (int i = 0; i < count; i++)
				list.Add(Make(elementType, name + i, owner) ?? (elementType.IsValueType ? Activator.CreateInstance(elementType) : null));
			if (!listType.IsArray) return list;
			var array = Array.CreateInstance(elementType, count);
			list.CopyTo(array, 0);
			return array;
		}

		static object Make(Type type, string name, Component owner)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return MakeList(type, name, 0, owner);
			// When a reference field is left unassigned, Unity keeps it null. Here a GameObject
			// field instead gets a new child object, named after the field, under the owner; a
			// component field below gets a new child carrying that component.
			if (type == typeof(GameObject))
			{
				var go = new GameObject(name);
				go.transform.SetParent(owner.transform, false);
				return go;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract || type.IsGenericTypeDefinition) return null;
				// A type that already stands above this one in the hierarchy is left null, so a
				// layout never nests itself without end.
				if (!typeof(Transform).IsAssignableFrom(type))
					for (var t = owner.transform; t != null; t = t.parent)
						if (t.gameObject._components.Any(c => c.GetType() == type)) return null;
				var go = new GameObject(name);
				go.transform.SetParent(owner.transform, false);
				return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
			}
			// Unity leaves an unassigned asset field null. Here the field is filled with whatever
			// Resources.Load gives for the field's name.
			if (typeof(Object).IsAssignableFrom(type))
				return type.IsAbstract ? null : Resources.Load(name, type);
			if (IsOwnSerializable(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
			{
				var value = Activator.CreateInstance(type);
				FillFields(value, owner, type);
				return value;
			}
			return null;
		}

		//================================================================
		// Instantiate and Destroy
		//================================================================

		/// <summary>Clones a hierarchy: new components (initializers run), serialized fields copied, references inside remapped.</summary>
		internal static Object Clone(Object original, Transform parent)
		{
			var sourceRoot = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (sourceRoot == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>();
			GameObject copyRoot = null;
			var wasPrefab = BuildingPrefab;
			BuildingPrefab = false;
			try
			{
				Build(() =>
				{
					copyRoot = CloneObjects(sourceRoot, map);
					foreach (var pair in map.ToList())
						if (pair.Key is Component) CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
					copyRoot.name = sourceRoot.name + "(Clone)";
					if (parent != null) copyRoot.transform.SetParent(parent, false);
				});
			}
			finally
			{
				BuildingPrefab = wasPrefab;
			}
			return map[original];
		}

		static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name);
			copy._activeSelf = source._activeSelf;
			copy.layer = source.layer;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (var c in source._components.Where(c => !(c is Transform) && !c._destroyed))
			{
				var clone = (Component)Activator.CreateInstance(c.GetType(), true);
				clone._gameObject = copy;
				copy._components.Add(clone);
				map[c] = clone;
				Added(clone);
			}
			foreach (var child in source.transform._children)
				CloneObjects(child.gameObject, map).transform.SetParent(copy.transform, false);
			return copy;
		}

		static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map)
		{
			foreach (var field in Fields(type))
			{
				var ours = field.DeclaringType.Assembly == typeof(Engine).Assembly;
				if (ours ? field.IsStatic || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false) : !IsSerialized(field))
					continue;
				if (field.DeclaringType == typeof(Object) || field.DeclaringType == typeof(Component)) continue;
				object value;
				if (CopyValue(field.GetValue(source), field.FieldType, map, out value)) field.SetValue(target, value);
			}
		}

		static bool CopyValue(object value, Type type, Dictionary<Object, Object> map, out object copy)
		{
			copy = value;
			// A value type is copied as it stands, so object references inside a serializable
			// struct keep pointing at the originals. Unity's Instantiate remaps them to the
			// clones.
			if (value == null || value is string || type.IsValueType) return true;
			var obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				if (map.TryGetValue(obj, out mapped)) copy = mapped;
				return true;
			}
			var list = value as IList;
			if (list != null && (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				var items = new List<object>();
				foreach (var item in list)
				{
					object element;
					CopyValue(item, elementType, map, out element);
					items.Add(element);
				}
				var result = type.IsArray ? (IList)Array.CreateInstance(elementType, items.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < items.Count; i++)
					if (type.IsArray) result[i] = items[i]; else result.Add(items[i]);
				copy = result;
				return true;
			}
			var valueType = value.GetType();
			if ((IsOwnSerializable(valueType) || valueType.Assembly == typeof(Engine).Assembly && valueType.IsDefined(typeof(SerializableAttribute), false))
				&& valueType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				copy = Activator.CreateInstance(valueType, true);
				CopyFields(value, copy, valueType, map);
				return true;
			}
			return false;
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (obj == null) return;
			_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			var component = obj as Component;
			// Unity refuses to destroy a Transform component and logs an error. Here a Transform
			// falls through to the branch below and destroys its whole object.
			if (component != null && !(component is Transform))
			{
				DestroyComponent(component);
				component.gameObject._components.Remove(component);
				return;
			}
			var root = component != null ? component.gameObject : (GameObject)obj;
			var all = Walk(root).ToList();
			foreach (var go in all)
				foreach (var c in go._components.ToList()) DestroyComponent(c);
			foreach (var go in all) go._destroyed = true;
			var parent = root.transform.parent;
			if (parent != null) parent._children.Remove(root.transform);
			else RemoveRoot(root);
		}

		static void DestroyComponent(Component c)
		{
			if (c._destroyed) return;
			if (c._live)
			{
				c._live = false;
				_behaviours.Remove(c as MonoBehaviour);
				Call(c, "OnDisable", null);
			}
			if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
			if (c._awoken) Call(c, "OnDestroy", null);
			c._destroyed = true;
			_pendingStart.Remove(c);
		}
	}
}
