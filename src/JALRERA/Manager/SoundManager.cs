/*
 * Plays the game's sound effects and background music by name. This program runs with no audio
 * device, so a call prints one line naming the sound.
 */
using UnityEngine;

namespace JALRERA.Manager
{
	public static class SoundManager
	{
		public static void PlaySE(string name)
		{
			Debug.Log("[Sound] SE " + name);
		}

		public static void PlaySE(string name, float volume)
		{
			Debug.Log("[Sound] SE " + name + " " + volume);
		}

		public static void PlayBGM(string name, float volume = 1f)
		{
			Debug.Log("[Sound] BGM " + name + " " + volume);
		}

		public static void FadeOutBGM(float time)
		{
			Debug.Log("[Sound] BGM fade out " + time);
		}

		/// <summary> フェードアウトしたBGMを再び流す </summary>
		public static void ReStartBGM()
		{
			Debug.Log("[Sound] BGM restart");
		}
	}
}
