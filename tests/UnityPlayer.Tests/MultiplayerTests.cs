using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Cyrotor.Unity.Framework;
using Xunit;

namespace UnityPlayer.Tests
{
	public class MultiplayerTests
	{
		[Fact]
		public void APlayerJoiningTheHostsLobbyFromTheSessionListLaunchesTheGameWithIt()
		{
			using (SecondPlayer second = MultiplayerTests.Launch())
			{
				int players = global::Player.GetPlayerIDs().Length;
				bool displayed = SingletonManager.Get<Dungeon>().IsDisplayed;
				string[] secondHeroes = second.Run("dump Dungeon").Split("[UniqueID, Hero, ");
				// The host opens a door, powers the room behind it and builds a major module there, both players given frames in turn.
				Door door = DoorEvents.Next();
				Room room = door.Room1.IsVisible ? door.Room2 : door.Room1;
				RandomGenerator.SetSeed(DoorEvents.Nothing);
				Player.Run("click HeroItem0 OnLeftClick");
				DoorEvents.Point(door);
				Player.Run("mouse 1");
				MultiplayerTests.Both(second, 10);
				Player.PointAt(room.GetComponent<UnityEngine.Collider>());
				Player.Run("frames 5", "mouse 2", "key F2");
				DoorEvents.Point(room.transform.FindChild("Template_Content/Floor"));
				Player.Run("mouse 0", "key Delete");
				// The other player sends its hero into that room: the host's copy of it enters the room as well.
				second.Run("key BackQuote", "point " + room.name + " " + room.transform.position.x + " " + room.transform.position.z, "mouse 1");
				MultiplayerTests.Both(second, 4);
				bool built = room.IsPowered && room.MajorModule != null && !room.MajorModule.IsBuilding;
				Hero secondHero = Array.Find(UnityEngine.Object.FindObjectsOfType<Hero>(), hero => !hero.NetSyncElement.IsOwnedByLocalPlayer());
				bool followed = secondHero.RoomElement.ParentRoom == room;
				string secondFloor = second.Log.Substring(second.Log.IndexOf("Starting dungeon generation"));
				Player.MainMenu();
				Assert.Equal(2, players);
				Assert.True(displayed);
				Assert.Contains("Display game", second.Log);
				Assert.Equal(3, secondHeroes.Length);
				Assert.True(built);
				Assert.True(followed);
				Assert.DoesNotContain("\nError:", secondFloor);
			}
		}

		[Fact]
		public void APlayerWhoLeavesTheLobbyAndJoinsItAgainGetsItsSlotBackWithItsHero()
		{
			using (SecondPlayer second = MultiplayerTests.Lobby())
			{
				MultiplayerTests.Enter(second);
				second.Run("click GameSelectionPanel OnCancelButtonClick", "click RequesterPanel OnYesButtonClicked", "frames 30");
				MultiplayerTests.Both(second, 3);
				string left = MultiplayerTests.SecondSlotHero();
				MultiplayerTests.Enter(second);
				string back = MultiplayerTests.SecondSlotHero();
				Player.MainMenu();
				Assert.Equal("Open slot", left);
				Assert.Equal("Random hero", back);
			}
		}

		[Fact]
		public void FoodSentThroughTheOtherPlayersPlayerListArrivesInTheHostsStock()
		{
			using (SecondPlayer second = MultiplayerTests.Launch())
			{
				float food = global::Player.LocalPlayer.FoodStock;
				second.Run("click MainGameScreen OnPlayerListButtonClick", "frames 3", "press PlayerFIDSTransferLine0/transferFoodButton", "frames 5");
				MultiplayerTests.Both(second, 2);
				float received = global::Player.LocalPlayer.FoodStock - food;
				Player.MainMenu();
				Assert.Equal(10f, received);
			}
		}

		[Fact]
		public void TheHostsSaveAndQuitShowsTheOtherPlayerItsMessageAndSavesItsCopyWhichLoadsWithTheHostsPoweredRoomsAndLoot()
		{
			using (SecondPlayer second = MultiplayerTests.Launch())
			{
				// The host opens a door, behind which an item is left, the other player powers the room behind it.
				Door door = DoorEvents.Next();
				Room room = door.Room1.IsVisible ? door.Room2 : door.Room1;
				int roomID = room.UniqueID.ID;
				string roomPoint = "point " + room.name + " " + room.transform.position.x + " " + room.transform.position.z;
				RandomGenerator.SetSeed(DoorEvents.Item);
				Player.Run("click HeroItem0 OnLeftClick");
				DoorEvents.Point(door);
				Player.Run("mouse 1");
				MultiplayerTests.Both(second, 10);
				second.Run(roomPoint, "mouse 2");
				MultiplayerTests.Both(second, 2);
				bool powered = room.IsPowered;
				string saved = System.Text.RegularExpressions.Regex.Match(Player.Run("key Escape", "click GameMenuPanel OnSaveQuitButtonClick"), "Saved (.*) in ").Groups[1].Value;
				MultiplayerTests.Both(second, 2);
				Assert.Contains("RequesterPanel message: The host saved the game and quit.", second.Log);
				Assert.Contains("Saved " + saved + " in ", second.Log);
				// The host loads that save, the other player joins it: the room is powered on both, by the other player, who unpowers it.
				second.Run("click RequesterPanel OnOkButtonClicked", "frames 60");
				Player.Run("frames 60", "click MainMenuPanel OnLoadMPSaveButtonClick", "frames 10", "click MPSaveListPanel/table/Item" + UserProfile.Data.GetMPSaveKeys().FindIndex(info => info.Key == saved) + " OnClick", "frames 90", "click GameSelectionPanel OnPublicLobbyToggleClick", "frames 40");
				MultiplayerTests.Join(second);
				int start = second.Log.Length;
				MultiplayerTests.Both(second, 12);
				room = UniqueIDManager.Get<Room>(roomID);
				bool restored = room.IsPowered;
				second.Run(roomPoint, "mouse 2");
				MultiplayerTests.Both(second, 2);
				// The host's hero takes the restored item: it is gone on both players.
				Item[] items = UnityEngine.Object.FindObjectsOfType<Item>();
				Player.Run("click HeroItem0 OnLeftClick", roomPoint, "mouse 1");
				MultiplayerTests.Both(second, 12);
				Assert.True(powered);
				Assert.True(restored);
				Assert.False(room.IsPowered);
				Assert.Single(items);
				Assert.Empty(UnityEngine.Object.FindObjectsOfType<Item>());
				Assert.DoesNotContain("_Item", second.Run("dump Dungeon"));
				Assert.DoesNotContain("\nError:", second.Log.Substring(start));
			}
		}

		// The test's player hosts a game that a second player process finds in its session list and joins; both ready, both launch it.
		private static SecondPlayer Launch()
		{
			SecondPlayer second = MultiplayerTests.Lobby();
			MultiplayerTests.Join(second);
			MultiplayerTests.Both(second, 12);
			return second;
		}

		// The test's player hosts a public lobby, with a second player process in its main menu.
		private static SecondPlayer Lobby()
		{
			Player.MainMenu();
			// Every game of these tests is hosted on the same floor, so that a door's event is drawn from the seed set before it opens.
			RandomGenerator.SetSeed(1);
			SecondPlayer second = new SecondPlayer();
			second.Run("frames 60");
			Player.Run("click MainMenuPanel OnMultiplayerCreateButtonClick", "frames 90", "click GameSelectionPanel OnPublicLobbyToggleClick", "frames 40");
			return second;
		}

		// The second player joins the host's public lobby from its session list.
		private static void Enter(SecondPlayer second)
		{
			second.Run("click MainMenuPanel OnMultiplayerButtonClick", "frames 5", "click gameSessionsTable/Item0 OnClickLineCB", "frames 30");
			MultiplayerTests.Both(second, 3);
		}

		// The hero that the host's lobby shows in the second player's slot.
		private static string SecondSlotHero()
		{
			return System.Text.RegularExpressions.Regex.Match(Player.Run("dump GameSelectionPanel"), "Item1 \\[CompetitorSlot(?:.*\\n)*?\\s*heroNameLbl \\[AgePrimitiveLabel\\] text: \"([^\"]*)\"").Groups[1].Value;
		}

		// The second player joins the host's lobby; both pick a hero and are ready.
		private static void Join(SecondPlayer second)
		{
			MultiplayerTests.Enter(second);
			Player.Run("click HeroSelectionItem0 OnLeftClick", "press GameSelectionPanel/startReadyToggle", "frames 5");
			second.Run("click HeroSelectionItem1 OnLeftClick", "press GameSelectionPanel/startReadyToggle", "frames 5");
		}

		// Both players run 30 frames in turn.
		private static void Both(SecondPlayer second, int times)
		{
			for (int i = 0; i < times; i++)
			{
				Player.Run("frames 30");
				second.Run("frames 30");
			}
		}

		// A player process of its own user, sharing the test's Steam folder, that runs the commands it is given.
		private sealed class SecondPlayer : IDisposable
		{
			private readonly Process process;
			private readonly StringBuilder log = new StringBuilder();
			private readonly string steamFolder = Path.Combine(Path.GetTempPath(), "dungeons-tests-steam-" + Guid.NewGuid().ToString("N"));

			public SecondPlayer()
			{
				Environment.SetEnvironmentVariable("DUNGEONS_STEAM_DIR", this.steamFolder);
				ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
				start.Environment["DUNGEONS_USER_DIR"] = Path.Combine(Path.GetTempPath(), "dungeons-tests-" + Guid.NewGuid().ToString("N"));
				start.Environment["DUNGEONS_STEAM_DIR"] = this.steamFolder;
				this.process = Process.Start(start);
			}

			public string Log
			{
				get { return this.log.ToString(); }
			}

			// Carries out the commands, waits until the player has run them and returns what it printed meanwhile.
			public string Run(params string[] commands)
			{
				int start = this.log.Length;
				this.process.StandardInput.Write(string.Join("\n", commands) + "\nframes 0\n");
				this.process.StandardInput.Flush();
				string line;
				while ((line = this.process.StandardOutput.ReadLine()) != null && line != "> frames 0")
				{
					this.log.AppendLine(line);
				}
				return this.log.ToString(start, this.log.Length - start);
			}

			public void Dispose()
			{
				this.process.StandardInput.Close();
				this.process.StandardOutput.ReadToEnd();
				this.process.WaitForExit();
				this.process.Dispose();
				if (Directory.Exists(this.steamFolder))
				{
					Directory.Delete(this.steamFolder, true);
				}
			}
		}
	}
}
