/*
 * Stand-in for UnityEngine.SceneManagement: loads, unloads, activates and counts the scenes that
 * the host registers with Engine.RegisterScene. Loads and unloads finish on the next frame.
 */
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal SceneData Data;

		internal Scene(SceneData data) { Data = data; }

		public string name { get { return Data == null ? null : Data.Name; } }
		public bool isLoaded { get { return Data != null && Data.Loaded; } }
		public bool IsValid() { return Data != null; }
		/// <summary>
		/// An invalid scene gives an empty array in this stub, unlike Unity, which throws an
		/// ArgumentException when the scene is not loaded.
		/// </summary>
		public GameObject[] GetRootGameObjects() { return Data == null ? new GameObject[0] : Data.Roots.ToArray(); }
	}

	public static class SceneManager
	{
		public static int sceneCount { get { return Engine.Loaded.Count; } }

		public static Scene GetActiveScene() { return new Scene(Engine.Active); }

		public static Scene GetSceneByName(string name) { return new Scene(Engine.FindScene(name)); }

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			Engine.Active = scene.Data;
			return true;
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			Engine.LoadScene(sceneName, mode == LoadSceneMode.Additive);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var operation = new AsyncOperation();
			Engine.Post(() =>
			{
				Engine.LoadScene(sceneName, mode == LoadSceneMode.Additive);
				operation.Finish();
			});
			return operation;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			var operation = new AsyncOperation();
			Engine.Post(() =>
			{
				var scene = Engine.FindScene(sceneName);
				if (scene != null) Engine.UnloadScene(scene);
				operation.Finish();
			});
			return operation;
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			return UnloadSceneAsync(scene.name);
		}
	}
}
