/*
 * Static view for the out-of-game menus. On gaining focus it shows its screen, hides any
 * end-of-level, victory, game-over and game-selection panels and the ending, resets the time scale
 * and re-enables the main menu camera; on losing focus it only hides the screen. While focused and
 * with no movie showing, Update handles Escape: it closes the top popup menu unless a key-binding
 * field has focus, and with a gamepad or in the main menu selection category it opens the quit
 * dialogue.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class OutGameView : View
{
	public OutGameView()
	{
		base.Static = true;
	}

	public override void Focus(bool focused)
	{
		base.Focus(focused);
		IGuiService service = Services.GetService<IGuiService>();
		if (focused)
		{
			if (service != null)
			{
				service.Show(this.screenName, new object[0]);
			}
			EndLevelPanel endLevelPanel = SingletonManager.Get<EndLevelPanel>(false);
			if (endLevelPanel != null)
			{
				endLevelPanel.Hide(true);
			}
			VictoryPanel victoryPanel = SingletonManager.Get<VictoryPanel>(false);
			if (victoryPanel != null)
			{
				victoryPanel.Hide(true);
			}
			GameOverPanel gameOverPanel = SingletonManager.Get<GameOverPanel>(false);
			if (gameOverPanel != null)
			{
				gameOverPanel.Hide(true);
			}
			GameSelectionPanel gameSelectionPanel = SingletonManager.Get<GameSelectionPanel>(false);
			if (gameSelectionPanel != null)
			{
				gameSelectionPanel.Hide(true);
			}
			Ending ending = SingletonManager.Get<Ending>(true);
			if (ending != null)
			{
				ending.Hide();
			}
			// Resets speed to normal so a paused or slowed game does not carry over into the
			// menus.
			Time.timeScale = 1f;
			MainMenuCamera mainMenuCamera = SingletonManager.Get<MainMenuCamera>(true);
			mainMenuCamera.GetComponent<Camera>().enabled = true;
		}
		else if (service != null)
		{
			service.Hide(this.screenName);
		}
	}

	private void Update()
	{
		if (!base.IsFocused)
		{
			return;
		}
		if (this.moviePanel == null)
		{
			this.moviePanel = SingletonManager.Get<MoviePanel>(false);
		}
		// Input is ignored while no movie panel exists or while it is visible, so Escape cannot
		// act during a movie.
		if (this.moviePanel != null && !this.moviePanel.AgeTransform.Visible)
		{
			if (this.inputManager == null)
			{
				this.inputManager = Services.GetService<IInputService>();
			}
			if (this.inputManager.KeyboardShortcutEnabled)
			{
				// Skipped while a key-binding text field has focus, so Escape can be captured as a
				// binding.
				if (PopupMenuPanel.GetTopPopupMenuPanel() != null && (AgeManager.Instance.FocusedControl == null || !(AgeManager.Instance.FocusedControl is KeyBindingTextField)) && this.inputManager.GetControlDown(Control.Esc))
				{
					PopupMenuPanel.CloseTopPopupMenuPanelForEscapeBehavior();
				}
				if (this.selectableManager == null)
				{
					this.selectableManager = SingletonManager.Get<SelectableManager>(true);
				}
				if (this.inputManager.CurrentControlScheme == ControlScheme.Gamepad || (this.selectableManager != null && this.selectableManager.CurrentCategory.Category == SelectionCategory.MainMenu))
				{
					if (this.inputManager.GetControlDown(Control.Esc))
					{
						SingletonManager.Get<MainMenuPanel>(true).DisplayGameQuitDialogue();
					}
				}
			}
		}
	}

	[SerializeField]
	private string screenName;

	private IInputService inputManager;

	private MoviePanel moviePanel;

	private Album album;

	private SelectableManager selectableManager;
}
