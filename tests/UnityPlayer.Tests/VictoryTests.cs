using System.Globalization;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using Xunit;

namespace UnityPlayer.Tests
{
	public class VictoryTests
	{
		private static string At(Vector3 position)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1}", position.x, position.z);
		}

		// Opens doors until the exit shows, carries the crystal to it and takes the lift; true once the lift's panel shows.
		private static bool PlayFloor()
		{
			Dungeon dungeon = SingletonManager.Get<Dungeon>();
			while (dungeon.ExitRoom == null || !dungeon.ExitRoom.IsFullyOpened)
			{
				Player.Run("key BackQuote", "frames 2", "point Door[local] " + VictoryTests.At(Door.OpenableDoors[0].transform.position), "mouse 1", "frames 400");
			}
			string log = Player.Run("key BackQuote", "frames 2", "point SpecialModule_Crystal_MajorModule(Clone)[local]", "mouse 1", "frames 5", "click CrystalPanel OnUnplugButtonClicked", "frames 300", "point Room_Sewer " + VictoryTests.At(dungeon.ExitRoom.CenterPosition), "mouse 1", "frames 400", "click CrystalLiftPanel OnExitToggleClick");
			for (int frame = 0; frame < 1500 && !log.Contains("shown: EndLevelPanel"); frame += 30)
			{
				log += Player.Run("frames 30");
			}
			return log.Contains("shown: EndLevelPanel");
		}

		[Fact]
		public void TheLiftOfTheLastFloorShowsTheEndingThenTheVictoryWhichGoesToTheMainMenuAndTheJournal()
		{
			Player.NewGame();
			string log = string.Empty;
			for (int floor = 1; floor <= SingletonManager.Get<Dungeon>().ShipConfig.LevelCount; floor++)
			{
				Assert.Equal(floor, SingletonManager.Get<Dungeon>().Level);
				Assert.True(VictoryTests.PlayFloor());
				for (int click = 0; click < 5 && SingletonManager.Get<EndLevelPanel>().IsVisible; click++)
				{
					log = Player.Run("click EndLevelPanel OnClickContinue", "frames 30");
				}
				for (int frame = 0; frame < 1500 && !log.Contains("Dungeon generation complete!") && !log.Contains("shown: EndingPanel"); frame += 30)
				{
					log += Player.Run("frames 30");
				}
				if (log.Contains("shown: EndingPanel"))
				{
					Assert.Contains("shown: VictoryPanel", Player.Run("frames 5", "key Space", "frames 5"));
				}
				Player.Run("frames 300");
			}
			Assert.Contains("shown: EndingPanel", log);
			Assert.True(SingletonManager.Get<VictoryPanel>().IsVisible);

			Assert.Contains("shown: JournalPanel", Player.Run("click VictoryPanel OnClick", "frames 200"));
			Assert.IsType<RuntimeState_OutGame>(Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.CurrentState);
			HighscoreData latest = UserProfile.Data.HighscoresSP.OrderBy(highscore => highscore.Time).Last();
			Assert.True(latest.Victory);
			Assert.Equal(3, latest.Floor);
			Player.Run("click JournalPanel OnCloseButtonClick");
		}
	}
}
