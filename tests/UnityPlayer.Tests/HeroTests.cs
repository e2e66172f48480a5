using System.Collections.Generic;
using Cyrotor;
using UnityEngine;
using Xunit;

namespace UnityPlayer.Tests
{
	public class HeroTests
	{
		[Fact]
		public void AHeroLevellingUpPaysTheFoodCostAndGainsTheLevelsModifiers()
		{
			Player.NewGame();
			Player.Run("click HeroItem0 OnLeftClick", "click HeroItem0 OnHeroesButtonClick");
			Hero hero = Hero.SelectedHeroes[0];
			int level = hero.Level;
			float food = global::Player.LocalPlayer.FoodStock - hero.GetNextLevelConfig().FoodCost;
			Dictionary<StaticString, float> modifiers = hero.GetLevelUpModifiers();
			Dictionary<StaticString, float> values = new Dictionary<StaticString, float>();
			foreach (KeyValuePair<StaticString, float> modifier in modifiers)
			{
				values[modifier.Key] = hero.GetSimPropertyValue(modifier.Key) + modifier.Value;
			}
			Assert.DoesNotContain("Error:", Player.Run("click HeroStatsPanel OnLevelUpButtonClick", "frames 5"));
			Assert.Equal(level + 1, hero.Level);
			Assert.Equal(food, global::Player.LocalPlayer.FoodStock);
			Assert.NotEmpty(values);
			foreach (KeyValuePair<StaticString, float> value in values)
			{
				Assert.Equal(value.Value, hero.GetSimPropertyValue(value.Key));
			}
		}

		[Fact]
		public void ASelectedHeroOrderedToARoomWalksThereAndChangesRoom()
		{
			Player.NewGame();
			Door door = Door.OpenableDoors.Find(candidate => candidate.Room1.IsVisible != candidate.Room2.IsVisible);
			Room room = door.Room1.IsVisible ? door.Room2 : door.Room1;
			door.OpenForCrystalPhase(door.Room1.IsVisible ? door.Room1 : door.Room2);
			Player.Run("click HeroItem1 OnLeftClick", "frames 10");
			Hero hero = Hero.SelectedHeroes[0];
			Assert.NotSame(room, hero.RoomElement.ParentRoom);
			Player.PointAt(room.GetComponent<Collider>());
			Player.Run("mouse 1", "frames 300");
			Assert.Same(room, hero.RoomElement.ParentRoom);
			Assert.True(Vector3.Distance(room.CenterPosition, hero.transform.position) < 3f);
		}

		[Fact]
		public void TheSelectAllKeySelectsEveryHeroAndAHeroItemClickedSelectsOnlyItsHero()
		{
			Player.NewGame();
			Player.Run("key BackQuote");
			Assert.Equal(2, Hero.SelectedHeroes.Count);
			// A new game's heroes start with their full health, their first level's skills counted (the Guard is Tough).
			Assert.All(Hero.SelectedHeroes, hero => Assert.Equal(hero.HealthCpnt.GetMaxHealth(), hero.HealthCpnt.GetHealth()));
			Player.Run("click HeroItem1 OnLeftClick");
			Assert.Single(Hero.SelectedHeroes);
			Assert.Equal("HeroItem1", SingletonManager.Get<HeroListPanel>().GetHeroItem(Hero.SelectedHeroes[0]).name);
		}

		[Fact]
		public void TheFirstSkillKeyActivatesTheSelectedHerosActiveSkill()
		{
			Hero hero = HeroTests.HeroWithAnActiveSkill();
			ActiveSkill skill = hero.FilteredActiveSkills[0];
			Assert.Contains("skill " + skill.Config.Name + " activated", Player.Run("key Z"));
			Assert.True(skill.IsActivated);
		}

		[Fact]
		public void TheBivouacKeyEndsAUsedSkillsCooldownForItsScienceCost()
		{
			Hero hero = HeroTests.HeroWithAnActiveSkill();
			ActiveSkill skill = hero.FilteredActiveSkills[0];
			Player.Run("key Z", "frames 310");
			Assert.True(skill.GetRemainingTurns() > 0);
			float science = global::Player.LocalPlayer.ScienceStock - hero.GetRestScienceCost();
			Player.Run("key B");
			Assert.Equal(0, skill.GetRemainingTurns());
			Assert.Equal(science, global::Player.LocalPlayer.ScienceStock);
		}

		// The first hero selected alone, levelled up if it has no active skill yet, its skill ready.
		private static Hero HeroWithAnActiveSkill()
		{
			Player.NewGame();
			Player.Run("click HeroItem0 OnLeftClick");
			if (Hero.SelectedHeroes[0].FilteredActiveSkills.Count == 0)
			{
				Player.Run("click HeroItem0 OnHeroesButtonClick", "click HeroStatsPanel OnLevelUpButtonClick", "frames 5", "click HeroItem0 OnHeroesButtonClick");
			}
			Player.Run("frames 310");
			if (!Hero.SelectedHeroes[0].FilteredActiveSkills[0].CanBeActivated())
			{
				Player.Run("key B");
			}
			return Hero.SelectedHeroes[0];
		}
	}
}
