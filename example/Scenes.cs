/*
 * The host's scene registry: what each scene holds, as the editor's scene files would. Each builder
 * creates the scene's root objects with their components; the engine fills the rest of their
 * serialized fields from the layout table (Layout.cs).
 */
using UnityEngine;

namespace Example
{
	public static class Scenes
	{
		/// <summary>The scene the player opens with.</summary>
		public const string First = "Home";

		public static void Register()
		{
			Layout.Register();
			Engine.RegisterScene("Home", () => new GameObject("Home"));
		}
	}
}
