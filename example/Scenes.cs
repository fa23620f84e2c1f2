/*
 * The host's scene registry: what each scene holds, as the editor's scene files would. Each builder
 * creates the scene's root objects with their components; the engine fills the rest of their
 * serialized fields from the layout table (Layout.cs).
 */
using System.Linq;
using JALRERA.Hostesses;
using JALRERA.Hostesses.Talk;
using JALRERA.Manager;
using JALRERA.Scene;
using JALRERA.UI;
using JALRERA.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utage;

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

			// The cabaret club talk: the scene root, the Utage engine with the Live2D add-on and a Live2D
			// character, the boot and the views it opens (closed until then); the boot has no tutorial.
			Engine.RegisterScene(SceneName.CabaretClubTalk, () =>
			{
				var root = new GameObject(SceneName.CabaretClubTalk, typeof(CabaretClubTalkScene));
				var engine = Child<AdvEngine>(root, true);
				engine.gameObject.AddComponent<Live2DForUtage>();
				engine.characters.Add(new AdvCharacterSettingData { Name = "Cast", FileType = "Live2D", FileName = "Cast/Cast.model.json" });
				var boot = Child<UtageTalkBoot>(root, true);
				boot.isWaitBoot = boot.isWaitDownLoad = true;
				boot.talkMain = Child<UtageTalkMainGame>(root, false);
				boot.loadWait = Child<UtageTalkLoadWait>(root, false);
				boot.reflection = Child<UtageTalkReflection>(root, false);
				boot.endGame = Child<UtageTalkEndGame>(root, false);
			});
			Engine.LayoutValue(typeof(UtageTalkBoot), "engine", InTalk<AdvEngine>);
			Engine.LayoutValue(typeof(UtageTalkBoot), "introduction", boot => null);
			Engine.LayoutValue(typeof(UtageTalkMainGame), "_engine", InTalk<AdvEngine>);
			Engine.LayoutValue(typeof(UtageTalkMainGame), "_endGame", InTalk<UtageTalkEndGame>);
			Engine.LayoutValue(typeof(UtageTalkReflection), "_engine", InTalk<AdvEngine>);
			Engine.LayoutValue(typeof(UtageTalkLoadWait), "_boot", InTalk<UtageTalkBoot>);

			// The cast chart, loaded over Home by its menu button.
			Engine.RegisterScene(SceneName.CastGraph, () => new GameObject(SceneName.CastGraph, typeof(CastGraphScene)));

			// The casino and the gacha, loaded over Home by its menu buttons, and the slot, which the casino
			// loads alone: the gacha goes back by closing itself, the slot by loading Home.
			Engine.RegisterScene(SceneName.Casino, () => new GameObject(SceneName.Casino, typeof(CasinoScene)));
			Engine.RegisterScene(SceneName.Slot, () => Back<BackRootScene>(new GameObject(SceneName.Slot, typeof(SlotScene))));
			Engine.RegisterScene(SceneName.Gacha, () => Back<BackCurrentScene>(new GameObject(SceneName.Gacha, typeof(GachaScene))));
		}

		/// <summary>A back button of that kind, under the scene's root.</summary>
		static void Back<T>(GameObject root) where T : Component
		{
			new GameObject(typeof(T).Name, typeof(Button), typeof(T)).transform.SetParent(root.transform, false);
		}

		/// <summary>A child of the root, named after its component, that starts active or not.</summary>
		static T Child<T>(GameObject root, bool active) where T : Component
		{
			var go = new GameObject(typeof(T).Name, typeof(T));
			go.transform.SetParent(root.transform, false);
			go.SetActive(active);
			return go.GetComponent<T>();
		}

		/// <summary>The talk scene's component of that type.</summary>
		static object InTalk<T>(Component owner) where T : Component
		{
			return SceneManager.GetSceneByName(SceneName.CabaretClubTalk).GetRootGameObjects()
				.Select(root => root.GetComponentInChildren<T>(true)).FirstOrDefault(found => found != null);
		}
	}
}
