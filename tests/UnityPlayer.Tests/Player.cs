using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnityPlayer.Tests
{
	// The game, started once for the whole test run the way the player starts it; what it prints is kept.
	public static class Player
	{
		private static readonly StringWriter output = new StringWriter();

		static Player()
		{
			string userDirectory = Path.Combine(Path.GetTempPath(), "dungeons-tests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("DUNGEONS_USER_DIR", userDirectory);
			Console.SetOut(Player.output);
			Scene.Build();
			Player.Run("frames 60");
		}

		// Carries out the typed commands and returns what the game printed meanwhile.
		public static string Run(params string[] commands)
		{
			int start = Player.output.GetStringBuilder().Length;
			foreach (string command in commands)
			{
				Program.Execute(command);
			}
			return Player.output.GetStringBuilder().ToString(start, Player.output.GetStringBuilder().Length - start);
		}

		public static string Log
		{
			get { return Player.output.ToString(); }
		}
	}
}
