using System.Linq;
using Cyrotor.Unity.Framework;
using Xunit;

namespace UnityPlayer.Tests
{
	public class LevelTests
	{
		// Runs frames until the game prints the text, at most the given count of frames; returns what it printed.
		private static string FramesUntil(string text, int frames)
		{
			string printed = string.Empty;
			for (int frame = 0; frame < frames && !printed.Contains(text); frame += 30)
			{
				printed += Player.Run("frames 30");
			}
			return printed;
		}

		// The heroes open the floor's doors, then go to the crystal and unplug it.
		private static void Unplug()
		{
			Player.Run("key BackQuote", "frames 2");
			for (int door = 0; door < 6; door++)
			{
				Player.Run("point Door[local]", "mouse 1", "frames 300");
			}
			Player.Run("key BackQuote", "frames 2", "point SpecialModule_Crystal_MajorModule(Clone)[local]", "mouse 1", "frames 5", "click CrystalPanel OnUnplugButtonClicked", "frames 300");
		}

		[Fact]
		public void TheCrystalCarriersDeathLosesTheGameButAnotherHerosDeathDoesNot()
		{
			Player.NewGame();
			LevelTests.Unplug();
			Hero carrier = Hero.LocalPlayerActiveRecruitedHeroes.Single(hero => hero.HasCrystal);
			Hero.LocalPlayerActiveRecruitedHeroes.First(hero => hero != carrier).HealthCpnt.Kill();
			Player.Run("frames 60");
			Assert.False(SingletonManager.Get<Dungeon>().IsLevelOver);
			carrier.HealthCpnt.Kill();
			Assert.Contains("shown: GameOverPanel", LevelTests.FramesUntil("shown: GameOverPanel", 900));
		}

		[Fact]
		public void TheCrystalCarriedToTheExitEndsTheLevelTheLiftTellsTheHeroesStoryAndContinueStartsTheNextFloor()
		{
			Player.NewGame();
			string[] heroes = Hero.LocalPlayerActiveRecruitedHeroes.Select(hero => (string)hero.Config.Name).ToArray();
			StoryDialogConfig story = Databases.GetDatabase<StoryDialogConfig>().GetValues().First(candidate => candidate.Heroes.All(heroes.Contains));
			LevelTests.Unplug();
			Player.Run("point Room_Sewer -16 16", "mouse 1");
			// The monsters that come after the unplug go for the hero who carries the crystal.
			Hero carrier = Hero.LocalPlayerActiveRecruitedHeroes.Single(hero => hero.HasCrystal);
			for (int frame = 0; frame < 1500 && !Mob.ActiveMobs.Any(mob => mob.AICpnt.CurrentTarget != null); frame += 30)
			{
				Player.Run("frames 30");
			}
			Assert.Contains(Mob.ActiveMobs, mob => mob.AICpnt.CurrentTarget != null && mob.AICpnt.CurrentTarget.gameObject == carrier.gameObject);
			Player.Run("click CrystalLiftPanel OnExitToggleClick");
			Assert.Contains("shown: EndLevelPanel", LevelTests.FramesUntil("shown: EndLevelPanel", 900));
			LevelTests.FramesUntil("shown: StoryDialogPanel", 300);
			Assert.Contains("text: \"" + AgeLocalizer.Instance.LocalizeString(story.Steps[0].Sentences[0].Text) + "\"", Player.Run("dump StoryDialogPanel"));
			Player.Run("click EndLevelPanel OnClickContinue", "frames 30", "click EndLevelPanel OnClickContinue", "frames 30", "click EndLevelPanel OnClickContinue");
			LevelTests.FramesUntil("Dungeon generation complete!", 600);
			Assert.Equal(2, SingletonManager.Get<Dungeon>().Level);
		}
	}
}
