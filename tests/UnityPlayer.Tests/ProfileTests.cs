using System;
using System.IO;
using Xunit;

namespace UnityPlayer.Tests
{
	public class ProfileTests
	{
		[Fact]
		public void ANewGameWritesTheAutosaveAndAGameOverAddsTheHighscore()
		{
			Player.MainMenu();
			DateTime start = DateTime.UtcNow;
			Player.NewGame();
			Assert.True(GameSave.HasSPAutoSaveFile());
			Assert.True(File.GetLastWriteTimeUtc(GameSave.GetSaveFilePath(GameSave.GetSPAutoSaveInfo().Key)) >= start);
			int highscores = UserProfile.Data.HighscoresSP.Count;
			// One hero left, fighting the mobs behind door after door, falls; the mobs then break the crystal.
			Player.Run("click HeroItem0 OnLeftClick", "click HeroItem0 OnHeroesButtonClick", "click HeroStatsPanel OnDismissButtonClick", "click RequesterPanel OnYesButtonClicked", "frames 5", "key BackQuote");
			GameOverPanel gameOver = SingletonManager.Get<GameOverPanel>();
			for (int frame = 0; frame < 6000 && !gameOver.IsVisible; frame += 30)
			{
				if (Hero.LocalPlayerActiveRecruitedHeroes.Count > 0 && DoorEvents.Next() != null && SingletonManager.Get<Dungeon>().CurrentGamePhase == GamePhase.Strategy)
				{
					DoorEvents.Open(DoorEvents.Next(), DoorEvents.Mobs);
				}
				Player.Run("frames 30");
			}
			Assert.True(gameOver.IsVisible);
			Assert.Equal(highscores + 1, UserProfile.Data.HighscoresSP.Count);
			// The autosave of a lost game is gone.
			Assert.False(GameSave.HasSPAutoSaveFile());
		}
	}
}
