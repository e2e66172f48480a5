using System;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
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

		// Starts a new single-player game on its first floor from the main menu, whatever ran before, on the floor of the seed; returns the log of the start.
		public static string NewGame(int seed = 1)
		{
			Player.MainMenu();
			// Every new game of a seed gets the same floor, whatever ran before it.
			RandomGenerator.SetSeed(seed);
			string log = Player.Run("click MainMenuPanel OnNewGameButtonClick");
			if (SingletonManager.Get<RequesterPanel>().IsVisible)
			{
				log += Player.Run("click RequesterPanel OnYesButtonClicked");
			}
			return log + Player.Run("frames 30", "key Space", "frames 60", "click HeroSelectionItem0 OnLeftClick", "click HeroSelectionItem1 OnLeftClick", "click GameSelectionPanel OnEasyDifficultyToggleClick", "click GameSelectionPanel OnStartButtonClick", "frames 60", "key Space", "frames 300");
		}

		// Makes sure the main menu shows: a floor still loading is let finish, then a running or ended game goes back through the game menu, a lobby through its cancel.
		public static void MainMenu()
		{
			GameView gameView = UnityEngine.Object.FindObjectsOfType<GameView>()[0];
			for (int frame = 0; frame < 900 && global::Player.LocalPlayer != null && !gameView.IsFocused; frame += 30)
			{
				Player.Run("frames 30");
			}
			if (global::Player.LocalPlayer != null)
			{
				Player.Run("click GameMenuPanel OnMainMenuButtonClick", "click RequesterPanel OnYesButtonClicked", "frames 60");
			}
			if (Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.CurrentState is RuntimeState_Lobby)
			{
				Player.Run("click GameSelectionPanel OnCancelButtonClick", "click RequesterPanel OnYesButtonClicked", "frames 60");
			}
		}

		// The mouse goes onto the game world at the collider, off any GUI control.
		public static void PointAt(UnityEngine.Collider collider)
		{
			UnityEngine.PlayerLoop.PointAt(collider);
			AgeManager.PointAt(null);
		}

		// Runs a player of its own in another process, started with the arguments on the user folder, types the commands and returns what it printed.
		public static string Alone(string userDirectory, string arguments, params string[] commands)
		{
			System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\" " + arguments) { RedirectStandardInput = true, RedirectStandardOutput = true };
			start.Environment["DUNGEONS_USER_DIR"] = userDirectory;
			using (System.Diagnostics.Process player = System.Diagnostics.Process.Start(start))
			{
				System.Threading.Tasks.Task<string> output = player.StandardOutput.ReadToEndAsync();
				player.StandardInput.Write(string.Join("\n", commands) + "\n");
				player.StandardInput.Close();
				player.WaitForExit();
				return output.Result;
			}
		}

		// A new user folder for a player started alone.
		public static string NewUserDirectory()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dungeons-tests-" + Guid.NewGuid().ToString("N"))).FullName;
		}

		public static string Log
		{
			get { return Player.output.ToString(); }
		}
	}
}
