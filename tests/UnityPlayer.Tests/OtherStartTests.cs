using Xunit;

namespace UnityPlayer.Tests
{
	// The game's other starts: each test starts a player of its own with the start's argument and plays it.
	public class OtherStartTests
	{
		[Fact]
		public void WithoutSteamTheWarningShowsMultiplayerIsOffAndASinglePlayerGameIsPlayedAndSaved()
		{
			string log = Player.Alone(Player.NewUserDirectory(), "--no-steam", "frames 60", "dump WarningPanel", "click WarningPanel OnOkButtonClicked", "press MainMenuPanel/mainMenu/multiplayerButton", "frames 5",
				"click MainMenuPanel OnNewGameButtonClick", "frames 30", "key Space", "frames 60", "click HeroSelectionItem0 OnLeftClick", "click GameSelectionPanel OnStartButtonClick", "frames 60", "key Space", "frames 300",
				"click HeroItem0 OnLeftClick", "point Door[local] 0 -8", "mouse 1", "frames 300", "key Escape", "click GameMenuPanel OnSaveQuitButtonClick", "frames 60");
			Assert.Contains("messageLabel [AgePrimitiveLabel] text: \"Steam is not running, so multiplayer is off.", log);
			Assert.DoesNotContain("shown: SessionListPanel", log);
			Assert.Contains("Door opening", log);
			Assert.Contains("(mp=False, auto=False)", log);
			Assert.DoesNotContain("Exception", log);
		}

		[Fact]
		public void TheXboxOneStartPlaysTheVideoThenSignsThePadsUserInAndShowsItsName()
		{
			string log = Player.Alone(Player.NewUserDirectory(), "--xbox-one", OtherStartTests.XboxSignIn);
			Assert.True(log.IndexOf("hidden: XboxMoviePanel") >= 0 && log.IndexOf("hidden: XboxMoviePanel") < log.IndexOf("shown: MainMenuScreen"), log);
			Assert.Contains("RequesterPanel message: %XboxMenuNeedSignIn", log);
			Assert.Contains("currentUserLabel [AgePrimitiveLabel, AgeTransform] text: \"User: Player\"", log);
			Assert.DoesNotContain("Steam is not running", log);
			Assert.DoesNotContain("Exception", log);
		}

		[Fact]
		public void OnTheXboxOneAPadUnpluggedInPlayShowsTheControllerErrorAndPluggingItBackClosesIt()
		{
			string[] play = { "key JoystickButton0", "frames 30", "key JoystickButton0", "frames 60", "key JoystickButton0", "frames 5", "key JoystickButton7", "frames 60", "key JoystickButton0", "frames 300", "pad unplug", "frames 5", "dump XboxModalErrorPanel", "pad plug", "frames 5" };
			string[] commands = new string[OtherStartTests.XboxSignIn.Length + play.Length];
			OtherStartTests.XboxSignIn.CopyTo(commands, 0);
			play.CopyTo(commands, OtherStartTests.XboxSignIn.Length);
			string log = Player.Alone(Player.NewUserDirectory(), "--xbox-one", commands);
			Assert.Contains("shown: MainGameScreen", log);
			string lost = log.Substring(log.IndexOf("> pad unplug"));
			Assert.Contains("shown: XboxModalErrorPanel", lost);
			Assert.Contains("messageLabel [AgePrimitiveLabel] text: \"Connect a controller to continue.\"", lost);
			Assert.Contains("hidden: XboxModalErrorPanel", lost.Substring(lost.IndexOf("> pad plug")));
		}

		// A skips the intro video, A on the first prompt shows the main menu, which asks to sign in, A signs the pad's user in.
		private static readonly string[] XboxSignIn = { "frames 30", "key JoystickButton0", "frames 60", "key JoystickButton0", "frames 10", "key JoystickButton0", "frames 10", "dump XboxMainMenuPanel" };
	}
}
