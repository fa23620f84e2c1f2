// Stand-in of the game's API server: the console start. Port from "--port N" or JALRERA_API_PORT
// (default 8765); state saved to $JALRERA_DATA_DIR/gameserver.json, or kept in memory when unset.
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public const int DefaultPort = 8765;

		public static int Main(string[] args)
		{
			var port = DefaultPort;
			var envPort = Environment.GetEnvironmentVariable("JALRERA_API_PORT");
			if (!string.IsNullOrEmpty(envPort))
			{
				port = int.Parse(envPort);
			}
			for (var i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port")
				{
					port = int.Parse(args[i + 1]);
				}
			}

			string stateFile = null;
			var dataDir = Environment.GetEnvironmentVariable("JALRERA_DATA_DIR");
			if (!string.IsNullOrEmpty(dataDir))
			{
				Directory.CreateDirectory(dataDir);
				stateFile = Path.Combine(dataDir, "gameserver.json");
			}

			using (Server.Start(port, stateFile))
			{
				Console.WriteLine("GameServer listening on http://127.0.0.1:{0}/", port);
				// Runs until the process is killed.
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
