/*
 * Stand-in for Unity's assets and the components that draw them: textures, sprites, cameras,
 * canvases, animators, particles, renderers, Resources, asset bundles and the cache. Art is a blank
 * placeholder; prefabs come from the engine's registry; a text asset is read from the file of its
 * name under the program's Resources folder when there is one. An animator is a plain state
 * machine on engine time: a trigger plays the state of its name for a moment, then it returns to
 * Normal, telling its behaviours each state it enters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public bool LoadImage(byte[] data) { return data != null; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, name = texture == null ? "" : texture.name };
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; } = "";
		public byte[] bytes { get; internal set; } = new byte[0];
	}

	public sealed class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Shader shader { get; set; } = Shader.Find("Default");
	}

	public class Camera : Behaviour { }

	public class Canvas : Behaviour { }

	public class Renderer : Component
	{
		public Material material { get; set; } = new Material();
	}

	public class ParticleSystem : Component { }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class ScriptableObject : Object { }

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public struct AnimatorStateInfo
	{
		internal string FullName;

		public bool IsName(string name) { return FullName == name; }
	}

	/// <summary>
	/// Keeps the parameters the game sets. It starts in "Base Layer.Normal"; on the next frame a set
	/// trigger is used up and its state ("Base Layer." + its name) plays for StateSeconds, then the
	/// animator goes back to Normal. Bools change no state.
	/// </summary>
	public class Animator : Behaviour
	{
		const float StateSeconds = 0.5f;

		readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
		readonly List<string> _triggers = new List<string>();
		readonly List<StateMachineBehaviour> _behaviours = new List<StateMachineBehaviour>();
		string _state = "Normal";
		float _stateEnd;

		public void SetTrigger(string name) { if (!_triggers.Contains(name)) _triggers.Add(name); }
		public void ResetTrigger(string name) { _triggers.Remove(name); }
		public void SetBool(string name, bool value) { _bools[name] = value; }

		public bool GetBool(string name)
		{
			bool value;
			return _bools.TryGetValue(name, out value) && value;
		}

		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			foreach (var b in _behaviours)
				if (b is T) return (T)b;
			var created = (T)Activator.CreateInstance(typeof(T), true);
			_behaviours.Add(created);
			return created;
		}

		void OnEnable() { Engine.FrameUpdate += Tick; }

		void OnDisable() { Engine.FrameUpdate -= Tick; }

		void Tick()
		{
			if (!isActiveAndEnabled)
			{
				Engine.FrameUpdate -= Tick;
				return;
			}
			if (_triggers.Count > 0)
			{
				var trigger = _triggers[0];
				_triggers.RemoveAt(0);
				_stateEnd = Time.time + StateSeconds;
				Enter(trigger);
			}
			else if (_state != "Normal" && Time.time >= _stateEnd)
				Enter("Normal");
		}

		void Enter(string state)
		{
			_state = state;
			var info = new AnimatorStateInfo { FullName = "Base Layer." + state };
			foreach (var b in _behaviours.ToArray()) b.OnStateEnter(this, info, 0);
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Resources
	{
		/// <summary>"prefabs/Name" gives the registered prefab; a text asset the file of that name (with its extension) under the program's Resources folder; any other path a blank asset of the asked type.</summary>
		public static Object Load(string path, Type type)
		{
			if (path.StartsWith("prefabs/", StringComparison.Ordinal))
				return Engine.Prefab(path.Substring("prefabs/".Length));
			var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
			var file = type != typeof(TextAsset) || !Directory.Exists(folder) ? null : Directory.GetFiles(folder)
				.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
			if (file != null)
				return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file), bytes = File.ReadAllBytes(file) };
			if (type == typeof(Object) || type == typeof(Texture)) type = typeof(Texture2D);
			Object asset = type == typeof(Texture2D) ? new Texture2D(1, 1)
				: type == typeof(Sprite) ? Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)
				: (Object)Activator.CreateInstance(type, true);
			asset.name = path.Substring(path.LastIndexOf('/') + 1);
			return asset;
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return AsyncOperation.FinishNextFrame(new ResourceRequest { asset = Load(path, typeof(T)) });
		}

		public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.FinishNextFrame(new AsyncOperation()); }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class AssetBundle : Object
	{
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			return AsyncOperation.FinishNextFrame(new AssetBundleRequest { asset = Resources.Load(name, typeof(T)) });
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			return AsyncOperation.FinishNextFrame(new AssetBundleRequest { asset = Resources.Load(name, type) });
		}
	}

	public class Cache
	{
		public bool ClearCache() { return true; }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
		public static Cache defaultCache { get; } = new Cache();
	}
}
