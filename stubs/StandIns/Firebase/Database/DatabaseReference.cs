/*
 * Stand-in for Firebase.Database.DatabaseReference: a path in the stand-in's JSON tree. Reads and
 * writes complete their tasks on the next frame, on the main thread (writes change the tree at
 * once, as the SDK applies local writes). Value events fire once on subscribing with the current
 * value and again on each change at or below the path; child events fire for each child added,
 * changed or removed directly under it (ChildAdded also once for each child already there).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Database
{
	public sealed class DatabaseReference
	{
		readonly FirebaseDatabase _database;
		readonly string[] _path;

		internal DatabaseReference(FirebaseDatabase database, string[] path)
		{
			_database = database;
			_path = path;
		}

		internal string[] Path
		{
			get { return _path; }
		}

		/// <summary>The last part of the path; null at the root.</summary>
		public string Key
		{
			get { return FirebaseDatabase.Last(_path); }
		}

		public DatabaseReference Child(string path)
		{
			return new DatabaseReference(_database, _path.Concat(FirebaseDatabase.Split(path)).ToArray());
		}

		public Task<DataSnapshot> GetValueAsync()
		{
			var source = new TaskCompletionSource<DataSnapshot>();
			Engine.Post(() => source.SetResult(_database.Snapshot(_path)));
			return source.Task;
		}

		public Task SetValueAsync(object value)
		{
			return _database.Write(() => new[] { Entry(_path, FirebaseDatabase.FromObject(value)) });
		}

		public Task SetRawJsonValueAsync(string json)
		{
			return _database.Write(() => new[] { Entry(_path, string.IsNullOrEmpty(json) ? null : FirebaseDatabase.Parse(json)) });
		}

		/// <summary>Sets each relative path (slashes allowed) of the dictionary in one write.</summary>
		public Task UpdateChildrenAsync(IDictionary<string, object> update)
		{
			return _database.Write(() => update.Select(e =>
				Entry(_path.Concat(FirebaseDatabase.Split(e.Key)).ToArray(), FirebaseDatabase.FromObject(e.Value))).ToList());
		}

		public Task RemoveValueAsync()
		{
			return _database.Write(() => new[] { Entry(_path, null) });
		}

		static KeyValuePair<string[], JToken> Entry(string[] path, JToken value)
		{
			return new KeyValuePair<string[], JToken>(path, value);
		}

		public event EventHandler<ValueChangedEventArgs> ValueChanged
		{
			add { _database.Listen(this, FirebaseDatabase.EventKind.Value, value); }
			remove { _database.Unlisten(_path, FirebaseDatabase.EventKind.Value, value); }
		}

		public event EventHandler<ChildChangedEventArgs> ChildAdded
		{
			add { _database.Listen(this, FirebaseDatabase.EventKind.ChildAdded, value); }
			remove { _database.Unlisten(_path, FirebaseDatabase.EventKind.ChildAdded, value); }
		}

		public event EventHandler<ChildChangedEventArgs> ChildChanged
		{
			add { _database.Listen(this, FirebaseDatabase.EventKind.ChildChanged, value); }
			remove { _database.Unlisten(_path, FirebaseDatabase.EventKind.ChildChanged, value); }
		}

		public event EventHandler<ChildChangedEventArgs> ChildRemoved
		{
			add { _database.Listen(this, FirebaseDatabase.EventKind.ChildRemoved, value); }
			remove { _database.Unlisten(_path, FirebaseDatabase.EventKind.ChildRemoved, value); }
		}
	}
}
