/*
 * Holds the scene names used for loading and comparison; ActiveNow reads the active scene on every
 * call, so after a switch it returns the new scene's name for tests against these constants.
 */
using UnityEngine.SceneManagement;

namespace JALRERA.Utility
{
	public static class SceneName
	{
		public const string Initialize = "Initialize";
		public const string DontDestroyOnLoad = "DontDestroyOnLoad";
		public const string Introduction = "Introduction";
		public const string Home = "Home";
		public const string Casino = "Casino";
		public const string CabaretClub = "CabaretClub";
		public const string CabaretClubTalk = "CabaretClubTalk";
		public const string Gacha = "Gacha";
		public const string Slot = "Slot";
		public const string Option = "Option";
		public const string Loadings = "Loadings";
		public const string CastGraph = "CastGraph";

		
		public static string ActiveNow {
			get { return SceneManager.GetActiveScene().name; }
		}
	}
}
