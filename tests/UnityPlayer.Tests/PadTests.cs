using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace UnityPlayer.Tests
{
	// The controller scheme is chosen when the player starts: these tests enable it in the options of a player of their own and start that player again, a pad plugged in, so the shared test game keeps the keyboard and mouse;
	// a player started so draws a floor of its own, so the tests that need a given floor have it saved by the test game and continued with the pad.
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
			Player.NewGame();
			string log = PadTests.ContinueWithPad("key JoystickButton0", "frames 200", "axis DPadX 1", "axis DPadX 0", "axis LeftStickY 1", "axis LeftStickY 0", "key JoystickButton0", "frames 300", "dump Hero_H0002_Hero(Clone)[local]");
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

		[Fact]
		public void AnItemIsEquippedFromTheBackpackMovedToTheInventoryAndEquippedOnTheOtherHeroInTheEquipmentTab()
		{
			// The test's game finds the hero item of the floor of seed 2 behind its first door.
			EquipmentTests.FindItem();
			// The heroes' panel (RB), its equipment tab (RT); the backpack's item (right of the heroes, under the inventory), A, the first hero's slot (left), A; that slot, A, the inventory, A;
			// the inventory's item, A, the other hero's slot (down), A.
			const string heroes = "dump TabHeroesEquipmentPanel/heroTable";
			string log = PadTests.ContinueWithPad("key JoystickButton5", "frames 10", "axis RightTrigger 1", "axis RightTrigger 0", "frames 10",
				"axis LeftStickX 1", "axis LeftStickX 0", "key JoystickButton0", "axis LeftStickX -1", "axis LeftStickX 0", "key JoystickButton0", "frames 30", heroes,
				"key JoystickButton0", "frames 5", "key JoystickButton0", "frames 30", heroes, "dump InventoryPanel/iventoryListContainer/InventoryList/InventoryTable",
				"key JoystickButton0", "frames 5", "axis LeftStickY -1", "axis LeftStickY 0", "key JoystickButton0", "frames 30", heroes, "frames 1");
			// The armour slot's label in each dump of the heroes' tables, of the first hero then of the other: the armour's name once it holds it, the slot's title before and after.
			string[][] armour = log.Split("> " + heroes).Skip(1).Select(dump => Regex.Matches(dump.Substring(0, dump.IndexOf("> ")), "ItemName .* text: \"([^\"]*)\"").Select(label => label.Groups[1].Value).Where((label, index) => index % 2 == 1).ToArray()).ToArray();
			const string slot = "Armor slot";
			string item = armour[0][0];
			Assert.NotEqual(slot, item);
			Assert.Equal(slot, armour[0][1]);
			Assert.Equal(new string[] { slot, slot }, armour[1]);
			Assert.Contains("InventoryItem0 [InventoryGuiItem", log.Substring(log.IndexOf("> dump InventoryPanel")));
			Assert.Equal(new string[] { slot, item }, armour[2]);
			Assert.DoesNotContain("Exception", log);
		}

		// The test's game is saved and quit; a player started with the controller enabled continues it as the same user (on the same user folder, whose files are put back after): Continue (under New game), then the commands; returns the log.
		private static string ContinueWithPad(params string[] commands)
		{
			Player.Run("key Escape", "frames 5", "press GameMenuPanel/saveQuitButton", "frames 60");
			string user = Cyrotor.Unity.Framework.Application.UserDirectory;
			string kept = Player.NewUserDirectory();
			foreach (string file in Directory.GetFiles(user))
			{
				File.Copy(file, Path.Combine(kept, Path.GetFileName(file)));
			}
			File.WriteAllText(Path.Combine(user, "Registry.xml"), PadTests.PadRegistry.Value);
			string log = Player.Alone(user, string.Empty, new string[] { "pad plug", "frames 60", "axis LeftStickY -1", "axis LeftStickY 0", "key JoystickButton0", "frames 400" }.Concat(commands).ToArray());
			foreach (string file in Directory.GetFiles(user))
			{
				File.Delete(file);
			}
			foreach (string file in Directory.GetFiles(kept))
			{
				File.Copy(file, Path.Combine(user, Path.GetFileName(file)));
			}
			return log;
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
