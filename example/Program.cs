/*
 * The host's part and the start: registers the scenes and the layout table, loads the first scene
 * and runs the frame loop in real time, taking commands from standard input:
 *   tap NAME [N], hold NAME SECONDS, type NAME TEXT, show, wait SECONDS, quit
 * (tap NAME N taps the N-th topmost object of that name, counted from 1 upwards from the last that
 * show prints, as rows of a list; NAME may be PARENT/NAME; hold presses the topmost one and lets go
 * after the seconds)
 * The end of the input quits too, once the commands before it have run.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	public static class Program
	{
		const float FrameSeconds = 1f / 30f;

		/// <summary>A finger held down by hold, lifted once its wait is over.</summary>
		static bool _holding;

		public static int Main(string[] args)
		{
			Scenes.Register();
			SceneManager.LoadSceneAsync(Scenes.First);

			var commands = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) commands.Add(line);
				commands.CompleteAdding();
			}) { IsBackground = true }.Start();

			var clock = Stopwatch.StartNew();
			var last = 0.0;
			var waitUntil = 0.0;
			while (true)
			{
				var now = clock.Elapsed.TotalSeconds;
				Engine.Step((float)(now - last));
				last = now;

				string command;
				if (now >= waitUntil && _holding) _holding = !Engine.Release();
				if (now >= waitUntil && commands.TryTake(out command))
				{
					var wait = Run(command.Trim());
					if (wait < 0) return 0;
					waitUntil = now + wait;
				}
				else if (now >= waitUntil && commands.IsCompleted) return 0;

				var sleep = FrameSeconds - (clock.Elapsed.TotalSeconds - now);
				if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
			}
		}

		/// <summary>Runs one command; gives the seconds to wait before the next, or -1 to quit.</summary>
		static double Run(string command)
		{
			var parts = command.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return 0;
			switch (parts[0])
			{
				case "tap":
					var name = command.Substring(3).Trim();
					int index;
					var space = name.LastIndexOf(' ');
					if (space > 0 && int.TryParse(name.Substring(space + 1), out index)) name = name.Substring(0, space);
					else index = 0;
					if (parts.Length < 2 || !Engine.Tap(name, index)) Console.WriteLine("> nothing to tap: " + command);
					return 0;
				case "hold":
					double held = 0;
					_holding = parts.Length == 3 && double.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out held) && Engine.Press(parts[1]);
					if (!_holding) Console.WriteLine("> nothing to hold: " + command);
					return _holding ? held : 0;
				case "type":
					if (parts.Length < 3 || !Engine.TypeText(parts[1], parts[2])) Console.WriteLine("> nothing to type in: " + command);
					return 0;
				case "show":
					Console.WriteLine(Engine.Show());
					return 0;
				case "wait":
					double seconds;
					return parts.Length > 1 && double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds) ? seconds : 0;
				case "quit":
					return -1;
				default:
					Console.WriteLine("> unknown command: " + command + " (tap NAME [N], hold NAME SECONDS, type NAME TEXT, show, wait SECONDS, quit)");
					return 0;
			}
		}
	}
}
