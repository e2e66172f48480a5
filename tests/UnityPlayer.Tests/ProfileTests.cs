using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Xunit;

namespace UnityPlayer.Tests
{
	public class ProfileTests
	{
		// The scores the journal's table shows.
		private static string[] ShownScores()
		{
			return SingletonManager.Get<HighscoresPanel>().GetComponentsInChildren<HighscoreItem>().Where(item => item.GetComponent<AgeTransform>().Visible).Select(item => item.transform.FindChild("scoreLabel").GetComponent<AgePrimitiveLabel>().Text.Trim()).ToArray();
		}

		[Fact]
		public void ANewGameWritesTheAutosaveAndAGameOverAddsItsHighScoreWhichTheJournalListsInTheSameRun()
		{
			DateTime start = DateTime.UtcNow;
			Player.NewGame();
			Assert.True(GameSave.HasSPAutoSaveFile());
			Assert.True(File.GetLastWriteTimeUtc(GameSave.GetSaveFilePath(GameSave.GetSPAutoSaveInfo().Key)) >= start);
			int highscores = UserProfile.Data.HighscoresSP.Count;
			float doors = SingletonManager.Get<AchievementManagerDOTE>().GetStatisticValue(StatisticName.DOORS_OPENED);
			// The crystal destroyed ends the game.
			string log = Player.Run("key BackQuote", "point Door[local] -8 0", "mouse 1", "frames 400");
			UnityEngine.Object.FindObjectsOfType<MajorModule>().First(module => module.IsCrystal).HealthCpnt.Kill();
			for (int frame = 0; frame < 3000 && !log.Contains("shown: GameOverPanel"); frame += 30)
			{
				log += Player.Run("frames 30");
			}
			string score = Regex.Match(log, "New high score: (\\d+)").Groups[1].Value;
			Assert.NotEqual(string.Empty, score);
			Assert.Equal(highscores + 1, UserProfile.Data.HighscoresSP.Count);
			// The autosave of a lost game is gone.
			Assert.False(GameSave.HasSPAutoSaveFile());

			Assert.Contains("shown: JournalPanel", Player.Run("click GameOverPanel OnClickContinue", "frames 200"));
			Assert.IsType<RuntimeState_OutGame>(Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.CurrentState);
			Assert.Contains(score, ProfileTests.ShownScores());
			// Its statistics count the doors the heroes opened in this game.
			UnityEngine.Transform doorsLine = SingletonManager.Get<StatsPanel>().GetComponentsInChildren<StatItem>().Select(item => item.transform).First(item => item.FindChild("statNameLabel").GetComponent<AgePrimitiveLabel>().Text == "Doors opened");
			Assert.Equal((doors + Regex.Matches(log, "Door opening \\(opener=Hero").Count).ToString(), doorsLine.FindChild("statValueLabel").GetComponent<AgePrimitiveLabel>().Text);
			Assert.Contains("shown: HighscoresPanel", Player.Run("click JournalPanel OnCloseButtonClick", "frames 10", "click MainMenuPanel OnJournalButtonClick", "frames 10"));
			Assert.Contains(score, ProfileTests.ShownScores());
			Player.Run("click JournalPanel OnCloseButtonClick");
		}
	}
}
