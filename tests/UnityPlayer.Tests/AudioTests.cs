using Cyrotor.Unity.Framework;
using Xunit;

namespace UnityPlayer.Tests
{
	public class AudioTests
	{
		private static string MasterVolumeShown()
		{
			Player.Run("click MainMenuPanel OnOptionsButtonClick", "frames 3");
			return SingletonManager.Get<OptionsPanel>().transform.FindChild("masterVolValue").GetComponent<AgePrimitiveLabel>().Text;
		}

		[Fact]
		public void AConfirmedVolumeIsKeptInTheRegistryAndReadBackAfterARestart()
		{
			Player.MainMenu();
			int before = int.Parse(AudioTests.MasterVolumeShown());
			int after = before >= 50 ? before - 30 : before + 30;
			Player.Run("press OptionsPanel/masterVolSlider " + (after - before), "click OptionsPanel OnConfirmButtonClick", "frames 3");

			// What the player's quit and next start do with the settings registry.
			Application.Registry.Export(Application.RegistryFilePath);
			Application.LoadRegistry();
			Assert.Equal(after / 100f, Application.Registry.GetValue<float>("Settings/Audio/MasterVolume"));
			Assert.Equal(after.ToString(), AudioTests.MasterVolumeShown());
			Player.Run("click OptionsPanel OnCancelButtonClick", "frames 3");
		}
	}
}
