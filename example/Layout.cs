/*
 * The host's prefab layout table: the list sizes and prefab references that a saved layout would
 * give the game's components (DESIGN.md, "the deserialization stand-in").
 */
using UnityEngine;

namespace Example
{
	public static class Layout
	{
		static bool _registered;

		public static void Register()
		{
			if (_registered) return;
			_registered = true;
		}
	}
}
