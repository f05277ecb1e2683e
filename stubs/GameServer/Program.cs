// Stand-in for the game's server: the program that runs it alone. The port comes from the first
// argument or the setting GAME_SERVER_PORT (0 or none: a free port); the data files from the
// Resources folder beside the program; the players' state from the folder that GAME_SERVER_PLAYERS
// names (by default "server" in the run's data folder, GAME_DATA_DIR).
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
			int port = string.IsNullOrEmpty(setting) ? 0 : int.Parse(setting);
			string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
			string players = Environment.GetEnvironmentVariable("GAME_SERVER_PLAYERS");
			if (string.IsNullOrEmpty(players))
			{
				string data = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				players = Path.Combine(string.IsNullOrEmpty(data) ? Path.Combine(Path.GetTempPath(), "game-data") : data, "server");
			}
			using (Server server = Server.Start(resources, players, port))
			{
				Console.WriteLine("GameServer listening on " + server.Url);
				ManualResetEvent stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				stop.WaitOne();
			}
			return 0;
		}
	}
}
