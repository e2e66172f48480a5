using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Xunit;

namespace UnityPlayer.Tests
{
	public class MenuTests
	{
		[Fact]
		public void AConfirmedGraphicsOptionIsSavedInTheRegistry()
		{
			Player.MainMenu();
			bool vSync = Application.Registry.GetValue<bool>("Settings/Video/VSync");
			Player.Run("click MainMenuPanel OnOptionsButtonClick", "frames 3", "press OptionsPanel/vSyncToggle", "click OptionsPanel OnConfirmButtonClick", "frames 3");
			Assert.Equal(!vSync, Application.Registry.GetValue<bool>("Settings/Video/VSync"));
		}

		[Fact]
		public void AKeyTypedIntoAControlsBindingIsSavedInTheRegistry()
		{
			Player.MainMenu();
			Player.Run("click MainMenuPanel OnOptionsButtonClick", "frames 3", "press ControlBinding4/Binding0", "key H", "click RequesterPanel OnYesButtonClicked", "click OptionsPanel OnConfirmButtonClick", "frames 3");
			Assert.Equal("H", Application.Registry.GetValue<string>("Settings/Controls/Keyboard/Default/Bivouac"));
			Player.Run("click MainMenuPanel OnOptionsButtonClick", "frames 3", "click OptionsPanel OnResetButtonClick", "click RequesterPanel OnYesButtonClicked", "click OptionsPanel OnConfirmButtonClick", "frames 3");
		}

		[Fact]
		public void CreatingAMultiplayerGameOpensItsLobbyAndCancellingLeavesIt()
		{
			Player.MainMenu();
			Player.Run("click MainMenuPanel OnMultiplayerCreateButtonClick", "frames 90");
			Assert.IsType<RuntimeState_Lobby>(Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.CurrentState);
			Assert.True(SingletonManager.Get<GameSelectionPanel>().IsVisible);
			Player.Run("click GameSelectionPanel OnCancelButtonClick", "click RequesterPanel OnYesButtonClicked", "frames 60");
			Assert.IsType<RuntimeState_OutGame>(Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.CurrentState);
		}

		[Fact]
		public void AMessageTypedInTheLobbyChatComesBackIntoItsLinesAndGivesTheKeysBackToTheGame()
		{
			Player.MainMenu();
			Player.Run("click MainMenuPanel OnMultiplayerCreateButtonClick", "frames 90", "press ChatPanelLobby/InputTextField", "key H", "key I", "key Return", "frames 5");
			string lines = Player.Run("dump ChatPanelLobby");
			bool keyboardShortcuts = Services.GetService<IInputService>().KeyboardShortcutEnabled;
			Player.Run("click GameSelectionPanel OnCancelButtonClick", "click RequesterPanel OnYesButtonClicked", "frames 60");
			Assert.Contains("Player > hi", lines);
			Assert.True(keyboardShortcuts);
		}

		[Fact]
		public void TheAlbumOpensOnItsFirstPageAndTurnsToTheNext()
		{
			Player.MainMenu();
			UnityEngine.Transform pages = SingletonManager.Get<Album>().transform.FindChild("pageContainer");
			Player.Run("click MainMenuPanel OnAlbumButtonClick");
			bool opened = pages.GetChild(0).gameObject.activeSelf;
			Player.Run("click AlbumPanel NextPage");
			bool first = pages.GetChild(0).gameObject.activeSelf;
			bool second = pages.GetChild(1).gameObject.activeSelf;
			Player.Run("click AlbumPanel OnExitButtonCB");
			Assert.True(opened);
			Assert.False(first);
			Assert.True(second);
		}

		[Fact]
		public void TheCreditsShowAndTheirQuitButtonHidesThem()
		{
			Player.MainMenu();
			Assert.Contains("shown: CreditsPanel", Player.Run("click MainMenuPanel OnCreditsButtonClick"));
			Assert.Contains("hidden: CreditsPanel", Player.Run("click CreditsPanel OnQuitButtonClick"));
		}

		[Fact]
		public void ConfirmingQuitInTheMainMenuStopsThePlayer()
		{
			// Quitting ends a player for good, so this test starts a player of its own.
			string log = Player.Alone(Player.NewUserDirectory(), string.Empty, "frames 60", "click MainMenuPanel OnQuitButtonClick", "dump RequesterPanel", "click RequesterPanel OnYesButtonClicked", "frames 1", "dump MainMenuPanel");
			// The requester asks with a text, not with its localisation key.
			Assert.Matches("messageLabel \\[AgePrimitiveLabel\\] text: \"[^%\"]", log);
			Assert.Contains("> frames 1", log);
			Assert.DoesNotContain("> dump MainMenuPanel", log);
		}
	}
}
