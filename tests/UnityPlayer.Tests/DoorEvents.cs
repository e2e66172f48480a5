using System.Globalization;
using UnityEngine;

namespace UnityPlayer.Tests
{
	// Doors for the tests that need a given event behind them: the game draws a door's events from its random generator as the door opens,
	// so the generator is set to a seed that draws the event (seeds read at the doors of a new game; the first room opened never holds mobs).
	public static class DoorEvents
	{
		public const int Item = 1;
		public const int Nothing = 4;
		public const int Mobs = 10;
		public const int Waves = 3;
		public const int Hero = 13;
		public const int Merchant = 17;

		// The first door from an opened room to a closed one that holds no event of its own (not the artifact's, not the exit's).
		public static Door Next()
		{
			return Door.OpenableDoors.Find(door => door.Room1.IsVisible != door.Room2.IsVisible && door.Room1.StaticRoomEvent == RoomEvent.None && door.Room2.StaticRoomEvent == RoomEvent.None);
		}

		// The typed point command at the object: of the running objects of its name, the one nearest to its floor position.
		public static void Point(Component target)
		{
			Player.Run(string.Format(CultureInfo.InvariantCulture, "point {0} {1} {2}", target.name, target.transform.position.x, target.transform.position.z));
		}

		// The selected heroes open the door, the event drawn from the seed; returns the room behind it once its events are over (the door is gone then).
		public static Room Open(Door door, int seed)
		{
			Room room = door.Room1.IsVisible ? door.Room2 : door.Room1;
			RandomGenerator.SetSeed(seed);
			DoorEvents.Point(door);
			Player.Run("mouse 1");
			for (int frame = 0; frame < 900 && door != null; frame += 10)
			{
				Player.Run("frames 10");
			}
			return room;
		}
	}
}
