/*
 * Maps the running player's platform to the folder name for downloadable asset bundles; any
 * platform outside the five listed cases, the editor included, yields null.
 */
using UnityEngine;

namespace AssetBundles
{
	public class Utility 
	{
		public Utility () {}

		public static string GetPlatformName()
		{
			return GetPlatformForAssetBundles(Application.platform);
		}

		private static string GetPlatformForAssetBundles(RuntimePlatform platform)
		{
			switch(platform)
			{
				case RuntimePlatform.Android:
					return "Android";
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				case RuntimePlatform.WebGLPlayer:
					return "WebGL";
				case RuntimePlatform.WindowsPlayer:
					return "Windows";
				case RuntimePlatform.OSXPlayer:
					return "OSX";
				default:
					return null;
			}
		}
	}
}
