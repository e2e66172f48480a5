using Xunit;

namespace UnityPlayer.Tests
{
	public class HeroCareTests
	{
		// Runs frames until the fight is over, at most the given count.
		private static void UntilStrategy(int frames)
		{
			Dungeon dungeon = SingletonManager.Get<Dungeon>();
			for (int frame = 0; frame < frames && dungeon.CurrentGamePhase != GamePhase.Strategy; frame += 10)
			{
				Player.Run("frames 10");
			}
		}

		// Every hero fights the mobs found behind the second door (the first room opened never holds any).
		private static void Fight()
		{
			Player.Run("key BackQuote");
			DoorEvents.Open(DoorEvents.Next(), DoorEvents.Nothing);
			DoorEvents.Open(DoorEvents.Next(), DoorEvents.Mobs);
		}

		[Fact]
		public void ADismissIsRefusedDuringAFightAndGivesItsFoodBackAfterIt()
		{
			Player.NewGame();
			HeroCareTests.Fight();
			Hero hero = Hero.LocalPlayerActiveRecruitedHeroes[1];
			float food = global::Player.LocalPlayer.FoodStock;
			Assert.Equal(GamePhase.Action, SingletonManager.Get<Dungeon>().CurrentGamePhase);
			Player.Run("click HeroItem1 OnLeftClick", "click HeroItem1 OnHeroesButtonClick", "click HeroStatsPanel OnDismissButtonClick", "frames 5");
			Assert.False(SingletonManager.Get<RequesterPanel>().IsVisible);
			Assert.Contains(hero, Hero.LocalPlayerActiveRecruitedHeroes);
			HeroCareTests.UntilStrategy(900);
			Player.Run("click HeroStatsPanel OnDismissButtonClick", "click RequesterPanel OnYesButtonClicked", "frames 5");
			Assert.DoesNotContain(hero, Hero.LocalPlayerActiveRecruitedHeroes);
			Assert.Equal(food + hero.Level * hero.Level + GameConfig.GetGameConfig().DismissingFoodCoef, global::Player.LocalPlayer.FoodStock);
		}

		[Fact]
		public void AWoundedHeroIsHealedForItsFoodCost()
		{
			Player.NewGame();
			HeroCareTests.Fight();
			HeroCareTests.UntilStrategy(900);
			Hero hero = Hero.LocalPlayerActiveRecruitedHeroes.Find(candidate => !candidate.HealthCpnt.IsFullLive());
			Player.Run("click " + SingletonManager.Get<HeroListPanel>().GetHeroItem(hero).name + " OnLeftClick");
			float food = global::Player.LocalPlayer.FoodStock - hero.GetHealFoodCost();
			float health = System.Math.Min(hero.HealthCpnt.GetMaxHealth(), hero.HealthCpnt.GetHealth() + hero.HealthCpnt.GetMaxHealth() * GameConfig.GetGameConfig().HeroHealPct);
			Player.Run("key H");
			Assert.Equal(food, global::Player.LocalPlayer.FoodStock);
			// What it regenerates meanwhile aside.
			Assert.InRange(hero.HealthCpnt.GetHealth(), health, health + 1f);
		}
	}
}
