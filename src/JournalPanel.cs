/*
 * Journal popup combining a high-score panel and a stats panel. Show and Hide forward to both
 * children only when visibility actually changes, and with the Core1 scheme push or pop the
 * Journal selection category. Hiding reopens the main menu, and while visible Update maps two
 * controls to the high-score sync buttons.
 */
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Framework;

public class JournalPanel : PopupMenuPanel
{
	[SerializeField]
	private HighscoresPanel highScoresPanel = null;

	[SerializeField]
	private StatsPanel statsPanel = null;

	[SerializeField]
	private DynamicTextureLoader[] backgroundsAutoLoaders = null;

	IInputService inputService = null;

	protected override void Awake()
	{
		base.Awake();
		// Resolved in Awake, before Show, Hide or Update can read it.
		inputService = Services.GetService<IInputService>();
	}

	public override void Show(params object[] parameters)
	{
		// The guard keeps a repeated Show from re-showing the children or setting the selection
		// category twice.
		if (!this.IsVisible)
		{
			this.highScoresPanel.Show(parameters);
			this.statsPanel.Show();

			if (inputService.CurrentControlScheme == ControlScheme.Core1)
			{
				SingletonManager.Get<SelectableManager>().SetCategory(SelectionCategory.Journal);
			}
		}
		base.Show(parameters);
	}

	public override void Hide(bool instant = false)
	{
		if (this.IsVisible)
		{
			this.highScoresPanel.Hide(instant);
			this.statsPanel.Hide(instant);

			if (inputService.CurrentControlScheme == ControlScheme.Core1)
			{
				SingletonManager.Get<SelectableManager>().UnsetCategory(SelectionCategory.Journal);
			}

			MainMenuPanel mainMenuPanel = SingletonManager.Get<MainMenuPanel>();
			// Closing the journal returns to the main menu.
			mainMenuPanel.Show();
		}
		base.Hide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		// Every background loader is loaded once when the panel loads.
		for (int i = 0; i < this.backgroundsAutoLoaders.Length; i++)
		{
			this.backgroundsAutoLoaders[i].Load();
		}
	}

	private void OnCloseButtonClick()
	{
		this.Hide();
	}

	private void OnOverlayClick()
	{}

	void Update()
	{
		if (!AgeTransform.Visible)
		{
			return;
		}

		if (inputService != null && inputService.CurrentControlScheme == ControlScheme.Core1)
		{
			if (inputService.GetControlDown(Control.MultiplayerHighscoreSync))
			{
				// The button handlers are called directly with a null argument.
				highScoresPanel.OnMultiplayerButtonClicked(null);
			}
			else if (inputService.GetControlDown(Control.SingleplayerHighscoreSync))
			{
				highScoresPanel.OnSingleplayerButtonClicked(null);
			}
		}
	}
}
