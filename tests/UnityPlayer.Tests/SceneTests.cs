using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace UnityPlayer.Tests
{
	public class SceneTests
	{
		[Fact]
		public void TheDustBarSwitchesToThePowerModeInWhichAClickedRoomIsPowered()
		{
			Player.NewGame();
			Door door = Door.OpenableDoors.Find(candidate => candidate.Room1.IsVisible != candidate.Room2.IsVisible);
			Room room = door.Room1.IsVisible ? door.Room2 : door.Room1;
			door.OpenForCrystalPhase(door.Room1.IsVisible ? door.Room1 : door.Room2);
			Player.Run("frames 30", "press DustBarPanel");
			bool powerMode = Services.GetService<IGameControlService>().RoomPowerMode;
			Player.PointAt(room.GetComponent<Collider>());
			Player.Run("mouse 0");
			bool powered = room.IsPowered;
			Player.Run("press DustBarPanel");
			Assert.True(powerMode);
			Assert.True(powered);
			Assert.False(Services.GetService<IGameControlService>().RoomPowerMode);
		}

		[Fact]
		public void MobsKilledByTheHeroesAreRemovedOnceTheirDeathIsPlayed()
		{
			Player.NewGame();
			Player.Run("key BackQuote", "frames 2");
			for (int door = 0; door < 3; door++)
			{
				Player.Run("point Door[local]", "mouse 1", "frames 300");
			}
			// The fourth room opened holds mobs.
			Mob[] mobs = new Mob[0];
			Player.Run("point Door[local]", "mouse 1");
			for (int frame = 0; frame < 300 && mobs.Length == 0; frame += 30)
			{
				Player.Run("frames 30");
				mobs = Object.FindObjectsOfType<Mob>();
			}
			Player.Run("frames 300");
			Assert.NotEmpty(mobs);
			Assert.All(mobs, mob => Assert.True(mob == null));
		}

		[Fact]
		public void ACryoCapsuleActivatedFromItsPanelGivesItsRewardOnceOpenedAndIsRemoved()
		{
			Player.NewGame();
			// With this seed the first door opens on a cryo capsule.
			RandomGenerator.SetSeed(9);
			Player.Run("click HeroItem0 OnLeftClick", "point Door[local] 0 8", "mouse 1", "frames 400", "point SpecialModule_CryoCapsule_CryoCapsule(Clone)[local]", "mouse 1", "frames 300");
			int heroes = Object.FindObjectsOfType<Hero>().Length;
			string log = Player.Run("click CryoCapsulePanel OnActivateButtonClick", "frames 60");
			Assert.Contains("Cryo capsule activation: Hero!", log);
			Assert.Equal(heroes + 1, Object.FindObjectsOfType<Hero>().Length);
			Assert.Empty(Object.FindObjectsOfType<CryoCapsule>());
		}

		[Fact]
		public void AModuleRefusedForWantOfASlotShowsItsErrorNotificationForItsDisplayTime()
		{
			Player.NewGame();
			Player.Run("key F4", "point Room_Sewer[StartRoom]/Template_Content/Floor", "mouse 0", "frames 150", "key F4", "point Room_Sewer[StartRoom]/Template_Content/Floor", "mouse 0", "frames 60");
			NotificationPanel panel = SingletonManager.Get<NotificationPanel>();
			NotificationData shown = panel.IsVisible ? panel.CurrentNotification : null;
			Player.Run("frames 120");
			Assert.Equal("No free slot for a minor module in this room.", shown.Message);
			Assert.Equal(NotificationType.Error, shown.MessageType);
			Assert.False(panel.IsVisible);
		}

		[Fact]
		public void ANewItemNotificationClickedOpensTheHeroStats()
		{
			Player.NewGame();
			// With this seed the first door opens on a chest, which the hero takes once in its room.
			RandomGenerator.SetSeed(25);
			Player.Run("click HeroItem0 OnLeftClick", "point Door[local] 0 8", "mouse 1", "frames 300", "click HeroItem0 OnLeftClick", "point Room_Sewer 0 16", "mouse 1", "frames 90");
			Assert.Contains("shown: HeroStatsPanel", Player.Run("press NotificationPanel/button", "frames 5"));
		}
	}
}
