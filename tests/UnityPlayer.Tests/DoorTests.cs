using UnityEngine;
using Xunit;

namespace UnityPlayer.Tests
{
	public class DoorTests
	{
		[Fact]
		public void ADoorOpenedByAHeroOpensTheRoomBeyondAndIncrementsTheTurn()
		{
			Player.NewGame();
			Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
			Door door = Door.OpenableDoors.Find(candidate => candidate.Room1.IsVisible != candidate.Room2.IsVisible);
			Room room = door.Room1.IsVisible ? door.Room2 : door.Room1;
			int turn = dungeon.Turn;
			Player.Run("click HeroItem0 OnLeftClick");
			Player.PointAt(door.GetComponent<Collider>());
			Player.Run("mouse 1", "frames 300");
			Assert.Contains(room, dungeon.OpenedRooms);
			Assert.Equal(turn + 1, dungeon.Turn);
		}
	}
}
