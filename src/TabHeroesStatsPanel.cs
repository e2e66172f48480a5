/*
 * Hero management tab that lists the local player's active recruited heroes and turns controller
 * presses into heal, rest, dismiss, level-up and biography actions on the selected hero.
 * RefreshContent rebuilds the hero table from the hero list, and in biography mode it shows only
 * the hero that was selected when the mode was entered, with a large portrait and typewriter text.
 * OnShow starts the UpdateLoop coroutine and subscribes to hero-list changes; OnHide stops the
 * loop, unsubscribes and clears the remembered heroes. Because the table is rebuilt each refresh,
 * heroToReselect carries the selection across rebuilds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Each table row is a HeroStatsPadLine bound to one hero and to the panel's shared action buttons
/// and cost labels.
/// </summary>
public class TabHeroesStatsPanel : TabBasePanel
{
	[SerializeField]
	private AgeTransform heroTable;

	[SerializeField]
	private Transform heroStatPrefab;

	[SerializeField]
	private AgePrimitiveLabel healCostLabel;

	[SerializeField]
	private AgePrimitiveLabel restCostLabel;

	[SerializeField]
	private AgePrimitiveLabel dismissCostLabel;

	[SerializeField]
	private AgeTransform healButton;

	[SerializeField]
	private AgeTransform restButton;

	[SerializeField]
	private AgeTransform dismissButton;

	[SerializeField]
	private AgeTransform levelUpGroup;

	[SerializeField]
	private AgePrimitiveLabel levelUpCostLabel;

	[SerializeField]
	protected AgeTransform biographyButton;

	[SerializeField]
	protected AgeTransform closeBiographyButton;

	[SerializeField]
	protected AgeTransform buttonTable;

	[SerializeField]
	protected AgeTransform attributesKeyGroup;

	[SerializeField]
	protected AgeTransform biographyGroup;

	[SerializeField]
	protected AgePrimitiveImage biographyImage;

	[SerializeField]
	protected AgePrimitiveLabel biographyText;

	[SerializeField]
	protected AgeModifierTypewriter biographyTextModifier;

	private SelectableManager selectableManager;

	private IInputService inputService;

	/// <summary>
	/// Hero waiting for the dismiss confirmation; set when the request is shown and cleared in
	/// OnDismissHeroConfirmResult or OnHide.
	/// </summary>
	private Hero heroForDismiss;

	/// <summary>
	/// Hero shown alone in biography mode, captured from the selection when the mode is turned on.
	/// </summary>
	private Hero heroForBiography;

	/// <summary>
	/// Hero to select again after the next table rebuild; cleared by RefreshContent when that hero
	/// is no longer listed.
	/// </summary>
	private Hero heroToReselect;

	/// <summary>
	/// Set just before entering biography mode so only the first refresh in that mode starts the
	/// typewriter animation.
	/// </summary>
	private bool firstRefreshBiography;

	private bool biographyMode;

	/// <summary>
	/// Keeps UpdateLoop running; OnHide sets it false so the coroutine ends on its next pass.
	/// </summary>
	private bool doUpdate;

	public const float TypeWriterSpeed = 60f;

	public bool BiographyMode
	{
		get
		{
			return this.biographyMode;
		}
		set
		{
			this.biographyMode = value;
			// On leaving the mode, the biography hero becomes the hero to reselect so the full
			// list reopens on the same hero.
			if (!this.biographyMode)
			{
				if (this.heroForBiography != null)
				{
					this.heroToReselect = this.heroForBiography;
				}
				this.heroForBiography = null;
			}
			else
			{
				// The selection must still be on a hero row here, because the refresh below
				// rebuilds the table.
				this.heroForBiography = this.GetSelectedHero();
			}
			this.RefreshContent();
		}
	}

	/// <summary>
	/// True only while a hero is pending dismissal and the confirmation requester is on screen.
	/// </summary>
	public bool IsDismissing
	{
		get
		{
			return this.heroForDismiss != null && SingletonManager.Get<RequesterPanel>(true).IsVisible;
		}
		private set
		{
		}
	}

	/// <summary>
	/// Blocks tab navigation while the dismiss confirmation is open.
	/// </summary>
	public override bool CanNavigate()
	{
		return !this.IsDismissing;
	}

	/// <summary>
	/// Reads the selection of the SelectableManager's current category; returns null when nothing
	/// is selected or the selected element has no HeroStatsPadLine.
	/// </summary>
	public HeroStatsPadLine GetSelectedStatPanel()
	{
		Selectable currentCategorySelectedElement = this.selectableManager.GetCurrentCategorySelectedElement();
		if (currentCategorySelectedElement != null)
		{
			return currentCategorySelectedElement.GetComponent<HeroStatsPadLine>();
		}
		return null;
	}

	public Hero GetSelectedHero()
	{
		HeroStatsBasePanel selectedStatPanel = this.GetSelectedStatPanel();
		if (selectedStatPanel != null)
		{
			return selectedStatPanel.BoundHero;
		}
		return null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// Layout and rows are only rebuilt while the panel is visible.
		if (!base.IsVisible)
		{
			return;
		}
		this.biographyButton.Visible = !this.BiographyMode;
		this.closeBiographyButton.Visible = this.BiographyMode;
		this.attributesKeyGroup.Visible = this.BiographyMode;
		this.biographyGroup.Visible = this.BiographyMode;
		// Rows are unbound before being destroyed so none stays bound to its hero.
		List<HeroStatsPadLine> children = this.heroTable.GetChildren<HeroStatsPadLine>(true);
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Unbind();
		}
		this.heroTable.DestroyAllChildren();
		if (!this.BiographyMode)
		{
			// With no recruited heroes the table stays empty.
			if (Hero.LocalPlayerActiveRecruitedHeroes.Count > 0)
			{
				this.heroTable.ReserveChildren(Hero.LocalPlayerActiveRecruitedHeroes.Count, this.heroStatPrefab, "HeroStatPadItem");
				this.heroTable.RefreshChildrenArray<Hero>(Hero.LocalPlayerActiveRecruitedHeroes.ToArray(), new AgeTransform.RefreshTableItem<Hero>(this.RefreshHeroStatLine), true, false);
				// Reselection matches by hero reference; for example, after healing the second of
				// three heroes, the rebuilt second row is selected again.
				if (this.heroToReselect != null)
				{
					bool heroFound = false;
					for (int j = 0; j < this.heroTable.GetChildren().Count; j++)
					{
						HeroStatsBasePanel statPanel = this.heroTable.GetChildren()[j].GetComponent<HeroStatsBasePanel>();
						if (this.heroToReselect == statPanel.BoundHero)
						{
							heroFound = true;
							statPanel.GetComponent<AGESelectable>().Select(false);
							break;
						}
					}
					// Dropping a hero that is no longer listed stops later refreshes from looking
					// for it.
					if (!heroFound)
					{
						this.heroToReselect = null;
					}
				}
				this.biographyButton.Enable = true;
			}
			else if (this.GetSelectedHero() == null)
			{
				// With no heroes and no selection, every action control is disabled so presses
				// give error feedback.
				this.healButton.Enable = false;
				this.restButton.Enable = false;
				this.dismissButton.Enable = false;
				this.levelUpGroup.Enable = false;
				this.biographyButton.Enable = false;
			}
		}
		else if (this.heroForBiography != null)
		{
			// Biography mode shows a single row for the captured hero; if none was captured the
			// table stays empty.
			this.heroTable.ReserveChildren(1, this.heroStatPrefab, "HeroStatPadItem");
			this.heroTable.RefreshChildrenArray<Hero>(new Hero[]
			{
				this.heroForBiography
			}, new AgeTransform.RefreshTableItem<Hero>(this.RefreshHeroStatLine), true, false);
			// The portrait and description come from the GUI element keyed by the hero's config
			// name; if none is found the image and text are left unchanged.
			GuiElement icon;
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.heroForBiography.Config.Name, out icon))
			{
				Texture2D image;
				if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(icon, GuiPanel.IconSize.Large, out image))
				{
					this.biographyImage.Image = image;
				}
				if (this.firstRefreshBiography)
				{
					HeroStatsBasePanel biographyStatPanel = this.heroTable.GetChildren()[0].GetComponent<HeroStatsBasePanel>();
					this.biographyText.ForceText(AgeLocalizer.Instance.LocalizeString(icon.Description) + biographyStatPanel.GetBackstories());
					// Duration is the text length over 60, the same value as TypeWriterSpeed; a
					// 300-character biography types out in 5 seconds.
					this.biographyTextModifier.Duration = (float)this.biographyText.Text.Length / 60f;
					this.biographyTextModifier.StartAnimation();
					this.firstRefreshBiography = false;
				}
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.selectableManager = SingletonManager.Get<SelectableManager>(true);
		this.inputService = Services.GetService<IInputService>();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		IGameEventService gameEventService = Services.GetService<IGameEventService>();
		gameEventService.OnHeroListChanged -= this.RefreshContent;
		// Ends UpdateLoop so no input is handled while hidden.
		this.doUpdate = false;
		this.heroForBiography = null;
		this.heroToReselect = null;
		// Closes a still-open dismiss confirmation so its result cannot arrive after the panel is
		// gone.
		if (this.IsDismissing)
		{
			SingletonManager.Get<RequesterPanel>(true).Hide(true);
			this.heroForDismiss = null;
		}
		// Clears level-up hover state and resets the level-up group's modifiers, since the pointer
		// leave would otherwise never be sent.
		HeroStatsPadLine statPadLine = this.GetSelectedStatPanel();
		if (statPadLine != null && statPadLine.IsMouseOverLevelUpButton)
		{
			statPadLine.OnLevelUpButtonLeave();
			this.levelUpGroup.ResetAllModifiers(true, false);
		}
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Set on the field rather than the property, so no reselection and no extra refresh happen
		// before the refresh below.
		this.biographyMode = false;
		this.RefreshContent();
		// The loop is started after the first refresh so its first pass sees the rebuilt table.
		base.StartCoroutine(this.UpdateLoop());
		IGameEventService gameEventService = Services.GetService<IGameEventService>();
		// Matches the unsubscription in OnHide.
		gameEventService.OnHeroListChanged += this.RefreshContent;
		yield break;
	}

	/// <summary>
	/// Forces the button table to lay its children out again.
	/// </summary>
	private void TableButtonsVisible()
	{
		this.buttonTable.DirtyPosition = true;
		this.buttonTable.ArrangeChildren();
	}

	private void RefreshHeroStatLine(AgeTransform tableItem, Hero hero, int index)
	{
		HeroStatsPadLine heroStatLine = tableItem.GetComponent<HeroStatsPadLine>();
		// Every row receives the same shared buttons and labels, so the action controls are tied
		// to whichever row is bound.
		heroStatLine.Bind(hero, index, this.healButton, this.healCostLabel, this.restButton, this.restCostLabel, this.dismissButton, this.dismissCostLabel, this.levelUpGroup, this.levelUpCostLabel, this.biographyButton, this.closeBiographyButton);
	}

	/// <summary>
	/// Polls input once per frame while shown; the else-if chain lets at most one action run per
	/// frame, in the order heal, rest, dismiss, level-up, biography.
	/// </summary>
	private IEnumerator UpdateLoop()
	{
		this.doUpdate = true;
		while (this.doUpdate)
		{
			// While the pointer hovers the level-up button, every action except level-up is
			// ignored.
			bool levelInProgress = false;
			HeroStatsPadLine heroPanel = this.GetSelectedStatPanel();
			if (heroPanel != null)
			{
				levelInProgress = heroPanel.IsMouseOverLevelUpButton;
			}
			if (!levelInProgress && !this.IsDismissing && this.TryActionAndFeedback(Control.Heal, this.healButton, false))
			{
				Hero selectedHero = this.GetSelectedHero();
				if (selectedHero != null)
				{
					// Remembered so the rebuild triggered by the hero-list change puts the
					// selection back on this hero.
					this.heroToReselect = selectedHero;
					selectedHero.Heal();
				}
			}
			else if (!levelInProgress && !this.IsDismissing && this.TryActionAndFeedback(Control.Rest, this.restButton, false))
			{
				Hero selectedHero = this.GetSelectedHero();
				if (selectedHero != null)
				{
					this.heroToReselect = selectedHero;
					selectedHero.Rest();
				}
			}
			else if (!levelInProgress && !this.IsDismissing && this.TryActionAndFeedback(Control.Dismiss, this.dismissButton, false))
			{
				// The dismissal only happens after the requester answers; until then IsDismissing
				// blocks the other actions.
				this.heroForDismiss = this.GetSelectedHero();
				if (this.heroForDismiss != null)
				{
					SingletonManager.Get<RequesterPanel>(true).Display("%DismissHeroConfirm", new RequesterPanel.ResultEventHandler(this.OnDismissHeroConfirmResult), RequesterPanel.ButtonsMode.YesNo, "%RequesterPanelTitle", -1f, true);
				}
			}
			else if (!this.IsDismissing && this.TryActionAndFeedback(Control.HeroLevelup, this.levelUpGroup, false))
			{
				// With the pointer on the button the press is completed and the hover ended, then
				// the table is rebuilt; from the controller the hero is remembered and the
				// biography buttons are hidden after the press.
				if (levelInProgress)
				{
					heroPanel.OnLevelUpButtonPressed();
					heroPanel.OnLevelUpButtonLeave();
					this.RefreshContent();
				}
				else
				{
					this.heroToReselect = this.GetSelectedHero();
					heroPanel.OnLevelUpButtonPressed();
					this.biographyButton.Visible = false;
					this.closeBiographyButton.Visible = false;
				}
			}
			else if (!levelInProgress && !this.IsDismissing && !SingletonManager.Get<RequesterPanel>(true).IsVisible && !this.biographyMode && this.TryActionAndFeedback(Control.Biography, this.biographyButton, false))
			{
				// Must be set before the property so the refresh run by the setter starts the
				// typewriter; the refresh after it then finds the flag cleared.
				this.firstRefreshBiography = true;
				this.BiographyMode = true;
				this.RefreshContent();
			}
			yield return null;
		}
		yield break;
	}

	private void OnDismissHeroConfirmResult(RequesterPanel.Result result)
	{
		// Leaving biography mode before the refresh makes the list rebuild without the dismissed
		// hero.
		if (result == RequesterPanel.Result.Yes)
		{
			this.heroForDismiss.Dismiss();
			if (this.BiographyMode)
			{
				this.BiographyMode = false;
			}
			this.RefreshContent();
		}
		// Cleared for every answer so IsDismissing turns false.
		this.heroForDismiss = null;
	}

	/// <summary>
	/// Returns true only when the control was pressed this frame and the target is enabled or
	/// actWhenDisabled is set; in that case its modifiers play as feedback.
	/// </summary>
	private bool TryActionAndFeedback(Control control, AgeTransform ageTransform, bool actWhenDisabled)
	{
		if (this.inputService.GetControlDown(control))
		{
			if (ageTransform.Enable || actWhenDisabled)
			{
				ageTransform.StartAllModifiers(true, false);
				return true;
			}
			// A press on a disabled control plays an error sound and performs nothing.
			IAudioEventService service = Services.GetService<IAudioEventService>();
			service.Play2DEvent("Master/GUI/ErrorActionMenu");
			return false;
		}
		return false;
	}
}
