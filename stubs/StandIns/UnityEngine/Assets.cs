/*
 * Stand-in for Unity's assets and the components that draw them: textures, sprites, cameras,
 * canvases, animators, particles, renderers, Resources, asset bundles and the cache. Art is a blank
 * placeholder; prefabs come from the engine's registry.
 */
using System;
using System.Collections.Generic;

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

	/// <summary>Keeps the parameters the game sets; there is no state machine behind them.</summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
		readonly HashSet<string> _triggers = new HashSet<string>();
		readonly List<StateMachineBehaviour> _behaviours = new List<StateMachineBehaviour>();

		public void SetTrigger(string name) { _triggers.Add(name); }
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
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Resources
	{
		/// <summary>"prefabs/Name" gives the registered prefab; any other path a blank asset of the asked type.</summary>
		public static Object Load(string path, Type type)
		{
			if (path.StartsWith("prefabs/", StringComparison.Ordinal))
				return Engine.Prefab(path.Substring("prefabs/".Length));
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
