using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using Xunit;

namespace UnityPlayer.Tests
{
	public class GameFlowTests
	{
		[Fact]
		public void ThePauseKeyPausesTheGameAndResumesIt()
		{
			Player.NewGame();
			Assert.Contains("shown: GamePausePanel", Player.Run("key Space", "frames 1"));
			Assert.Equal(0f, Time.timeScale);
			Assert.Contains("hidden: GamePausePanel", Player.Run("key Space", "frames 1"));
			Assert.Equal(1f, Time.timeScale);
		}

		[Fact]
		public void TheGameMenusMainMenuButtonStopsTheGameAndShowsTheMainMenu()
		{
			Player.NewGame();
			Player.MainMenu();
			Assert.IsType<RuntimeState_OutGame>(Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.CurrentState);
			Assert.True(SingletonManager.Get<MainMenuPanel>().IsVisible);
		}

		[Fact]
		public void SaveAndQuitWritesTheUserSaveAndShowsTheMainMenu()
		{
			Player.NewGame();
			Player.Run("key Escape", "click GameMenuPanel OnSaveQuitButtonClick", "frames 60");
			Assert.True(GameSave.HasSPUserSaveFile());
			Assert.True(SingletonManager.Get<MainMenuPanel>().IsVisible);
		}

		[Fact]
		public void ContinueRestoresTheSavedGameWithTheModuleBuiltBeforeSavingAndARoomIsPoweredThroughADoorOpenedBefore()
		{
			Player.NewGame();
			Player.Run("key F4", "point Room_Sewer[StartRoom]/Template_Content/Floor", "mouse 0", "frames 150");
			Door door = DoorEvents.Next();
			Vector3 behind = (door.Room1.IsVisible ? door.Room2 : door.Room1).transform.position;
			door.OpenForCrystalPhase(door.Room1.IsVisible ? door.Room1 : door.Room2);
			Player.Run("key Escape", "click GameMenuPanel OnSaveQuitButtonClick", "frames 60", "click MainMenuPanel OnContinueButtonClick", "frames 400");
			Room room = System.Array.Find(Object.FindObjectsOfType<Room>(), candidate => candidate.transform.position == behind);
			Player.PointAt(room.GetComponent<Collider>());
			Player.Run("frames 30", "mouse 2");
			Assert.Single(SingletonManager.Get<Dungeon>().StartRoom.MinorModules);
			Assert.True(room.IsPowered);
		}
	}
}
