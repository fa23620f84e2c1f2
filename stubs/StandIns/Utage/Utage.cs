/*
 * Stand-in for the Utage visual-novel engine: the views (UguiView opens and closes by showing and
 * hiding its object), the engine's boot state and scenarios (each shows the engine's characters and
 * textures through the graphic object class that their file type's hook names), the fade-texture
 * stream that plays the opening logos, the asset files (loaded through Resources by the type their
 * extension maps to, with sub files), the file-path helpers, the motion play types and the custom
 * file-type hooks that the Live2D add-on registers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Utage
{
	public class UguiView : MonoBehaviour
	{
		public virtual void Open()
		{
			gameObject.SetActive(true);
		}

		public virtual void Close()
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The scenario engine: it boots when it starts (there is no scenario data to wait for); a
	/// scenario shows the characters and textures set here (once each) and plays for a few seconds
	/// of engine time, then ends.
	/// </summary>
	public class AdvEngine : MonoBehaviour
	{
		const float ScenarioLength = 2f;

		public List<AdvCharacterSettingData> characters = new List<AdvCharacterSettingData>();
		public List<AdvTextureSettingData> textures = new List<AdvTextureSettingData>();

		bool _booted;
		float _scenarioEnd;
		readonly Dictionary<string, AdvGraphicObject> _shown = new Dictionary<string, AdvGraphicObject>();

		public bool IsWaitBootLoading { get { return !_booted; } }

		public bool IsEndScenario { get { return Time.time >= _scenarioEnd; } }

		void Start()
		{
			_booted = true;
		}

		public void JumpScenario(string label)
		{
			Debug.Log("[Utage] scenario " + label);
			_scenarioEnd = Time.time + ScenarioLength;
			foreach (var character in characters) Show(character, AdvCharacterSettingData.CallbackParseCustomFileTypeRootDir);
			foreach (var texture in textures) Show(texture, AdvTextureSettingData.CallbackParseCustomFileTypeRootDir);
		}

		/// <summary>
		/// Shows a setting's graphic: its file type's hooks name the root folder and the graphic
		/// object class; the files are loaded, then handed to a new object of that class. A file
		/// type that no hook knows shows nothing.
		/// </summary>
		void Show(AdvSettingData setting, ParseCustomFileTypeRootDir parseRootDir)
		{
			AdvGraphicObject shown;
			if (_shown.TryGetValue(setting.Name, out shown) && shown != null) return;
			Type type = null;
			if (AdvGraphicObjectFactory.CallbackCreateCustom != null) AdvGraphicObjectFactory.CallbackCreateCustom(setting.FileType, ref type);
			if (type == null) return;
			var rootDir = "";
			if (parseRootDir != null) parseRootDir(setting.FileType, ref rootDir);
			var graphic = new GraphicInfoList(setting.FileType, FilePathUtil.Combine(rootDir, setting.FileName));
			var go = new GameObject(setting.Name);
			go.transform.SetParent(transform, false);
			shown = (AdvGraphicObject)go.AddComponent(type);
			_shown[setting.Name] = shown;
			shown.ChangeResource(graphic);
			Debug.Log("[Utage] " + setting.FileType + " " + setting.Name + ": " + graphic.Main.File.FileName);
		}
	}

	/// <summary>Shows the graphic of a character or texture in a scenario; the class a file type's hook names derives from it.</summary>
	public abstract class AdvGraphicObject : MonoBehaviour
	{
		/// <summary>Shows the graphic whose files have been loaded.</summary>
		public abstract void ChangeResource(GraphicInfoList graphic);
	}

	/// <summary>Plays its stream of fading textures for a short while, then hides itself.</summary>
	public class UguiFadeTextureStream : MonoBehaviour
	{
		const float Length = 1f;

		float _end;
		bool _playing;

		public bool IsPlaying { get { return _playing && Time.time < _end; } }

		public void Play()
		{
			_playing = true;
			_end = Time.time + Length;
		}

		void Update()
		{
			if (!_playing || Time.time < _end) return;
			_playing = false;
			gameObject.SetActive(false);
		}
	}

	public enum AssetFileType { Text, Bytes, Texture, Sound }

	public delegate void AssetFileEvent(AssetFile file);

	/// <summary>A loaded file and the sub files loaded along with it, keyed by their paths.</summary>
	public class AssetFile
	{
		public string FileName { get; private set; }
		public string Text { get; private set; }
		public byte[] Bytes { get; private set; }
		public Texture2D Texture { get; private set; }
		public Dictionary<string, AssetFile> SubFiles { get; private set; }

		internal AssetFile(string fileName)
		{
			FileName = fileName;
			SubFiles = new Dictionary<string, AssetFile>();
			var resource = Path.ChangeExtension(fileName, null);
			switch (AssetFileManager.TypeOf(fileName))
			{
				case AssetFileType.Text:
					Text = Resources.Load<TextAsset>(resource).text;
					break;
				case AssetFileType.Bytes:
					Bytes = Resources.Load<TextAsset>(resource).bytes;
					break;
				case AssetFileType.Texture:
					Texture = Resources.Load<Texture2D>(resource);
					break;
			}
		}

		public void LoadAndAddSubFile(string path)
		{
			if (!SubFiles.ContainsKey(path)) SubFiles.Add(path, AssetFileManager.Load(path));
		}
	}

	public static class AssetFileManager
	{
		static readonly Dictionary<string, AssetFileType> _types = new Dictionary<string, AssetFileType>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".txt", AssetFileType.Text }, { ".bytes", AssetFileType.Bytes }, { ".png", AssetFileType.Texture },
			{ ".jpg", AssetFileType.Texture }, { ".wav", AssetFileType.Sound }, { ".ogg", AssetFileType.Sound }, { ".mp3", AssetFileType.Sound },
		};

		public static void AddAssetFileTypeExtensions(AssetFileType type, string[] extensions)
		{
			foreach (var extension in extensions) _types[extension] = type;
		}

		internal static AssetFileType TypeOf(string path)
		{
			AssetFileType type;
			return _types.TryGetValue(Path.GetExtension(path), out type) ? type : AssetFileType.Bytes;
		}

		internal static AssetFile Load(string path)
		{
			return new AssetFile(path);
		}
	}

	public static class FilePathUtil
	{
		/// <summary>The folder part of a path, without the file name ("" when there is none).</summary>
		public static string GetDirectoryPath(string path)
		{
			path = path.Replace('\\', '/');
			var slash = path.LastIndexOf('/');
			return slash < 0 ? "" : path.Substring(0, slash);
		}

		/// <summary>Joins path parts with single slashes, skipping empty parts.</summary>
		public static string Combine(params string[] paths)
		{
			var result = "";
			foreach (var part in paths)
			{
				if (string.IsNullOrEmpty(part)) continue;
				var p = part.Replace('\\', '/');
				result = result.Length == 0 ? p : result.TrimEnd('/') + "/" + p.TrimStart('/');
			}
			return result;
		}

		/// <summary>The file name without its folder and without up to two extensions ("a/idle.mtn.bytes" gives "idle").</summary>
		public static string GetFileNameWithoutDoubleExtension(string path)
		{
			return Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(path.Replace('\\', '/')));
		}
	}

	public enum MotionPlayType { Default, Loop, PingPong, IdleOnEnd, NoReplay, RandomGroup }

	public static class MotionPlayTypeUtil
	{
		/// <summary>Whether asking for a motion starts it again: always for another motion; for the one playing, unless NoReplay.</summary>
		public static bool CheckReplayMotion(string currentName, string name, MotionPlayType playType)
		{
			return currentName != name || playType != MotionPlayType.NoReplay;
		}
	}

	public delegate void CreateCustomGraphicObject(string fileType, ref Type type);

	public delegate void ParseCustomFileTypeRootDir(string fileType, ref string rootDir);

	public delegate void ParseCustomFileTypeLoadSubfiles(string fileType, ref AssetFileEvent onLoadSubfiles);

	public static class AdvGraphicObjectFactory
	{
		/// <summary>Lets an add-on name the graphic object class of a custom file type.</summary>
		public static CreateCustomGraphicObject CallbackCreateCustom;
	}

	/// <summary>A graphic the scenarios show: its name, file type and file (under its file type's root folder).</summary>
	[Serializable]
	public class AdvSettingData
	{
		public string Name;
		public string FileType;
		public string FileName;
	}

	[Serializable]
	public class AdvCharacterSettingData : AdvSettingData
	{
		/// <summary>Lets an add-on name the root folder of a custom file type.</summary>
		public static ParseCustomFileTypeRootDir CallbackParseCustomFileTypeRootDir;
	}

	[Serializable]
	public class AdvTextureSettingData : AdvSettingData
	{
		public static ParseCustomFileTypeRootDir CallbackParseCustomFileTypeRootDir;
	}

	public class GraphicInfo
	{
		public AssetFile File { get; private set; }

		internal GraphicInfo(AssetFile file) { File = file; }
	}

	/// <summary>The graphic files of one character or texture setting: its main file is loaded, then its sub files when its file type's hook gives a loader.</summary>
	public class GraphicInfoList
	{
		public static ParseCustomFileTypeLoadSubfiles CallbackParseCustomFileTypeLoadSubfiles;

		public GraphicInfo Main { get; private set; }

		public GraphicInfoList(string fileType, string fileName)
		{
			Main = new GraphicInfo(AssetFileManager.Load(fileName));
			AssetFileEvent onLoadSubfiles = null;
			if (CallbackParseCustomFileTypeLoadSubfiles != null) CallbackParseCustomFileTypeLoadSubfiles(fileType, ref onLoadSubfiles);
			if (onLoadSubfiles != null) onLoadSubfiles(Main.File);
		}
	}
}
