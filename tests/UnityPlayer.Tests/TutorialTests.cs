using Cyrotor.Unity.Framework;
using Xunit;

namespace UnityPlayer.Tests
{
	public class TutorialTests
	{
		[Fact]
		public void TheTutorialStepsAdvanceWithADoorOpenedARoomPoweredAndAModuleBuilt()
		{
			Player.NewGame();
			TutorialStepConfig[] steps = Databases.GetDatabase<TutorialStepConfig>().GetValues();
			Player.Run("key Escape", "click GameMenuPanel OnTutorialButtonClick", "frames 5");
			TutorialTests.AssertStep(steps[0]);
			Player.Run("click TutorialInteractivePanel OnNextButtonClick");
			TutorialTests.AssertStep(steps[1]);
			Player.Run("click HeroItem0 OnLeftClick");
			Room room = DoorEvents.Open(DoorEvents.Next(), DoorEvents.Nothing);
			TutorialTests.AssertStep(steps[2]);
			DoorEvents.Point(room);
			Player.Run("mouse 2");
			TutorialTests.AssertStep(steps[3]);
			Player.Run("key F4", "point Room_Sewer[StartRoom]/Template_Content/Floor", "mouse 0", "frames 150");
			// The last step done, the tutorial is over.
			Assert.False(TutorialManager.IsEnable);
			Assert.False(SingletonManager.Get<TutorialInteractivePanel>().IsVisible);
		}

		// The tutorial panel shows the step's text.
		private static void AssertStep(TutorialStepConfig step)
		{
			Assert.Contains("text: \"" + AgeLocalizer.Instance.LocalizeString(step.Text) + "\"", Player.Run("dump TutorialInteractivePanel"));
		}
	}
}
