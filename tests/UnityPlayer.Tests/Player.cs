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

		private static string newGame;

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

		// Makes sure a single-player game runs on its first floor: unless one runs, starts a new one from the main menu; returns the log of the last start.
		public static string NewGame()
		{
			if (global::Player.LocalPlayer == null)
			{
				// Every new game gets the floor of a freshly started player, whatever ran before it.
				RandomGenerator.SetSeed(1);
				Player.newGame = Player.Run("click MainMenuPanel OnNewGameButtonClick");
				if (SingletonManager.Get<RequesterPanel>().IsVisible)
				{
					Player.newGame += Player.Run("click RequesterPanel OnYesButtonClicked");
				}
				Player.newGame += Player.Run("frames 30", "key Space", "frames 60", "click HeroSelectionItem0 OnLeftClick", "click HeroSelectionItem1 OnLeftClick", "click GameSelectionPanel OnEasyDifficultyToggleClick", "click GameSelectionPanel OnStartButtonClick", "frames 60", "key Space", "frames 300");
			}
			return Player.newGame;
		}

		// Makes sure the main menu shows: a running game goes back to it through the game menu.
		public static void MainMenu()
		{
			if (global::Player.LocalPlayer != null)
			{
				Player.Run("key Escape", "click GameMenuPanel OnMainMenuButtonClick", "click RequesterPanel OnYesButtonClicked", "frames 60");
			}
		}

		public static string Log
		{
			get { return Player.output.ToString(); }
		}
	}
}
