using Xunit;

namespace UnityPlayer.Tests
{
	public class EventTests
	{
		[Fact]
		public void TheSteleFoundBehindTheFirstDoorOpensItsPanelWhenClickedAndCountsDownADoorOpened()
		{
			Player.NewGame();
			Player.Run("click HeroItem0 OnLeftClick", "point Door[local] 0 -8", "mouse 1", "frames 400");
			Assert.Contains("shown: StelePanel", Player.Run("point SpecialModule_Stele_Stele(Clone)[local]", "mouse 1", "frames 300"));
			// Each door opened counts a turn down on the stele's timer.
			float turns = UnityEngine.Object.FindObjectsOfType<Stele>()[0].HealthCpnt.GetHealth();
			Player.Run("key BackQuote");
			DoorEvents.Open(DoorEvents.Next(), DoorEvents.Nothing);
			Assert.Contains("text: \"" + (turns - 1) + " ", Player.Run("dump SteleTimer(Clone)"));
		}

		[Fact]
		public void TheDustFactoryFoundBehindTheFirstDoorIsActivatedFromItsPanel()
		{
			Player.NewGame();
			Player.Run("click HeroItem0 OnLeftClick", "point Door[local] 0 8", "mouse 1", "frames 400");
			Assert.Contains("shown: DustFactoryPanel", Player.Run("point SpecialModule_DustFactory_DustFactory(Clone)[local]", "mouse 1", "frames 300"));
			Assert.Contains("Dust factory activation", Player.Run("click DustFactoryPanel OnActivateButtonClick", "frames 30"));
		}
	}
}
