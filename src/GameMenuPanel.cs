/*
 * Runs the in-game menu panel. Show pauses the game when pausing is allowed, disables the
 * GameControlManager, sets the menu toggle and enables or disables the save-quit and tutorial
 * buttons with matching tooltips. Hide undoes the pause, control and toggle changes, so the button
 * handlers that close the menu all go through Hide. Awake caches the services that Show and Hide
 * use, so it must run before either. Going back to the main menu first asks for confirmation
 * through RequesterPanel and acts only in the callback.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GameMenuPanel : GuiPanel
{
	[SerializeField]
	private AgeControlToggle gameMenuToggle;

	[SerializeField]
	private AgeControlButton saveQuitButton;

	[SerializeField]
	private AgeControlButton tutorialButton;

	[SerializeField]
	private AgePrimitiveLabel xboxCurrentUserLabel;

	[SerializeField]
	private AgeTooltip switchUserTooltip;

	private GameControlManager gameControlManager;

	private IGameControlService gameControlService;

	private IInputService inputService;

	protected override void Awake()
	{
		base.Awake();
		gameControlService = Services.GetService<IGameControlService>();
		inputService = Services.GetService<IInputService>();
		// Show and Hide dereference this cast, so they rely on the service really being a
		// GameControlManager.
		gameControlManager = gameControlService as GameControlManager;
	}

	public void OnResumeButtonClick(GameObject gameObject)
	{
		Hide();
	}

	public void OnSaveQuitButtonClick(GameObject gameObject)
	{
		Dungeon dungeon = SingletonManager.Get<Dungeon>();
		dungeon.SaveAndQuit();
		Hide();
	}

	public void OnOptionsButtonClick(GameObject gameObject)
	{
		SingletonManager.Get<OptionsPanel>().Show();
	}

	public void OnTutorialButtonClick(GameObject gameObject)
	{
		SingletonManager.Get<TutorialManager>().TriggerTutorial();
		Hide();
	}

	public void OnControlsButtonClick(GameObject gameObject)
	{
		SingletonManager.Get<ShortcutsPanel>().Show();
	}

	public void OnMainMenuButtonClick(GameObject gameObject)
	{
		SingletonManager.Get<RequesterPanel>().Display("%GoToMainMenuConfirm", OnMainMenuConfirmResult);
	}

	public void OnAlbumButtonClick(GameObject gameObject)
	{
		SingletonManager.Get<Album>().Focus(true, 0);
	}

	public override void Show(params object[] parameters)
	{
		if (gameControlService.CanPauseGame(null))
		{
			// The second argument is true only when the current control scheme is XBox360.
			gameControlService.SetGamePause(true, inputService.CurrentControlScheme ==  ControlScheme.XBox360);
		}
		// Stays disabled while the menu is open; Hide turns it back on.
		gameControlManager.enabled = false;
		if (gameMenuToggle != null)
		{
			gameMenuToggle.State = true;
		}
		if (saveQuitButton != null)
		{
			// CanSaveDungeon fills this list with reasons when saving is refused, and the first
			// localized message becomes the disabled button's tooltip.
			List<GuiError> list = new List<GuiError>();
			Dungeon dungeon = SingletonManager.Get<Dungeon>();
			if (dungeon.CanSaveDungeon(list))
			{
				saveQuitButton.AgeTransform.Enable = true;
				saveQuitButton.GetComponent<AgeTooltip>().Content = "%SaveQuitOKTooltip";
			}
			else
			{
				saveQuitButton.AgeTransform.Enable = false;
				saveQuitButton.GetComponent<AgeTooltip>().Content = GuiError.FirstLocalizedMessage(list, "Tooltip");
			}
		}
		GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>();
		if (gameNetworkManager.IsMultiplayerSession())
		{
			// The tutorial button is refused in multiplayer sessions and enabled otherwise, with a
			// tooltip for each case.
			tutorialButton.AgeTransform.Enable = false;
			tutorialButton.AgeTransform.AgeTooltip.Content = "%TutorialForbiddenInMultiplayerTooltip";
		}
		else
		{
			tutorialButton.AgeTransform.Enable = true;
			tutorialButton.AgeTransform.AgeTooltip.Content = "%TutorialTooltip";
		}
		base.Show(parameters);
	}

	public override void Hide(bool instant = false)
	{
		// Unpauses even when Show skipped pausing because CanPauseGame returned false.
		gameControlService.SetGamePause(false);
		gameControlManager.enabled = true;
		if (gameMenuToggle != null)
		{
			gameMenuToggle.State = false;
		}
		base.Hide(instant);
	}

	public void OnEscapeBehavior()
	{
		// Under the XBox360 scheme, escape closes the HeroPanel and leaves this menu open.
		if (inputService.CurrentControlScheme == ControlScheme.XBox360)
		{
			SingletonManager.Get<HeroPanel>().Hide();
		}
		else
		{
			Hide();
		}
	}

	private void OnMainMenuConfirmResult(RequesterPanel.Result result)
	{
		if (result == RequesterPanel.Result.Yes)
		{
			// Hides first so pause and control state are restored before leaving for the main
			// menu.
			Hide();
			gameControlService.GoBackToMainMenu(true);
		}
	}
}
