// The start: the host's part of the program (what Unity and its scenes would do), and no more.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace QuavoTo.Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			EngineHost.ResourceRoot = FindResourceRoot();
			EngineHost.SetScreenSize(1920, 1080);
			// The game's server: its stand-in on loopback, at the port the server setting names, keeping the user for later runs.
			var server = new QuavoTo.Server.GameServer(new Uri(NetworkManager.ServerUrl).Port, null, Path.Combine(EngineHost.DataRoot, "server-user")).Start();
			NetworkManager.ServerUrl = server.Url;
			Scenes.Register(args);
			Scenes.BuildFirst();
			EngineHost.RunFrame(1f / 60f);
			string line;
			while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
			{
				try
				{
					if (!Commands.Run(line.Trim()))
						break;
				}
				catch (Exception e)
				{
					Console.WriteLine("error: " + e.Message);
				}
			}
			return 0;
		}

		/// <summary>src/Resources of the source tree beside the player, else the folder next to the program.</summary>
		static string FindResourceRoot()
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				var res = Path.Combine(dir.FullName, "src", "Resources");
				if (Directory.Exists(res))
					return res;
			}
			return Path.Combine(AppContext.BaseDirectory, "Resources");
		}
	}
}
