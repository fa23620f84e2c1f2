/*
 * Stand-in for Firebase Auth (Firebase.Auth.FirebaseAuth, FirebaseUser): anonymous sign-in with a
 * generated user id kept in the data folder (auth.json), so signing in again on this machine gives
 * the same user. A run starts signed in as the user kept there, as the SDK restores the last user at
 * the app's start; with none it starts signed out. Sign-in completes, and StateChanged is raised, on
 * the next frame on the main thread.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Auth
{
	public sealed class FirebaseUser
	{
		internal FirebaseUser(string userId)
		{
			UserId = userId;
		}

		public string UserId { get; private set; }

		public string DisplayName
		{
			get { return ""; }
		}

		public bool IsAnonymous
		{
			get { return true; }
		}

		public bool IsEmailVerified
		{
			get { return false; }
		}

		public string ProviderId
		{
			get { return "firebase"; }
		}
	}

	public sealed class FirebaseAuth
	{
		const string FileName = "auth.json";
		const string IdCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

		static readonly object _defaultLock = new object();
		static FirebaseAuth _default;

		readonly string _folder;
		readonly int _run = Engine.Run;
		string _userId;

		FirebaseAuth(string folder)
		{
			_folder = folder;
			var file = Path.Combine(folder, FileName);
			if (!File.Exists(file)) return;
			_userId = (string)JObject.Parse(File.ReadAllText(file))["UserId"];
			CurrentUser = new FirebaseUser(_userId);
		}

		/// <summary>The auth of the current data folder: after each Engine.Reset (a new start) a new one is loaded from there.</summary>
		public static FirebaseAuth DefaultInstance
		{
			get
			{
				lock (_defaultLock)
				{
					if (_default == null || _default._folder != Engine.DataFolder || _default._run != Engine.Run)
						_default = new FirebaseAuth(Engine.DataFolder);
					return _default;
				}
			}
		}

		public event EventHandler StateChanged;

		/// <summary>The user kept in the data folder, or null until someone signs in.</summary>
		public FirebaseUser CurrentUser { get; private set; }

		public Task<FirebaseUser> SignInAnonymouslyAsync()
		{
			var source = new TaskCompletionSource<FirebaseUser>();
			Engine.Post(() =>
			{
				if (string.IsNullOrEmpty(_userId))
				{
					_userId = RandomNumberGenerator.GetString(IdCharacters, 28);
					Directory.CreateDirectory(_folder);
					File.WriteAllText(Path.Combine(_folder, FileName), new JObject { { "UserId", _userId } }.ToString());
				}
				var changed = CurrentUser == null;
				if (changed) CurrentUser = new FirebaseUser(_userId);
				Debug.Log("[FirebaseAuth] SignInAnonymously " + _userId);
				try
				{
					if (changed && StateChanged != null) StateChanged(this, EventArgs.Empty);
				}
				finally
				{
					source.SetResult(CurrentUser);
				}
			});
			return source.Task;
		}
	}
}
