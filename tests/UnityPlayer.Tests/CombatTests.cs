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
	}
}
