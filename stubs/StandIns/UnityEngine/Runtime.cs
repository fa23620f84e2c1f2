/*
 * Stand-in for Unity's runtime services: Time, Debug (prints), Application (runs as the Android
 * player, data in the data folder), Screen, PlayerPrefs (a JSON file in the data folder), LayerMask
 * and the async operations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		static readonly object _lock = new object();

		static void Write(string kind, object message)
		{
			lock (_lock) Console.WriteLine(kind + message);
		}

		public static void Log(object message) { Write("", message); }
		public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }

	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static string persistentDataPath { get { return Engine.DataFolder; } }

		/// <summary>
		/// Only logs the address, unlike Unity, which hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("[OpenURL] " + url); }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public static class Screen
	{
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
	}

	/// <summary>Keys and values kept in prefs.json in the data folder.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> _values;
		static string _loadedFrom;

		static Dictionary<string, object> Values
		{
			get
			{
				var file = Path.Combine(Engine.DataFolder, "prefs.json");
				if (_values == null || _loadedFrom != file)
				{
					_loadedFrom = file;
					_values = File.Exists(file)
						? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file))
						: new Dictionary<string, object>();
				}
				return _values;
			}
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			Directory.CreateDirectory(Engine.DataFolder);
			// Writes the file on every set, unlike Unity, which keeps changes in memory until
			// PlayerPrefs.Save or quit.
			File.WriteAllText(_loadedFrom, JsonConvert.SerializeObject(_values));
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			object value;
			return Values.TryGetValue(key, out value) ? Convert.ToInt32(value) : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value); }
	}

	public static class LayerMask
	{
		static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Pickup", "EasyFlow" };

		public static int NameToLayer(string layerName) { return Array.IndexOf(Names, layerName); }
	}

	/// <summary>An operation that finishes on a later frame.</summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public event Action<AsyncOperation> completed;

		internal void Finish()
		{
			isDone = true;
			if (completed != null) completed(this);
		}

		internal static T FinishNextFrame<T>(T operation) where T : AsyncOperation
		{
			Engine.Post(operation.Finish);
			return operation;
		}
	}
}
