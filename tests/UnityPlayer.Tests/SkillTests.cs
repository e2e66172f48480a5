using Xunit;

namespace UnityPlayer.Tests
{
	public class SkillTests
	{
		[Fact]
		public void AnActivatedRageRaisesItsHerosAttackPowerUntilItsDurationEnds()
		{
			Player.NewGame();
			Player.Run("click HeroItem0 OnLeftClick", "click HeroItem0 OnHeroesButtonClick", "click HeroStatsPanel OnLevelUpButtonClick", "frames 5", "click HeroItem0 OnHeroesButtonClick", "frames 310");
			Hero hero = Hero.SelectedHeroes[0];
			ActiveSkill rage = hero.FilteredActiveSkills.Find(skill => skill.Config.Name == "Skill_Rage");
			if (!rage.CanBeActivated())
			{
				Player.Run("key B");
			}
			float attackPower = hero.GetSimPropertyValue(SimulationProperties.AttackPower);
			Player.Run("key Z", "frames 1");
			Assert.True(rage.IsActivated);
			Assert.Equal(attackPower * 1.5f, hero.GetSimPropertyValue(SimulationProperties.AttackPower), 3);
			Player.Run("frames " + (int)(rage.Config.Duration * 30f + 30f));
			Assert.False(rage.IsActivated);
			Assert.Equal(attackPower, hero.GetSimPropertyValue(SimulationProperties.AttackPower), 3);
		}
	}
}
