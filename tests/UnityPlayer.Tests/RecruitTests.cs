using System.Linq;
using UnityEngine;
using Xunit;

namespace UnityPlayer.Tests
{
	public class RecruitTests
	{
		[Fact]
		public void AHeroFoundBehindADoorIsIgnoredThenRecruitedForItsFoodCost()
		{
			Player.NewGame();
			Player.Run("click HeroItem0 OnLeftClick");
			DoorEvents.Open(DoorEvents.Next(), DoorEvents.Hero);
			Hero hero = Object.FindObjectsOfType<Hero>().First(candidate => !candidate.IsRecruited);
			float food = global::Player.LocalPlayer.FoodStock;
			Assert.True(SingletonManager.Get<HeroRecruitmentPanel>().IsVisible);
			Player.Run("click HeroRecruitmentPanel OnIgnoreButtonClick", "frames 30");
			Assert.False(hero.IsRecruited);
			Assert.Equal(food, global::Player.LocalPlayer.FoodStock);
			// Right-clicked, the hero asks again.
			DoorEvents.Point(hero);
			Player.Run("mouse 1", "frames 300");
			Assert.True(SingletonManager.Get<HeroRecruitmentPanel>().IsVisible);
			Player.Run("click HeroRecruitmentPanel OnRecruitButtonClick", "frames 30");
			Assert.True(hero.IsRecruited);
			Assert.Contains(hero, Hero.LocalPlayerActiveRecruitedHeroes);
			Assert.Equal(food - hero.GetHiringFoodCost(), global::Player.LocalPlayer.FoodStock);
		}
	}
}
