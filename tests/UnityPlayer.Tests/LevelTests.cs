using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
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

		[Fact]
		public void TheCrystalCarriedToTheExitEndsTheLevelAndContinueStartsTheNextFloor()
		{
			Player.NewGame();
			Player.Run("key BackQuote", "frames 2");
			for (int door = 0; door < 6; door++)
			{
				Player.Run("point Door[local]", "mouse 1", "frames 300");
			}
			Player.Run("key BackQuote", "frames 2", "point SpecialModule_Crystal_MajorModule(Clone)[local]", "mouse 1", "frames 5", "click CrystalPanel OnUnplugButtonClicked", "frames 300", "point Room_Sewer -16 16", "mouse 1", "frames 400", "click CrystalLiftPanel OnExitToggleClick");
			Assert.Contains("shown: EndLevelPanel", LevelTests.FramesUntil("shown: EndLevelPanel", 900));
			Player.Run("click EndLevelPanel OnClickContinue", "frames 30", "click EndLevelPanel OnClickContinue", "frames 30", "click EndLevelPanel OnClickContinue");
			LevelTests.FramesUntil("Dungeon generation complete!", 600);
			Assert.Equal(2, SingletonManager.Get<Dungeon>().Level);
		}

		[Fact]
		public void HeroesKilledByTheMonstersEndTheGameAndContinueGoesBackOutOfTheGame()
		{
			Player.NewGame();
			Player.Run("key BackQuote", "point Door[local] -8 0", "mouse 1", "frames 400", "key BackQuote", "point Door[local] 0 -8", "mouse 1", "frames 400", "key BackQuote", "point Door[local] 0 8", "mouse 1", "frames 20", "key BackQuote", "point Door[local] 8 16", "mouse 1");
			Assert.Contains("shown: GameOverPanel", LevelTests.FramesUntil("shown: GameOverPanel", 3000));
			Player.Run("click GameOverPanel OnClickContinue", "frames 200");
			Assert.IsType<RuntimeState_OutGame>(Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.CurrentState);
		}
	}
}
