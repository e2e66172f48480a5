using System.Linq;
using Xunit;

namespace UnityPlayer.Tests
{
	public class CombatTests
	{
		[Fact]
		public void AMobWaveSpawnedBehindADoorAttacksAndAHerosOrTheCrystalsHealthDrops()
		{
			Player.NewGame();
			Dungeon dungeon = SingletonManager.Get<Dungeon>();
			Player.Run("key BackQuote");
			// Waves come out of opened rooms left empty and unpowered; the first one opened never holds mobs.
			DoorEvents.Open(DoorEvents.Next(), DoorEvents.Nothing);
			DoorEvents.Open(DoorEvents.Next(), DoorEvents.Nothing);
			float health = Hero.LocalPlayerActiveRecruitedHeroes.Sum(hero => hero.HealthCpnt.GetHealth());
			float crystal = dungeon.GetCrystalHealth();
			DoorEvents.Open(DoorEvents.Next(), DoorEvents.Waves);
			Assert.NotEmpty(Mob.ActiveMobs);
			for (int frame = 0; frame < 900 && Hero.LocalPlayerActiveRecruitedHeroes.Sum(hero => hero.HealthCpnt.GetHealth()) >= health && dungeon.GetCrystalHealth() >= crystal; frame += 10)
			{
				Player.Run("frames 10");
			}
			Assert.True(Hero.LocalPlayerActiveRecruitedHeroes.Sum(hero => hero.HealthCpnt.GetHealth()) < health || dungeon.GetCrystalHealth() < crystal);
		}

		[Fact]
		public void ATurretInTheStartRoomKillsAMobOfAWaveThatComesInWhileTheHeroesAreAway()
		{
			Player.NewGame();
			Room room = SingletonManager.Get<Dungeon>().StartRoom;
			Player.Run("key F4", "point Room_Sewer[StartRoom]/Template_Content/Floor", "mouse 0", "frames 150", "key BackQuote");
			int kills = 0;
			room.MinorModules[0].GetComponent<Attacker>().OnTargetKilled += health => kills++;
			for (int i = 0; i < 3; i++)
			{
				DoorEvents.Open(DoorEvents.Next(), DoorEvents.Nothing);
			}
			// The wave goes for the crystal, in the turret's room, from a door the heroes open away from it.
			DoorEvents.Open(Door.OpenableDoors.Find(door => door.Room1.IsVisible != door.Room2.IsVisible && door.Room1 != room && door.Room2 != room && door.Room1.StaticRoomEvent == RoomEvent.None && door.Room2.StaticRoomEvent == RoomEvent.None), DoorEvents.Waves);
			for (int frame = 0; frame < 900 && kills == 0; frame += 10)
			{
				Player.Run("frames 10");
			}
			Assert.True(kills > 0);
		}
	}
}
