using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace UnityPlayer.Tests
{
	// The controller scheme is chosen when the player starts: these tests enable it in the options of a player of their own and start that player again, a pad plugged in, so the shared test game keeps the keyboard and mouse.
	public class PadTests
	{
		// From the main menu with the pad: A on New game, A skips the movie, A picks the first hero, Start launches, A skips the movie.
		private static readonly string[] NewGame = { "pad plug", "frames 60", "key JoystickButton0", "frames 30", "key JoystickButton0", "frames 60", "key JoystickButton0", "frames 5", "key JoystickButton7", "frames 60", "key JoystickButton0", "frames 300" };

		private static readonly Lazy<string> PadRegistry = new Lazy<string>(() =>
		{
			string user = Player.NewUserDirectory();
			Player.Alone(user, string.Empty, "frames 60", "click MainMenuPanel OnOptionsButtonClick", "frames 5", "press OptionsPanel/controlSchemeToggle", "click OptionsPanel OnConfirmButtonClick", "frames 5", "quit");
			return File.ReadAllText(Path.Combine(user, "Registry.xml"));
		});

		[Fact]
		public void AHeroSelectedWithTheDPadIsMovedToTheRoomTheStickPointsAt()
		{
			string log = PadTests.PlayWithPad("key JoystickButton0", "frames 200", "axis DPadX 1", "axis DPadX 0", "axis LeftStickY 1", "axis LeftStickY 0", "key JoystickButton0", "frames 300", "dump Hero_H0002_Hero(Clone)[local]");
			Assert.Contains("Door opening", log);
			Match position = Regex.Match(log.Substring(log.LastIndexOf("> dump")), @"CombatExcluderDetector .* at \((\S+), (\S+), (\S+)\)");
			Assert.True(position.Success, log);
			Assert.InRange(float.Parse(position.Groups[3].Value, CultureInfo.InvariantCulture), -24f, -8f);
		}

		[Fact]
		public void AMinorModulePickedOnTheRadialMenuIsBuiltInTheSelectedRoomForItsIndustryCost()
		{
			string log = PadTests.PlayWithPad("dump MainGameScreen/industryStockLabel", "axis RightTrigger 1", "axis RightTrigger 0", "frames 10", "axis DPadX 1", "axis DPadX 0", "axis DPadX 1", "axis DPadX 0", "frames 10", "key JoystickButton0", "frames 10", "key JoystickButton0", "frames 150", "dump MainGameScreen/industryStockLabel");
			MatchCollection industry = Regex.Matches(log, "industryStockLabel \\[AgePrimitiveLabel\\] text: \"(\\d+)\"");
			Assert.Equal(2, industry.Count);
			Assert.True(int.Parse(industry[1].Groups[1].Value) < int.Parse(industry[0].Groups[1].Value), log);
			Assert.Contains("SpawnMinorModule", log);
		}

		// A new game on a player started with the controller enabled, then the commands; returns the log.
		private static string PlayWithPad(params string[] commands)
		{
			string user = Player.NewUserDirectory();
			File.WriteAllText(Path.Combine(user, "Registry.xml"), PadTests.PadRegistry.Value);
			string[] all = new string[PadTests.NewGame.Length + commands.Length];
			PadTests.NewGame.CopyTo(all, 0);
			commands.CopyTo(all, PadTests.NewGame.Length);
			return Player.Alone(user, string.Empty, all);
		}
	}
}
