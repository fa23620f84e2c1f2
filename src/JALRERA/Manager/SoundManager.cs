/*
 * Plays the game's sound effects by name. This program runs with no audio device, so a call prints
 * one line naming the sound.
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
	}
}
