/*
 * Base of the tests: each test gets a fresh engine with its own data folder, and the host's scene
 * registry and layout table as the example fills them. Tests run one at a time: the engine is global.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JALRERA.Tests
{
	public abstract class GameTest : IDisposable
	{
		protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "jalrera-test-" + Guid.NewGuid().ToString("N"));

		protected GameTest()
		{
			Engine.Reset(DataFolder);
			Example.Scenes.Register();
		}

		/// <summary>Runs the action with the console captured and gives what it printed.</summary>
		protected static string Printed(Action action)
		{
			var original = Console.Out;
			var writer = new StringWriter();
			Console.SetOut(writer);
			try { action(); }
			finally { Console.SetOut(original); }
			return writer.ToString();
		}

		public virtual void Dispose()
		{
			Engine.Reset(Path.Combine(Path.GetTempPath(), "jalrera-test-idle"));
			try { Directory.Delete(DataFolder, true); } catch (IOException) { }
		}
	}
}
