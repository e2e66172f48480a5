using System.Globalization;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace UnityPlayer.Tests
{
	public class InputTests
	{
		[Fact]
		public void TheCameraMovesByItsHeldKeyAndByADragAndTheWheelTakesItToTheTacticalMapAndBack()
		{
			Player.NewGame();
			IGameCameraService camera = Services.GetService<IGameCameraService>();
			Vector3 start = camera.GetCamSupportPosition();
			Player.Run("hold D", "frames 15", "release D");
			Vector3 keyed = camera.GetCamSupportPosition();
			Assert.True(keyed.x < start.x);
			Player.Run("point CameraDragSupport", "hold Mouse0", "move 60 0", "release Mouse0", "move -60 0");
			Assert.True(camera.GetCamSupportPosition().x > keyed.x);
			Player.Run("wheel -1", "frames 30");
			Assert.True(camera.IsTacticalMapActive());
			Player.Run("wheel 1", "frames 30");
			Assert.False(camera.IsTacticalMapActive());
		}

		[Fact]
		public void WhileTheRoomPowerKeyIsHeldALeftClickPowersAnOpenedRoomThenUnpowersIt()
		{
			Player.NewGame();
			Door door = Door.OpenableDoors.Find(candidate => candidate.Room1.IsVisible != candidate.Room2.IsVisible);
			Room room = door.Room1.IsVisible ? door.Room2 : door.Room1;
			door.OpenForCrystalPhase(door.Room1.IsVisible ? door.Room1 : door.Room2);
			Vector3 at = room.transform.position;
			Player.Run("frames 30", string.Format(CultureInfo.InvariantCulture, "point {0} {1} {2}", room.name, at.x, at.z), "hold LeftAlt", "mouse 0");
			Assert.True(room.IsPowered);
			Player.Run("mouse 0", "release LeftAlt");
			Assert.False(room.IsPowered);
			Player.Run("mouse 0");
			Assert.False(room.IsPowered);
		}
	}
}
