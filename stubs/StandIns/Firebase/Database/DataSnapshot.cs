/*
 * Stand-in for Firebase.Database.DataSnapshot and the event arguments (ValueChangedEventArgs,
 * ChildChangedEventArgs, DatabaseError): an unchanging copy of a node of the stand-in's tree, with
 * values as the SDK gives them (bool, long, double, string, Dictionary<string, object>,
 * List<object>).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
	public sealed class DataSnapshot
	{
		readonly JToken _node;

		internal DataSnapshot(string key, JToken node)
		{
			Key = key;
			_node = node;
		}

		public string Key { get; private set; }

		public object Value
		{
			get { return UnityEngine.JsonUtility.Plain(FirebaseDatabase.Export(_node)); }
		}

		public bool Exists
		{
			get { return _node != null; }
		}

		public bool HasChildren
		{
			get { return _node is JObject; }
		}

		public long ChildrenCount
		{
			get { return _node is JObject ? ((JObject)_node).Count : 0; }
		}

		public IEnumerable<DataSnapshot> Children
		{
			get
			{
				var obj = _node as JObject;
				if (obj == null) return Enumerable.Empty<DataSnapshot>();
				return FirebaseDatabase.Order(obj.Properties().Select(p => p.Name)).Select(k => new DataSnapshot(k, obj[k])).ToList();
			}
		}

		public DataSnapshot Child(string path)
		{
			var parts = FirebaseDatabase.Split(path);
			return parts.Length == 0 ? this : new DataSnapshot(FirebaseDatabase.Last(parts), FirebaseDatabase.Descend(_node, parts, 0));
		}

		/// <summary>The node as JSON; null when nothing is there.</summary>
		public string GetRawJsonValue()
		{
			return _node == null ? null : FirebaseDatabase.Export(_node).ToString(Formatting.None);
		}
	}

	public sealed class DatabaseError
	{
		internal DatabaseError(string message)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}

	public sealed class ValueChangedEventArgs : EventArgs
	{
		internal ValueChangedEventArgs(DataSnapshot snapshot)
		{
			Snapshot = snapshot;
		}

		/// <summary>Null: the stand-in's reads do not fail.</summary>
		public DatabaseError DatabaseError { get; private set; }

		public DataSnapshot Snapshot { get; private set; }
	}

	public sealed class ChildChangedEventArgs : EventArgs
	{
		internal ChildChangedEventArgs(DataSnapshot snapshot)
		{
			Snapshot = snapshot;
		}

		/// <summary>Null: the stand-in's reads do not fail.</summary>
		public DatabaseError DatabaseError { get; private set; }

		public DataSnapshot Snapshot { get; private set; }
	}
}
