/*
 * Shows one hero's stats, level, unlock progress, portrait and action costs, and previews the
 * gains of the next level while the level-up button is hovered. Bind attaches the panel to a hero
 * and a slot index and subscribes to the hero's sim-refresh, health and level-up events and to the
 * game event service's FIDS change event. Each handler only sets NeedRefresh while the panel is
 * visible, so redrawing is left to the refresh loop that OnLoad enables. RefreshContent is the
 * central redraw, and isMouseOverLevelUpButton switches the level and bonus labels between current
 * and preview values. Unbind must undo every subscription Bind made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class HeroStatsBasePanel : HeroPanel
{
	protected List<Hero> allHeroes = new List<Hero>();

	/// <summary>
	/// Sentinel for "no slot": with int.MaxValue the check Count &gt; heroIndex in Show and
	/// OnLevelUpButtonClick is always false, so no automatic rebinding happens.
	/// </summary>
	protected int heroIndex = int.MaxValue;

	[SerializeField]
	private AgePrimitiveLabel titleLabel;

	[SerializeField]
	private AgePrimitiveLabel levelLabel;

	[SerializeField]
	protected AgePrimitiveLabel levelLevelUpLabel;

	[SerializeField]
	private AgePrimitiveLabel healthLabel;

	[SerializeField]
	protected GUIComparingLabel healthLevelUpLabel;

	[SerializeField]
	private AgePrimitiveLabel healthRegenLabel;

	[SerializeField]
	protected GUIComparingLabel healthRegenLevelUpLabel;

	[SerializeField]
	private AgePrimitiveLabel defenseLabel;

	[SerializeField]
	protected GUIComparingLabel defenseLevelUpLabel;

	[SerializeField]
	private AgePrimitiveLabel moveSpeedLabel;

	[SerializeField]
	protected GUIComparingLabel moveSpeedLevelUpLabel;

	[SerializeField]
	private AgePrimitiveLabel dpsLabel;

	[SerializeField]
	protected GUIComparingLabel dpsLevelUpLabel;

	[SerializeField]
	private AgePrimitiveLabel attackPowerLabel;

	[SerializeField]
	protected GUIComparingLabel attackPowerLevelUpLabel;

	[SerializeField]
	private AgePrimitiveLabel attackCooldownLabel;

	[SerializeField]
	protected GUIComparingLabel attackCooldownLevelUpLabel;

	[SerializeField]
	private AgePrimitiveLabel witLabel;

	[SerializeField]
	protected GUIComparingLabel witLevelUpLabel;

	[SerializeField]
	protected AgeTransform levelUpButton;

	[SerializeField]
	protected AgePrimitiveLabel levelUpCostLabel;

	[SerializeField]
	protected AgePrimitiveImage heroPortrait;

	[SerializeField]
	protected AgePrimitiveLabel healCostLabel;

	[SerializeField]
	protected AgePrimitiveLabel restCostLabel;

	[SerializeField]
	protected AgePrimitiveLabel dismissCostLabel;

	[SerializeField]
	protected AgeTransform unlockGroup;

	[SerializeField]
	protected AgePrimitiveLabel unlockLabel;

	[SerializeField]
	protected AgeTransform healButton;

	[SerializeField]
	protected AgeTransform restButton;

	[SerializeField]
	protected AgeTransform dismissButton;

	[SerializeField]
	protected AgeTransform biographyButton;

	[SerializeField]
	protected AgeTransform closeBiographyButton;

	protected SelectableManager selectableManager;

	protected IInputService inputService;

	protected IGameEventService gameEventService;

	/// <summary>
	/// Cached Health component of the bound hero; RefreshStats reads it, and Unbind needs it to
	/// remove the health handler.
	/// </summary>
	protected Health heroHealth;

	/// <summary>
	/// When true, RefreshLevelIcon shows the next level and RefreshStatBonuses fills the comparing
	/// labels with level-up gains.
	/// </summary>
	protected bool isMouseOverLevelUpButton;

	/// <summary>
	/// Set by subclasses on selection; outside mouse-and-keyboard control, RefreshContent refreshes
	/// the buttons only while this is true.
	/// </summary>
	protected bool isSelected;

	protected StaticString portraitSize = GuiPanel.IconSize.Small;

	public Hero BoundHero { get; private set; }

	public bool IsMouseOverLevelUpButton
	{
		get
		{
			return this.isMouseOverLevelUpButton;
		}
	}

	/// <summary>
	/// Services are fetched here, and Bind depends on them, which is why Bind loads the panel first
	/// when it is not yet loaded.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.UseRefreshLoop = true;
		this.RefreshDelay = 0.15f;
		this.portraitSize = GuiPanel.IconSize.Small;
		this.selectableManager = SingletonManager.Get<SelectableManager>(true);
		this.inputService = Services.GetService<IInputService>();
		this.gameEventService = Services.GetService<IGameEventService>();
	}

	/// <summary>
	/// The hero must carry a Health component, since heroHealth is dereferenced right away. Calling
	/// Bind again without Unbind adds every handler a second time.
	/// </summary>
	public virtual void Bind(Hero hero, int index)
	{
		if (!base.IsLoaded)
		{
			this.Load();
		}
		this.BoundHero = hero;
		this.heroIndex = index;
		this.heroHealth = this.BoundHero.GetComponent<Health>();
		this.BoundHero.OnSimRefreshed += new SimMonoBehaviour.SimRefreshedHandler(this.OnHeroSimRefreshed);
		this.heroHealth.OnHealthChanged += new Health.HealthChangedEventHandler(this.OnHeroHealthChange);
		this.BoundHero.OnLevelUp += new HeroMobCommon.LevelUpEventHandler(this.OnHeroLevelUp);
		this.gameEventService.OnDungeonFIDSChanged += new DungeonFIDSChangedEventHandler(this.OnDungeonFIDSChanged);
		if (base.IsVisible)
		{
			// Announces the newly shown hero only when the panel is already on screen.
			this.gameEventService.TriggerDisplayedHeroStatsRefreshedEvent(hero);
		}
	}

	/// <summary>
	/// Replaces the serialized button and label references with externally supplied ones before
	/// binding, so every later Refresh*Button call writes to those shared controls.
	/// </summary>
	public virtual void Bind(Hero hero, int index, AgeTransform healButton, AgePrimitiveLabel healCostLabel, AgeTransform restButton, AgePrimitiveLabel restCostLabel, AgeTransform dismissButton, AgePrimitiveLabel dismissCostLabel, AgeTransform levelUpButton, AgePrimitiveLabel levelUpCostLabel, AgeTransform biographyButton, AgeTransform closeBiographyButton)
	{
		this.healButton = healButton;
		this.healCostLabel = healCostLabel;
		this.restButton = restButton;
		this.restCostLabel = restCostLabel;
		this.dismissButton = dismissButton;
		this.dismissCostLabel = dismissCostLabel;
		this.levelUpButton = levelUpButton;
		this.levelUpCostLabel = levelUpCostLabel;
		this.biographyButton = biographyButton;
		this.closeBiographyButton = closeBiographyButton;
		this.Bind(hero, index);
	}

	/// <summary>
	/// The health handler is removed separately so it is still detached if BoundHero is already
	/// null. The FIDS handler is removed only together with the hero, which matches Bind always
	/// setting BoundHero.
	/// </summary>
	public virtual void Unbind()
	{
		if (this.heroHealth != null)
		{
			this.heroHealth.OnHealthChanged -= new Health.HealthChangedEventHandler(this.OnHeroHealthChange);
			this.heroHealth = null;
		}
		if (this.BoundHero != null)
		{
			this.BoundHero.OnSimRefreshed -= new SimMonoBehaviour.SimRefreshedHandler(this.OnHeroSimRefreshed);
			this.BoundHero.OnLevelUp -= new HeroMobCommon.LevelUpEventHandler(this.OnHeroLevelUp);
			this.gameEventService.OnDungeonFIDSChanged -= new DungeonFIDSChangedEventHandler(this.OnDungeonFIDSChanged);
			this.BoundHero = null;
		}
		// Resets to the sentinel so Show will not rebind this panel by index.
		this.heroIndex = int.MaxValue;
	}

	/// <summary>
	/// Returns an empty string when profile data, the unlocked list or the bound hero is missing;
	/// otherwise it collects the unlocked entries whose HeroName equals the hero's config name.
	/// </summary>
	public string GetBackstories()
	{
		string backstories = string.Empty;
		if (UserProfile.Data != null && UserProfile.Data.BackstoriesUnlocked != null && this.BoundHero != null)
		{
			List<BackstoryData> heroBackstories = new List<BackstoryData>();
			for (int i = 0; i < UserProfile.Data.BackstoriesUnlocked.Count; i++)
			{
				if ((StaticString)UserProfile.Data.BackstoriesUnlocked[i].HeroName == this.BoundHero.Config.Name)
				{
					heroBackstories.Add(UserProfile.Data.BackstoriesUnlocked[i]);
				}
			}
			// Sorts by story name joined with the step index as text, so steps compare as strings:
			// "Story10" sorts before "Story2".
			heroBackstories.Sort((BackstoryData bs1, BackstoryData bs2) => (bs1.StoryName + bs1.StepIndex.ToString()).CompareTo(bs2.StoryName + bs2.StepIndex.ToString()));
			string previousStoryName = string.Empty;
			foreach (BackstoryData backstory in heroBackstories)
			{
				// Each entry is preceded by a newline, and an extra one goes before every new
				// story, including the first. Entries A1, A2 and B1 give "\n\nA1\nA2\n\nB1".
				if (backstory.StoryName != previousStoryName)
				{
					backstories += Environment.NewLine;
				}
				backstories = backstories + Environment.NewLine + AgeLocalizer.Instance.LocalizeString(backstory.Text);
				previousStoryName = backstory.StoryName;
			}
		}
		return backstories;
	}

	public override void Show(params object[] parameters)
	{
		base.Show(parameters);
		// Binds automatically to the hero at heroIndex in the relevant list when unbound but given
		// a valid slot.
		if (this.BoundHero == null && this.GetReleventHeroList().Count > this.heroIndex)
		{
			this.Bind(this.GetReleventHeroList()[this.heroIndex], this.heroIndex);
		}
		if (this.BoundHero != null)
		{
			this.BoundHero.AudioEmitter.PlayEvent("Master/GUI/OpenHeroMenu", new object[0]);
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	public override void Hide(bool instant = false)
	{
		base.Hide(instant);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Clears any pending refresh so the refresh loop does not redraw a hiding panel.
		this.NeedRefresh = false;
		if (this.BoundHero != null)
		{
			this.BoundHero.AudioEmitter.PlayEvent("Master/GUI/CloseHeroMenu", new object[0]);
		}
		yield return base.OnHide(instant);
		yield break;
	}

	public override void RefreshContent()
	{
		// Does nothing while unbound; base.RefreshContent is skipped too.
		if (this.BoundHero == null)
		{
			return;
		}
		base.RefreshContent();
		this.titleLabel.Text = this.BoundHero.LocalizedName;
		this.RefreshLevelIcon();
		this.RefreshUnlockStatus();
		this.RefreshStats();
		this.RefreshStatBonuses();
		this.RefreshPortrait();
		// Gamepad-style control redraws the buttons only for the selected line, while
		// mouse-and-keyboard always redraws them.
		if (this.isSelected || this.inputService.CurrentControlScheme == ControlScheme.MouseAndKeyboard)
		{
			this.RefreshButtons();
		}
	}

	public virtual void RefreshButtons()
	{
		if (this.BoundHero == null)
		{
			return;
		}
		this.RefreshLevelUpButton();
		this.RefreshHealButton();
		this.RefreshCooldownRestoreButton();
		this.RefreshDismissButton();
	}

	private void RefreshPortrait()
	{
		GuiElement guiElement;
		Texture2D textureFromIcon;
		// Looks up the GUI element by the hero's config name, then its texture at portraitSize; if
		// either lookup fails, the previous image stays.
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.BoundHero.Config.Name, out guiElement) && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, this.portraitSize, out textureFromIcon))
		{
			this.heroPortrait.Image = textureFromIcon;
		}
	}

	/// <summary>
	/// All values are rounded up for display: health 12.2 of 30 reads "13/30". Move speed is scaled
	/// by 10 before rounding.
	/// </summary>
	private void RefreshStats()
	{
		float health = this.heroHealth.GetHealth();
		float maxHealth = this.heroHealth.GetMaxHealth();
		float healthRegen = this.BoundHero.GetSimPropertyValue(SimulationProperties.HealthRegen);
		float defense = this.BoundHero.GetSimPropertyValue(SimulationProperties.Defense);
		float moveSpeed = this.BoundHero.GetSimPropertyValue(SimulationProperties.MoveSpeedReal) * 10f;
		float attackPower = this.BoundHero.GetSimPropertyValue(SimulationProperties.AttackPower);
		float attackCooldown = this.BoundHero.GetSimPropertyValue(SimulationProperties.AttackCooldown);
		float wit = this.BoundHero.GetSimPropertyValue(SimulationProperties.Wit);
		// DPS is attack power over cooldown, rounded half away from zero: 25 / 2 = 12.5 gives 13.
		float dps = GenericUtilities.RoundHalfAwayFromZero(attackPower / attackCooldown);
		this.healthLabel.Text = Mathf.Ceil(health) + "/" + Mathf.Ceil(maxHealth);
		this.healthRegenLabel.Text = Mathf.Ceil(healthRegen).ToString();
		this.defenseLabel.Text = Mathf.Ceil(defense).ToString();
		this.moveSpeedLabel.Text = Mathf.Ceil(moveSpeed).ToString();
		this.attackPowerLabel.Text = Mathf.Ceil(attackPower).ToString();
		this.attackCooldownLabel.Text = Extensions.RoundWithDecimals(attackCooldown, 1).ToString();
		this.dpsLabel.Text = dps.ToString();
		this.witLabel.Text = Mathf.Ceil(wit).ToString();
	}

	/// <summary>
	/// Clears every comparing label first, so leaving the button erases the previews; they are
	/// refilled only while hovering.
	/// </summary>
	protected virtual void RefreshStatBonuses()
	{
		this.healthLevelUpLabel.Text = string.Empty;
		this.healthRegenLevelUpLabel.Text = string.Empty;
		this.defenseLevelUpLabel.Text = string.Empty;
		this.moveSpeedLevelUpLabel.Text = string.Empty;
		this.attackPowerLevelUpLabel.Text = string.Empty;
		this.attackCooldownLevelUpLabel.Text = string.Empty;
		this.dpsLevelUpLabel.Text = string.Empty;
		this.witLevelUpLabel.Text = string.Empty;
		if (this.isMouseOverLevelUpButton)
		{
			this.RefreshLevelUpBonuses();
		}
	}

	private void RefreshLevelUpBonuses()
	{
		if (!this.isMouseOverLevelUpButton)
		{
			return;
		}
		// Without a modifier table nothing is shown, and each stat missing from the table keeps
		// its blank label.
		Dictionary<StaticString, float> levelUpModifiers = this.BoundHero.GetLevelUpModifiers();
		if (levelUpModifiers == null)
		{
			return;
		}
		SimulationDescriptor shipDesc = SingletonManager.Get<Dungeon>(true).ShipDesc;
		string context = "Dungeon/Room/Hero";
		float attackPower = this.BoundHero.GetSimPropertyValue(SimulationProperties.AttackPower);
		float attackCooldown = this.BoundHero.GetSimPropertyValue(SimulationProperties.AttackCooldown);
		float dps = GenericUtilities.RoundHalfAwayFromZero(attackPower / attackCooldown);
		// Each present modifier goes through ApplyDescModifier with the dungeon's ship descriptor
		// and the hero context. Health uses the MaxHealth key, and move speed uses MoveSpeed
		// without the ×10 scaling applied to the current value.
		if (levelUpModifiers.ContainsKey(SimulationProperties.MaxHealth))
		{
			this.healthLevelUpLabel.Text = SimMonoBehaviour.ApplyDescModifier(levelUpModifiers[SimulationProperties.MaxHealth], SimulationProperties.MaxHealth, shipDesc, context).ToString();
		}
		if (levelUpModifiers.ContainsKey(SimulationProperties.HealthRegen))
		{
			this.healthRegenLevelUpLabel.Text = SimMonoBehaviour.ApplyDescModifier(levelUpModifiers[SimulationProperties.HealthRegen], SimulationProperties.HealthRegen, shipDesc, context).ToString();
		}
		if (levelUpModifiers.ContainsKey(SimulationProperties.Defense))
		{
			this.defenseLevelUpLabel.Text = SimMonoBehaviour.ApplyDescModifier(levelUpModifiers[SimulationProperties.Defense], SimulationProperties.Defense, shipDesc, context).ToString();
		}
		if (levelUpModifiers.ContainsKey(SimulationProperties.MoveSpeed))
		{
			this.moveSpeedLevelUpLabel.Text = SimMonoBehaviour.ApplyDescModifier(levelUpModifiers[SimulationProperties.MoveSpeed], SimulationProperties.MoveSpeed, shipDesc, context).ToString();
		}
		float attackPowerBonus = 0f;
		if (levelUpModifiers.ContainsKey(SimulationProperties.AttackPower))
		{
			attackPowerBonus = SimMonoBehaviour.ApplyDescModifier(levelUpModifiers[SimulationProperties.AttackPower], SimulationProperties.AttackPower, shipDesc, context);
			this.attackPowerLevelUpLabel.Text = attackPowerBonus.ToString();
		}
		float attackCooldownBonus = 0f;
		if (levelUpModifiers.ContainsKey(SimulationProperties.AttackCooldown))
		{
			attackCooldownBonus = SimMonoBehaviour.ApplyDescModifier(levelUpModifiers[SimulationProperties.AttackCooldown], SimulationProperties.AttackCooldown, shipDesc, context);
			this.attackCooldownLevelUpLabel.Text = Extensions.RoundWithDecimals(attackCooldownBonus, 1).ToString();
		}
		// The DPS gain is recomputed from the current values plus both bonuses, with the cooldown
		// bonus added to the divisor. Power 20, cooldown 2 and +4 power give 24 / 2 = 12 against
		// 10, so the label reads "2"; equal values leave it blank.
		if (levelUpModifiers.ContainsKey(SimulationProperties.AttackPower) || levelUpModifiers.ContainsKey(SimulationProperties.AttackCooldown))
		{
			float newDps = GenericUtilities.RoundHalfAwayFromZero((attackPower + attackPowerBonus) / (attackCooldown + attackCooldownBonus));
			if (newDps != dps)
			{
				this.dpsLevelUpLabel.Text = GenericUtilities.RoundHalfAwayFromZero(newDps - dps).ToString();
			}
			else
			{
				this.dpsLevelUpLabel.Text = string.Empty;
			}
		}
		if (levelUpModifiers.ContainsKey(SimulationProperties.Wit))
		{
			this.witLevelUpLabel.Text = SimMonoBehaviour.ApplyDescModifier(levelUpModifiers[SimulationProperties.Wit], SimulationProperties.Wit, shipDesc, context).ToString();
		}
	}

	/// <summary>
	/// Shows either the current level or, while hovering, Level + 1 in a separate label (level 3
	/// shows "4"); the other label is hidden and emptied.
	/// </summary>
	private void RefreshLevelIcon()
	{
		if (this.isMouseOverLevelUpButton)
		{
			this.levelLabel.AgeTransform.Visible = false;
			this.levelLabel.Text = string.Empty;
			if (this.BoundHero != null)
			{
				this.levelLevelUpLabel.Text = (this.BoundHero.Level + 1).ToString();
				this.levelLevelUpLabel.AgeTransform.Visible = true;
			}
		}
		else
		{
			if (this.BoundHero != null)
			{
				this.levelLabel.AgeTransform.Visible = true;
				this.levelLabel.Text = this.BoundHero.Level.ToString();
			}
			this.levelLevelUpLabel.Text = string.Empty;
			this.levelLevelUpLabel.AgeTransform.Visible = false;
		}
	}

	private void RefreshUnlockStatus()
	{
		// A positive UnlockLevel means the hero is still locked.
		if (this.BoundHero.UnlockLevel > 0)
		{
			this.unlockGroup.Visible = true;
			// Progress is the dungeon level minus (UnlockLevel − UnlockLevelCount). With
			// UnlockLevel 8, count 3 and dungeon level 6, it reads 1 of 3.
			string doneLevelCount = (SingletonManager.Get<Dungeon>(true).Level - (this.BoundHero.UnlockLevel - this.BoundHero.Config.UnlockLevelCount)).ToString();
			string neededLevelCount = this.BoundHero.Config.UnlockLevelCount.ToString();
			this.unlockLabel.Text = AgeLocalizer.Instance.LocalizeString("%HeroUnlockTitle").Replace("$Done", doneLevelCount).Replace("$Needed", neededLevelCount);
			this.unlockGroup.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroUnlockTooltip").Replace("$Done", doneLevelCount).Replace("$Needed", neededLevelCount);
		}
		else
		{
			this.unlockGroup.Visible = false;
			this.unlockLabel.Text = string.Empty;
			this.unlockGroup.AgeTooltip.Content = string.Empty;
		}
	}

	protected virtual void RefreshHealButton()
	{
		float healFoodCost = this.BoundHero.GetHealFoodCost();
		this.healCostLabel.Text = healFoodCost.ToString();
		// The tint shows affordability, red when the food stock is below the cost and green
		// otherwise; subclasses read this tint to decide whether the button is enabled.
		if ((float)Player.LocalPlayer.FoodStock < healFoodCost)
		{
			this.healCostLabel.TintColor = Color.red;
		}
		else
		{
			this.healCostLabel.TintColor = Color.green;
		}
		this.healButton.Visible = !SingletonManager.Get<Dungeon>(true).ShipConfig.ForbidHeal;
	}

	protected virtual void RefreshCooldownRestoreButton()
	{
		float restScienceCost = this.BoundHero.GetRestScienceCost();
		this.restCostLabel.Text = restScienceCost.ToString();
		if ((float)Player.LocalPlayer.ScienceStock < restScienceCost)
		{
			this.restCostLabel.TintColor = Color.red;
		}
		else
		{
			this.restCostLabel.TintColor = Color.green;
		}
		// Rest visibility follows the same ForbidHeal flag as the heal button.
		this.restButton.Visible = !SingletonManager.Get<Dungeon>(true).ShipConfig.ForbidHeal;
	}

	protected virtual void RefreshLevelUpButton()
	{
		HeroLevelConfig nextLevelConfig = this.BoundHero.GetNextLevelConfig();
		// Re-enables the button on every refresh, which undoes the disable set by
		// OnLevelUpButtonClick.
		this.levelUpButton.Enable = true;
		// A null next-level config means no further level, so the button is hidden.
		if (nextLevelConfig != null)
		{
			this.levelUpButton.Visible = true;
			float foodCost = nextLevelConfig.FoodCost;
			this.levelUpCostLabel.Text = foodCost.ToString();
			if ((float)Player.LocalPlayer.FoodStock < foodCost)
			{
				this.levelUpCostLabel.TintColor = Color.red;
				// When unaffordable, the label's modifiers are reset; when affordable, they are
				// started.
				this.levelUpCostLabel.AgeTransform.ResetAllModifiers(true, false);
			}
			else
			{
				this.levelUpCostLabel.TintColor = Color.green;
				this.levelUpCostLabel.AgeTransform.StartAllModifiers(true, false);
			}
		}
		else
		{
			this.levelUpButton.Visible = false;
		}
	}

	protected virtual void RefreshDismissButton()
	{
		// The gain is level squared plus DismissingFoodCoef: level 3 with a coefficient of 5 gives
		// "+14". Dismissing is enabled only in the Strategy phase.
		float dismissFoodGain = (float)(this.BoundHero.Level * this.BoundHero.Level) + GameConfig.GetGameConfig().DismissingFoodCoef;
		this.dismissCostLabel.Text = "+" + dismissFoodGain.ToString();
		this.dismissButton.Enable = (SingletonManager.Get<Dungeon>(true).CurrentGamePhase == GamePhase.Strategy);
	}

	protected virtual void OnLevelUpButtonClick()
	{
		if (this.BoundHero == null && this.GetReleventHeroList().Count > this.heroIndex)
		{
			this.Bind(this.GetReleventHeroList()[this.heroIndex], this.heroIndex);
		}
		// Blocks repeated clicks until the next RefreshLevelUpButton re-enables the button.
		this.levelUpButton.Enable = false;
		this.BoundHero.LevelUp(true, true);
	}

	/// <summary>
	/// Hovering redraws only the bonus and level labels; buttons follow on the next full refresh.
	/// </summary>
	public virtual void OnLevelUpButtonEnter()
	{
		this.isMouseOverLevelUpButton = true;
		this.RefreshStatBonuses();
		this.RefreshLevelIcon();
	}

	public virtual void OnLevelUpButtonLeave()
	{
		this.isMouseOverLevelUpButton = false;
		this.RefreshStatBonuses();
		this.RefreshLevelIcon();
	}

	private void OnHealButtonClick()
	{
		this.BoundHero.Heal();
	}

	private void OnRestButtonClick()
	{
		this.BoundHero.Rest();
		// Rest asks for a redraw explicitly, whereas heal relies on the event handlers.
		this.NeedRefresh = true;
	}

	/// <summary>
	/// Subclasses override this to choose which list heroIndex indexes into.
	/// </summary>
	protected virtual List<Hero> GetReleventHeroList()
	{
		return Hero.LocalPlayerActiveRecruitedHeroes;
	}

	/// <summary>
	/// Every event handler only flags a refresh while visible; a hidden panel catches up when
	/// OnShow calls RefreshContent.
	/// </summary>
	private void OnHeroSimRefreshed()
	{
		if (base.IsVisible)
		{
			this.NeedRefresh = true;
		}
	}

	private void OnHeroHealthChange()
	{
		if (base.IsVisible)
		{
			this.NeedRefresh = true;
		}
	}

	private void OnHeroLevelUp()
	{
		if (base.IsVisible)
		{
			this.NeedRefresh = true;
		}
	}

	private void OnDungeonFIDSChanged()
	{
		if (base.IsVisible)
		{
			this.NeedRefresh = true;
		}
	}
}
