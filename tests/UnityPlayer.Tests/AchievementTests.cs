using Cyrotor;
using Xunit;

namespace UnityPlayer.Tests
{
	public class AchievementTests
	{
		[Fact]
		public void ADoorOpenedInPlayCountsTowardsTheOpenerAchievementAndUnlocksIt()
		{
			Player.NewGame();
			AchievementManagerDOTE achievements = SingletonManager.Get<AchievementManagerDOTE>();
			float doors = achievements.GetStatisticValue(StatisticName.DOORS_OPENED);
			Player.Run("click HeroItem0 OnLeftClick", "point Door[local] 0 -8", "mouse 1", "frames 400");
			Assert.Equal(doors + 1f, achievements.GetStatisticValue(StatisticName.DOORS_OPENED));
			Assert.True(achievements.GetAchievement(AchievementName.OPENER));
		}
	}
}
