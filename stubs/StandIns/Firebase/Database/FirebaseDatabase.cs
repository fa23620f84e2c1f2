/*
 * Stand-in for the Firebase Realtime Database (Firebase.Database.FirebaseDatabase): an in-process
 * JSON tree, saved in the data folder (firebase-database.json) after each write and started from
 * the seed file beside the assembly (firebase-seed.json, the server's content) when the folder has
 * none. The file is the server's shared state: a change another process (the game server, or a
 * hand edit) made to it is taken up at the next frame, read or write, with its events. It keeps the listeners of the
 * references and raises their events, and completes the tasks, on a later frame of the main
 * thread. `.info/connected` reads true. The tree is stored as Firebase stores it: no nulls and no
 * empty nodes, arrays as objects keyed "0", "1", …, whole numbers as integers; reads give such
 * objects back as arrays when most of their indices are filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Database
{
	public sealed class FirebaseDatabase
	{
		internal enum EventKind { Value, ChildAdded, ChildChanged, ChildRemoved }

		sealed class Listener
		{
			public string[] Path;
			public EventKind Kind;
			public Delegate Handler;
			public DatabaseReference Sender;
		}

		const string FileName = "firebase-database.json";
		const string SeedName = "firebase-seed.json";

		static readonly object _defaultLock = new object();
		static FirebaseDatabase _default;

		readonly object _gate = new object();
		readonly string _folder;
		readonly int _run = Engine.Run;
		readonly List<Listener> _listeners = new List<Listener>();
		JToken _root;
		// The file's write time when this instance last read or wrote it.
		DateTime _stamp;

		string FilePath { get { return Path.Combine(_folder, FileName); } }

		static FirebaseDatabase()
		{
			Engine.FrameUpdate += () =>
			{
				FirebaseDatabase database;
				lock (_defaultLock) database = _default;
				if (database != null && database._run == Engine.Run)
					lock (database._gate) database.Reload();
			};
		}

		FirebaseDatabase(string folder)
		{
			_folder = folder;
			var seed = Path.Combine(AppContext.BaseDirectory, SeedName);
			if (File.Exists(FilePath))
				_root = Normalize(Parse(File.ReadAllText(FilePath)));
			else if (File.Exists(seed))
				_root = Normalize(Parse(File.ReadAllText(seed)));
			else
				Debug.LogWarning("[FirebaseDatabase] No seed file at " + seed + ": the database starts empty");
			_stamp = File.GetLastWriteTimeUtc(FilePath);
		}

		/// <summary>The database of the current data folder: after each Engine.Reset (a new start) a new one is loaded from there.</summary>
		public static FirebaseDatabase DefaultInstance
		{
			get
			{
				lock (_defaultLock)
				{
					if (_default == null || _default._folder != Engine.DataFolder || _default._run != Engine.Run)
						_default = new FirebaseDatabase(Engine.DataFolder);
					return _default;
				}
			}
		}

		public DatabaseReference GetReference(string path)
		{
			return new DatabaseReference(this, Split(path));
		}

		//================================================================
		// Reading
		//================================================================

		internal DataSnapshot Snapshot(string[] path)
		{
			lock (_gate)
			{
				Reload();
				var node = Read(path);
				return new DataSnapshot(Last(path), node == null ? null : node.DeepClone());
			}
		}

		JToken Read(string[] path)
		{
			if (path.Length > 0 && path[0] == ".info")
				return Descend(new JObject { { "connected", true } }, path, 1);
			return Descend(_root, path, 0);
		}

		internal static JToken Descend(JToken node, string[] path, int from)
		{
			for (int i = from; i < path.Length && node != null; i++)
			{
				var obj = node as JObject;
				node = obj == null ? null : obj[path[i]];
			}
			return node;
		}

		//================================================================
		// Writing
		//================================================================

		/// <summary>Applies the writes (path, value; null removes) at once, then completes the task on the next frame.</summary>
		internal Task Write(Func<IEnumerable<KeyValuePair<string[], JToken>>> writes)
		{
			var source = new TaskCompletionSource<bool>();
			Exception error = null;
			try
			{
				var list = writes().Select(w => new KeyValuePair<string[], JToken>(w.Key, Normalize(w.Value))).ToList();
				if (list.Any(w => w.Key.Length > 0 && w.Key[0] == ".info"))
					throw new InvalidOperationException("Cannot write to .info");
				lock (_gate)
				{
					Reload();
					Apply(list);
				}
			}
			catch (Exception e)
			{
				error = e;
			}
			Engine.Post(() =>
			{
				if (error == null) source.SetResult(true);
				else source.SetException(error);
			});
			return source.Task;
		}

		void Apply(List<KeyValuePair<string[], JToken>> writes)
		{
			Changing(_listeners.Where(l => writes.Any(w => Related(l.Path, w.Key))).ToList(), () =>
			{
				foreach (var w in writes) Put(w.Key, w.Value);
				Directory.CreateDirectory(_folder);
				File.WriteAllText(FilePath, _root == null ? "{}" : _root.ToString(Formatting.Indented));
				_stamp = File.GetLastWriteTimeUtc(FilePath);
			});
		}

		/// <summary>Makes the change, then raises the events of the listeners whose nodes it changed.</summary>
		void Changing(List<Listener> listeners, Action change)
		{
			var before = listeners.Select(l => Read(l.Path)).Select(n => n == null ? null : n.DeepClone()).ToList();
			change();
			for (int i = 0; i < listeners.Count; i++) Changed(listeners[i], before[i], Read(listeners[i].Path));
		}

		void Reload()
		{
			if (!File.Exists(FilePath) || File.GetLastWriteTimeUtc(FilePath) == _stamp) return;
			Changing(_listeners.ToList(), () =>
			{
				_root = Normalize(Parse(File.ReadAllText(FilePath)));
				_stamp = File.GetLastWriteTimeUtc(FilePath);
			});
		}

		void Put(string[] path, JToken value)
		{
			if (path.Length == 0)
			{
				_root = value;
				return;
			}
			var node = _root as JObject;
			if (node == null)
			{
				if (value == null) return;
				_root = node = new JObject();
			}
			var chain = new List<JObject> { node };
			for (int i = 0; i < path.Length - 1; i++)
			{
				var next = node[path[i]] as JObject;
				if (next == null)
				{
					if (value == null) return;
					node[path[i]] = next = new JObject();
				}
				node = next;
				chain.Add(node);
			}
			if (value == null) node.Remove(path[path.Length - 1]);
			else node[path[path.Length - 1]] = value;
			// Firebase keeps no empty nodes.
			for (int i = chain.Count - 1; i > 0 && !chain[i].HasValues; i--) chain[i - 1].Remove(path[i - 1]);
			if (!chain[0].HasValues) _root = null;
		}

		//================================================================
		// Listeners and events
		//================================================================

		internal void Listen(DatabaseReference sender, EventKind kind, Delegate handler)
		{
			if (handler == null) return;
			lock (_gate)
			{
				Reload();
				var listener = new Listener { Path = sender.Path, Kind = kind, Handler = handler, Sender = sender };
				_listeners.Add(listener);
				var node = Read(listener.Path);
				if (kind == EventKind.Value)
					Raise(listener, Last(listener.Path), node);
				else if (kind == EventKind.ChildAdded && node is JObject)
					foreach (var key in Order(((JObject)node).Properties().Select(p => p.Name)))
						Raise(listener, key, node[key]);
			}
		}

		internal void Unlisten(string[] path, EventKind kind, Delegate handler)
		{
			lock (_gate)
			{
				var listener = _listeners.LastOrDefault(l => l.Kind == kind && Equals(l.Handler, handler) && l.Path.SequenceEqual(path));
				if (listener != null) _listeners.Remove(listener);
			}
		}

		void Changed(Listener listener, JToken before, JToken after)
		{
			if (listener.Kind == EventKind.Value)
			{
				if (!JToken.DeepEquals(before, after)) Raise(listener, Last(listener.Path), after);
				return;
			}
			var was = before as JObject;
			var now = after as JObject;
			var keys = (was == null ? Enumerable.Empty<string>() : was.Properties().Select(p => p.Name))
				.Union(now == null ? Enumerable.Empty<string>() : now.Properties().Select(p => p.Name));
			foreach (var key in Order(keys))
			{
				var old = was == null ? null : was[key];
				var child = now == null ? null : now[key];
				if (listener.Kind == EventKind.ChildAdded && old == null && child != null
					|| listener.Kind == EventKind.ChildChanged && old != null && child != null && !JToken.DeepEquals(old, child))
					Raise(listener, key, child);
				else if (listener.Kind == EventKind.ChildRemoved && old != null && child == null)
					Raise(listener, key, old);
			}
		}

		/// <summary>Hands the event to the main thread for the next frame, if the listener is still there then.</summary>
		void Raise(Listener listener, string key, JToken node)
		{
			var snapshot = new DataSnapshot(key, node == null ? null : node.DeepClone());
			Engine.Post(() =>
			{
				lock (_gate)
					if (!_listeners.Contains(listener)) return;
				if (listener.Kind == EventKind.Value)
					((EventHandler<ValueChangedEventArgs>)listener.Handler)(listener.Sender, new ValueChangedEventArgs(snapshot));
				else
					((EventHandler<ChildChangedEventArgs>)listener.Handler)(listener.Sender, new ChildChangedEventArgs(snapshot));
			});
		}

		//================================================================
		// Paths and values
		//================================================================

		internal static string[] Split(string path)
		{
			return (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}

		internal static string Last(string[] path)
		{
			return path.Length == 0 ? null : path[path.Length - 1];
		}

		/// <summary>True when one path is the other or lies below it.</summary>
		static bool Related(string[] a, string[] b)
		{
			for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
				if (a[i] != b[i]) return false;
			return true;
		}

		static bool IsIndex(string key, out int index)
		{
			return int.TryParse(key, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out index)
				&& index.ToString(CultureInfo.InvariantCulture) == key;
		}

		/// <summary>Firebase's key order: integer keys first by value, then the others as strings.</summary>
		internal static IEnumerable<string> Order(IEnumerable<string> keys)
		{
			int index;
			return keys.OrderBy(k => IsIndex(k, out index) ? 0 : 1)
				.ThenBy(k => IsIndex(k, out index) ? index : 0)
				.ThenBy(k => k, StringComparer.Ordinal);
		}

		internal static JToken Parse(string json)
		{
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
				return JToken.ReadFrom(reader);
		}

		/// <summary>A value the game writes (null, bool, number, string, dictionary, list) as JSON.</summary>
		internal static JToken FromObject(object value)
		{
			if (value == null) return null;
			if (value is JToken) return (JToken)value;
			if (value is string || value is bool) return new JValue(value);
			if (value is char) return new JValue(value.ToString());
			if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong)
				return new JValue(Convert.ToInt64(value));
			if (value is float || value is double || value is decimal)
				return new JValue(Convert.ToDouble(value));
			var dictionary = value as IDictionary;
			if (dictionary != null)
			{
				var obj = new JObject();
				foreach (DictionaryEntry entry in dictionary)
					obj[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = FromObject(entry.Value) ?? JValue.CreateNull();
				return obj;
			}
			var list = value as IEnumerable;
			if (list != null)
			{
				var array = new JArray();
				foreach (var item in list) array.Add(FromObject(item) ?? JValue.CreateNull());
				return array;
			}
			throw new ArgumentException("The database cannot store a value of type " + value.GetType());
		}

		/// <summary>JSON as Firebase stores it: nulls and empty nodes dropped, arrays keyed by index, whole numbers as integers.</summary>
		internal static JToken Normalize(JToken token)
		{
			if (token == null) return null;
			switch (token.Type)
			{
				case JTokenType.Object:
				case JTokenType.Array:
					var result = new JObject();
					var index = 0;
					foreach (var child in token.Children())
					{
						var property = child as JProperty;
						var value = Normalize(property != null ? property.Value : child);
						if (value != null) result[property != null ? property.Name : index.ToString(CultureInfo.InvariantCulture)] = value;
						index++;
					}
					return result.HasValues ? result : null;
				case JTokenType.Integer:
				case JTokenType.Boolean:
				case JTokenType.String:
					return token.DeepClone();
				case JTokenType.Float:
					var number = token.Value<double>();
					return number == Math.Floor(number) && Math.Abs(number) < 9e18 ? new JValue((long)number) : new JValue(number);
				default:
					var other = token as JValue;
					return other == null || other.Value == null ? null : new JValue(Convert.ToString(other.Value, CultureInfo.InvariantCulture));
			}
		}

		/// <summary>A stored node as reads give it: objects keyed by mostly filled indices become arrays, keys in Firebase order.</summary>
		internal static JToken Export(JToken node)
		{
			var obj = node as JObject;
			if (obj == null) return node == null ? null : node.DeepClone();
			var keys = Order(obj.Properties().Select(p => p.Name)).ToList();
			var max = -1;
			var isArray = keys.Count > 0;
			foreach (var key in keys)
			{
				int index;
				if (IsIndex(key, out index) && index >= 0) max = Math.Max(max, index);
				else isArray = false;
			}
			if (isArray && 2 * keys.Count > max + 1)
			{
				var array = new JArray();
				for (int i = 0; i <= max; i++)
					array.Add(Export(obj[i.ToString(CultureInfo.InvariantCulture)]) ?? JValue.CreateNull());
				return array;
			}
			var copy = new JObject();
			foreach (var key in keys) copy[key] = Export(obj[key]);
			return copy;
		}
	}
}
