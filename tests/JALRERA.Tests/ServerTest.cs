/*
 * Base of the tests that run the game against the game server stand-in, started here once on a
 * free port: the start from the title or straight at Home, taps, waits and saves.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Firebase.Database;
using JALRERA.Hostesses;
using JALRERA.Manager;
using Network.Firebase;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace JALRERA.Tests
{
	public abstract class ServerTest : GameTest
	{
		static readonly int Port = FreePort();
		static readonly IDisposable Server = GameServer.Server.Start(Port);

		protected ServerTest()
		{
			Environment.SetEnvironmentVariable("JALRERA_API_URL", "http://127.0.0.1:" + Port);
		}

		protected static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>Starts the player anew on the same data folder at Home and runs until the boot has shown the footer.</summary>
		protected void Boot()
		{
			Restart(SceneName.Home);
			Until(() =>
			{
				var ui = UnityEngine.Object.FindObjectOfType<UIManager>();
				return ui != null && ui.SampleFotterAD.activeSelf;
			}, "the boot did not reach the footer");
		}

		/// <summary>Starts the player anew on the same data folder (or the one given) at the title.</summary>
		protected void Restart(string scene = Example.Scenes.First, string folder = null)
		{
			Engine.Reset(folder ?? DataFolder);
			Example.Scenes.Register();
			SceneManager.LoadScene(scene);
			Engine.RunFrames(2);
		}

		protected static SaveData Data { get { return DataManager.SaveData; } }

		/// <summary>A value of the player's save as the database holds it.</summary>
		protected static object Stored(string key)
		{
			var read = FirebaseDatabase.DefaultInstance.GetReference("SaveData/" + FirebaseManager.Auth.CurrentUserId + "/" + key).GetValueAsync();
			Until(() => read.IsCompleted, "the database did not answer");
			return read.Result.Value;
		}

		protected static void Save()
		{
			var saved = false;
			DataManager.SaveAsObservable().Subscribe(_ => { }, () => saved = true);
			Until(() => saved, "the save did not complete");
		}

		/// <summary>Taps the topmost object of that name, or with an index the index-th topmost (rows of a list).</summary>
		protected static void Tap(string name, int index = 0)
		{
			Engine.RunFrames(2);
			Assert.True(Engine.Tap(name, index), "nothing to tap: " + name + " " + index);
		}

		protected static void Until(Func<bool> condition, string failure)
		{
			Assert.True(Engine.RunUntil(condition), failure);
		}

		/// <summary>A private serialized field of a component, as the layout filled it.</summary>
		protected static T Field<T>(Component owner, string field)
		{
			return (T)owner.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
		}

		protected static string Text(Component owner, string field)
		{
			return Field<UnityEngine.UI.Text>(owner, field).text;
		}

		/// <summary>Runs until the screen shows the text.</summary>
		protected static void UntilShown(string text)
		{
			Until(() => Engine.Show().Contains(text), "the screen never showed: " + text);
		}
	}
}
