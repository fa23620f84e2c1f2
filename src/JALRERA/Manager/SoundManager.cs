/*
 * Plays the game's sound effects by name. This program runs with no audio device, so a call keeps
 * the name of the sound that plays and prints one line.
 */
using UnityEngine;

namespace JALRERA.Manager
{
	public static class SoundManager
	{
		/// <summary> 最後に鳴らしたSE </summary>
		public static string LastSE { get; private set; }

		public static void PlaySE(string name)
		{
			LastSE = name;
			Debug.Log("[Sound] SE " + name);
		}
	}
}
