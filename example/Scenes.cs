/*
 * The host's scene registry: what each scene holds, as the editor's scene files would. Each builder
 * creates the scene's root objects with their components; the engine fills the rest of their
 * serialized fields from the layout table (Layout.cs).
 */
using System.Linq;
using JALRERA.Hostesses;
using JALRERA.Manager;
using JALRERA.Scene;
using JALRERA.UI;
using JALRERA.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	public static class Scenes
	{
		/// <summary>The scene the player opens with: the title.</summary>
		public const string First = SceneName.Initialize;

		public static void Register()
		{
			Layout.Register();

			// The managers, kept across scene loads by DontDestoryOnLoadScene.
			Engine.RegisterScene(SceneName.DontDestroyOnLoad, () =>
			{
				new GameObject("SystemManager", typeof(SystemManager));
				new GameObject("UIManager", typeof(UIManager));
				new GameObject("DataManager", typeof(DataManager));
				new GameObject("AdManager", typeof(AdManager));
				new GameObject("AnalyticsManager", typeof(AnalyticsManager));
				new GameObject("AppsFlyerManager", typeof(AppsFlyerManager));
				new GameObject("DontDestroyOnLoadScene", typeof(DontDestoryOnLoadScene));
			});
			Engine.LayoutValue(typeof(DontDestoryOnLoadScene), "_dontDestroyObjects", scene =>
				SceneManager.GetSceneByName(SceneName.DontDestroyOnLoad).GetRootGameObjects()
					.Where(root => root != scene.gameObject).ToList());

			Engine.RegisterScene(SceneName.Initialize, () => new GameObject(SceneName.Initialize, typeof(InitializeScene)));
			Engine.RegisterScene(SceneName.Home, () => new GameObject(SceneName.Home, typeof(HomeScene)));

			// The loading screen holds no scripts of this program.
			Engine.RegisterScene(SceneName.Loadings, () => new GameObject(SceneName.Loadings));

			// The cast chart, loaded over Home by its menu button.
			Engine.RegisterScene(SceneName.CastGraph, () => new GameObject(SceneName.CastGraph, typeof(CastGraphScene)));
		}
	}
}
