/*
 * System menu tab whose button handlers open the album, controls overview or options, start the
 * tutorial, save and quit, or ask before returning to the main menu. RefreshContent recenters the
 * button frame and enables the save-and-quit and tutorial buttons from dungeon and session state,
 * with a tooltip giving the reason; Show runs it every time the tab opens.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
using GameUI.Scripts;

public class TabSystemPanel : TabBasePanel
{
	[SerializeField]
	private AgeTransform buttonsFrame;

	[SerializeField]
	private AgeControlButton saveQuitButton;

	[SerializeField]
	private AgeControlButton tutorialButton;

	[SerializeField]
	private AgePrimitiveLabel xboxCurrentUserLabel;

	[SerializeField]
	private AgeTooltip switchUserTooltip;

	private IGameControlService gameControlService;

	private SelectableManager selectableManager;

	protected override void Awake()
	{
		base.Awake();
		this.gameControlService = Services.GetService<IGameControlService>();
		this.selectableManager = SingletonManager.Get<SelectableManager>(true);
	}

	public void OnAlbumButtonClick(GameObject gameObject)
	{
		SingletonManager.Get<Album>(true).Focus(true, 0);
	}

	public void OnControlsOverviewButtonClick(GameObject gameObject)
	{
		SingletonManager.Get<ControlsOverviewPanel>(true).Show(new object[0]);
	}

	/// <summary>
	/// Only asks for confirmation; OnMainMenuConfirmResult acts on the answer.
	/// </summary>
	public void OnMainMenuButtonClick(GameObject gameObject)
	{
		SingletonManager.Get<RequesterPanel>(true).Display("%GoToMainMenuConfirm", new RequesterPanel.ResultEventHandler(this.OnMainMenuConfirmResult), RequesterPanel.ButtonsMode.YesNo, "%RequesterPanelTitle", -1f, true);
	}

	public void OnOptionsButtonClick(GameObject gameObject)
	{
		SingletonManager.Get<OptionsPanel>(true).Show(new object[0]);
	}

	public void OnSaveQuitButtonClick(GameObject gameObject)
	{
		Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
		dungeon.SaveAndQuit();
	}

	/// <summary>
	/// Triggers the tutorial, changes the hero stats panel display through the game control
	/// service, and moves selection to the RoomForMove category.
	/// </summary>
	public void OnTutorialButtonClick(GameObject gameObject)
	{
		SingletonManager.Get<TutorialManager>(true).TriggerTutorial(0f);
		this.gameControlService.SetHeroStatsPanelDisplay(false, true, true);
		this.selectableManager.SetCategory(SelectionCategory.RoomForMove, -1, false);
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// Height is reset so ArrangeChildren sizes the frame to its buttons.
		this.buttonsFrame.Height = 0f;
		this.buttonsFrame.ArrangeChildren();
		// Shifts the frame up by half its height to center it vertically; a 200-pixel frame gets
		// an offset of -100.
		this.buttonsFrame.PixelOffsetTop = -0.5f * this.buttonsFrame.Height;
		if (this.saveQuitButton != null)
		{
			List<GuiError> errors = new List<GuiError>();
			// CanSaveDungeon fills errors when saving is not allowed; the first error's localized
			// tooltip message then explains the disabled button.
			if (SingletonManager.Get<Dungeon>(true).CanSaveDungeon(errors))
			{
				this.saveQuitButton.AgeTransform.Enable = true;
				this.saveQuitButton.GetComponent<AgeTooltip>().Content = "%SaveQuitOKTooltip";
			}
			else
			{
				this.saveQuitButton.AgeTransform.Enable = false;
				this.saveQuitButton.GetComponent<AgeTooltip>().Content = GuiError.FirstLocalizedMessage(errors, "Tooltip");
			}
		}
		// The tutorial is not available in multiplayer sessions, and the tooltip says so.
		if (SingletonManager.Get<GameNetworkManager>(true).IsMultiplayerSession())
		{
			this.tutorialButton.AgeTransform.Enable = false;
			this.tutorialButton.AgeTransform.AgeTooltip.Content = "%TutorialForbiddenInMultiplayerTooltip";
		}
		else
		{
			this.tutorialButton.AgeTransform.Enable = true;
			this.tutorialButton.AgeTransform.AgeTooltip.Content = "%TutorialTooltip";
		}
	}

	/// <summary>
	/// Refreshes after the base show so the button states match the moment the tab opens.
	/// </summary>
	public override void Show(params object[] parameters)
	{
		base.Show(parameters);
		this.RefreshContent();
	}

	/// <summary>
	/// Only a Yes answer leaves for the main menu; any other answer leaves the game running.
	/// </summary>
	private void OnMainMenuConfirmResult(RequesterPanel.Result result)
	{
		if (result == RequesterPanel.Result.Yes)
		{
			this.gameControlService.GoBackToMainMenu(true);
		}
	}
}
