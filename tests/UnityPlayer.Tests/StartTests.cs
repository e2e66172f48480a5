using Xunit;

namespace UnityPlayer.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheGameStartsToItsMainMenu()
		{
			string log = Player.Log;
			Assert.Contains("RuntimeState_OutGame", log);
			Assert.Contains("shown: MainMenuPanel", log);
			Assert.Contains("continueButton", Player.Run("dump MainMenuPanel"));
		}
	}
}
