using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Simulation;
using System.Linq;
using Cyrotor.Unity.Game;

/// <summary>
/// Portrait item of a hero in the hero list panel
/// </summary>
public class HeroItem : MonoBehaviour
{
    /// <summary>
    /// A reference to the Age transform of the UI Element
    /// </summary>
    public AgeTransform AgeTransform;

    /// <summary>
    /// A reference to the bound hero if it exists.
    /// </summary>
    public Hero Hero { get; private set; }

    /// <summary>
    /// The hero name label to display
    /// </summary>
    [SerializeField]
    private AgePrimitiveLabel nameLabel;

    /// <summary>
    /// Current health tfm
    /// </summary>
    [SerializeField]
    private AgeTransform healthTfm;

    /// <summary>
    /// Hit feedback tfm
    /// </summary>
    [SerializeField]
    private AgeTransform feedbackTfm;

    /// <summary>
    /// Wounded Anim feedback Transform 1
    /// </summary>
    [SerializeField]
    private AgeTransform feedbackWounded1Tfm;

    /// <summary>
    /// Wounded Anim Feedback Transform 2
    /// </summary>
    [SerializeField]
    private AgeTransform feedbackWounded2Tfm;

    /// <summary>
    /// The duration of hit animation
    /// </summary>
    [SerializeField]
    private float hitFeedbackDuration;

    /// <summary>
    /// Icon of the hero
    /// </summary>
    [SerializeField]
    private AgePrimitiveImage icon;

    /// <summary>
    /// Icon of the hero if it's dead
    /// </summary>
    [SerializeField]
    private AgePrimitiveImage deadHeroIconTransf;

    /// <summary>
    /// Level text of the hero
    /// </summary>
    [SerializeField]
    private AgePrimitiveLabel levelLabel;

    /// <summary>
    /// Crystal icon
    /// </summary>
    [SerializeField]
    private AgeTransform crystalIcon;

    /// <summary>
    /// Repair icon
    /// </summary>
    [SerializeField]
    private AgeTransform repairIcon;

    /// <summary>
    /// Operate icon
    /// </summary>
    [SerializeField]
    private AgeTransform operateIcon;

    /// <summary>
    /// Operate texture
    /// </summary>
    [SerializeField]
    private Texture2D operateTexture;

    /// <summary>
    /// Operate bonus texture
    /// </summary>
    [SerializeField]
    private Texture2D operateBonusTexture;

    /// <summary>
    /// Toggle that handles display of the hero panel
    /// </summary>
    [SerializeField]
    private AgeControlToggle toggle;

    /// <summary>
    /// Toggle that displays the hero stat panel
    /// </summary>
    [SerializeField]
    private AgeControlToggle togglePanel;

    /// <summary>
    /// AgeTransform of the heal button
    /// </summary>
    [SerializeField]
    private AgeTransform healButton;

    /// <summary>
    /// Reference to the heal cost label
    /// </summary>
    [SerializeField]
    private AgePrimitiveLabel healCostLabel;

    /// <summary>
    /// Reference to the heal icon
    /// </summary>
    [SerializeField]
    private AgePrimitiveImage healIcon;

    /// <summary>
    /// Background image
    /// </summary>
    [SerializeField]
    private AgePrimitiveImage backgroundPortrait;

    /// <summary>
    /// Image displayed is the hero is owned by another player
    /// </summary>
    [SerializeField]
    private AgePrimitiveImage otherPlayerForeground;

    /// <summary>
    /// Image displayed to opened the hero inventory
    /// </summary>
    [SerializeField]
    private AgeTransform openPanelButton;

    /// <summary>
    /// Health bar
    /// </summary>
    [SerializeField]
    private AgeTransform healthBar;

    /// <summary>
    /// Dead Hero Background image
    /// </summary>
    [SerializeField]
    private AgeTransform deadHeroBackground;

    /// <summary>
    /// Dead Hero icon texture
    /// </summary>
    [SerializeField]
    private Texture2D deadHeroIcon;

    /// <summary>
    /// Label that display the number of selection groups the hero belongs to
    /// </summary>
    [SerializeField]
    private AgePrimitiveLabel groupsLabels;

    /// <summary>
    /// Display the open army panel button
    /// </summary>
    [SerializeField]
    private AgeTransform openButton;

    /// <summary>
    /// Mob Level holder
    /// </summary>
    [SerializeField]
    private AgeTransform mobLevelHolder;

    /// <summary>
    /// Mob levels.
    /// </summary>
    [SerializeField]
    private AgeTransform[] mobLevels;

    /// <summary>
    /// Tamed Mob health bar
    /// </summary>
    [SerializeField]
    private AgeTransform tamedMobHealthBar;

    /// <summary>
    /// Tamed Mob Health
    /// </summary>
    [SerializeField]
    private AgeTransform tamedMobHealthTfm;

    /// <summary>
    /// Is level UP affordable
    /// </summary>
    private bool isLevelUpAffordable;

    /// <summary>
    /// Health component of the hero
    /// </summary>
    private Health heroHealth;

    /// <summary>
    /// Age Modifier color switch component
    /// </summary>
    private AgeModifierColorSwitch backgroundColorSwitch;

    private AgePrimitiveImage operateIconImage;
    private Color normalColor;
    private Color hoverColor;
    private Color onNormalColor;
    private Color hoverOnColor;
    private bool mouseIn;

    private bool isOwnedByLocalPlayer;

    /// <summary>
    /// A reference to the game control service
    /// </summary>
    private IGameControlService gameControlService;

    #region GUI Actions

    /// <summary>
    /// Open army panel button
    /// </summary>
    public AgeTransform OpenButton { get { return this.openButton; } }

    #endregion

    /// <summary>
    /// Bind the hero to this item panel
    /// </summary>
    public void Bind(Hero hero)
    {
        // Binding a different hero first drops every subscription to the previous one, so its
        // events stop refreshing this item.
        if (this.Hero != null && this.Hero != hero)
        {
            Diagnostics.LogWarning("HeroItem.Bind: still bound to {0}!", this.Hero.name);
            this.Unbind();
        }

        // Rebinding the same hero, including null onto null, returns here so handlers are never
        // subscribed twice.
        if (hero == this.Hero)
        {
            return;
        }

        if (this.gameControlService == null)
        {
            this.gameControlService = Services.GetService<IGameControlService>();
        }

        this.Hero = hero;
        if (hero != null)
        {
            // The Health component is cached so Unbind can detach its handlers through the same
            // reference after Hero is cleared.
            heroHealth = hero.GetComponent<Health>();
            this.Hero.GetSimWrapper().Refreshed += this.OnHeroRefreshed;
            heroHealth.OnHit += this.OnHeroHit;
            heroHealth.OnHealthChanged += this.OnHeroHealthChange;
            this.Hero.OnLevelUp += this.OnHeroLevelUp;
            this.Hero.OnHasCrystalChanged += this.Hero_OnHasCrystalChanged;
            // Tamed mob health, tame-level and death handlers are attached in Hero_OnMobTamed, not
            // here.
            this.Hero.OnMobTamed += this.Hero_OnMobTamed;
            // Ownership is captured at bind time, and RefreshContent reads it again on every
            // refresh.
            this.isOwnedByLocalPlayer = this.Hero.NetSyncElement.IsOwnedByLocalPlayer();
        }
    }

    /// <summary>
    /// Unbind the hero from this item panel
    /// </summary>
    public void Unbind()
    {
        this.isOwnedByLocalPlayer = false;
        if (this.Hero != null)
        {
            this.Hero.GetSimWrapper().Refreshed -= this.OnHeroRefreshed;
            this.Hero.OnLevelUp -= this.OnHeroLevelUp;
            this.Hero.OnHasCrystalChanged -= this.Hero_OnHasCrystalChanged;
            this.Hero.OnMobTamed -= this.Hero_OnMobTamed;
            // Detaches the mob handlers that Hero_OnMobTamed attaches to the currently tamed mob.
            if (this.Hero.TamedMob != null)
            {
                if (this.Hero.TamedMob.HealthCpnt != null)
                {
                    this.Hero.TamedMob.HealthCpnt.OnHealthChanged -= RefreshContent;
                }

                this.Hero.TamedMob.OnTameLevelUp -= RefreshContent;
            }
            this.Hero = null;
        }

        // Health handlers are removed through the cached component, outside the Hero check, so
        // they are detached even when Hero is already null.
        if (heroHealth != null)
        {
            heroHealth.OnHit -= this.OnHeroHit;
            heroHealth.OnHealthChanged -= this.OnHeroHealthChange;
            heroHealth = null;
        }
    }

    /// <summary>
    /// A null Hero marks a slot for a recently deceased hero: stats and controls are hidden and the
    /// dead background and icon are shown instead.
    /// </summary>
    public void RefreshContent()
    {
        this.isOwnedByLocalPlayer = this.Hero != null && this.Hero.NetSyncElement.IsOwnedByLocalPlayer();
        bool isEmpty = this.Hero == null;

        this.openPanelButton.Visible = !isEmpty;
        this.openPanelButton.Enable = this.isOwnedByLocalPlayer;

        this.healthBar.Visible = !isEmpty;
        this.levelLabel.AgeTransform.Visible = !isEmpty;

        this.togglePanel.AgeTransform.Enable = !isEmpty;
        this.toggle.enabled = !isEmpty;
        this.healButton.Visible = !isEmpty;

        this.backgroundPortrait.AgeTransform.Visible = !isEmpty;

        this.deadHeroBackground.Visible = isEmpty;
        this.deadHeroIconTransf.AgeTransform.Visible = isEmpty;
        
        if (!isEmpty)
        {
            // PercentRight takes a 0..100 value, so a health ratio of 0.25 gives 25.
            this.healthTfm.PercentRight = 100 * heroHealth.GetHealthRatio();
            this.levelLabel.Text = AgeLocalizer.Instance.LocalizeString("%HeroLevelLabel").Replace("$HeroLevel", this.Hero.Level.ToString());

            if (this.Hero.TamedMob != null && this.Hero.TamedMob.HealthCpnt != null)
            {
                this.tamedMobHealthTfm.PercentRight = 100 * this.Hero.TamedMob.HealthCpnt.GetHealthRatio();
            }

            if (this.isOwnedByLocalPlayer)
            {
                // The label modifiers run only on a change of affordability: they start when level
                // up becomes affordable and run reversed when it stops being affordable. An
                // unchanged state leaves the animation as it is.
                var wasAffordable = this.isLevelUpAffordable;
                HeroLevelConfig nextLevelConfig = this.Hero.GetNextLevelConfig();
                // A null next-level config counts as not affordable.
                this.isLevelUpAffordable = nextLevelConfig != null && Player.LocalPlayer.FoodStock >= nextLevelConfig.FoodCost;
                if (!wasAffordable && this.isLevelUpAffordable)
                {
                    this.levelLabel.AgeTransform.StartAllModifiers(true);
                }
                else if (wasAffordable && !this.isLevelUpAffordable)
                {
                    this.levelLabel.AgeTransform.StartAllModifiers(false);
                }
            }

            this.openButton.Visible = this.isOwnedByLocalPlayer;
            this.crystalIcon.Visible = this.Hero.HasCrystal;
            this.repairIcon.Visible = this.Hero.RepairingModule != null;
            this.operateIcon.Visible = this.Hero.OperatingModule != null;

            this.mobLevelHolder.Visible = this.Hero.TamedMob != null && this.Hero.TamedMob.HealthCpnt.IsAlive();
            this.tamedMobHealthBar.Visible = this.mobLevelHolder.Visible;
            if (this.mobLevelHolder.Visible)
            {
                for (int i = 0; i < this.mobLevels.Length; i++)
                {
                    // TameLevel 1 shows no pips, and TameLevel 3 shows mobLevels[0] and
                    // mobLevels[1].
                    this.mobLevels[i].Visible = i < this.Hero.TamedMob.TameLevel - 1;
                }
            }

            IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

            GuiElement guiElement;
            if (guiPanelHelper.TryGetGuiElement(this.Hero.Config.Name, out guiElement))
            {
                Texture2D textureIcon;
                if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out textureIcon))
                {
                    this.icon.Image = textureIcon;
                }

                this.nameLabel.Text = this.Hero.LocalizedName;
            }

            // When no icon was found and none was set earlier, a transparent texture fills the
            // image.
            if (this.icon.Image == null)
            {
                this.icon.Image = GuiManager.GetTransparentTexture();
            }

            // Lists the index of each hero group that contains the hero's config name, each
            // followed by a space. Membership in groups 0 and 2 gives "0 2 ".
            string groupString = string.Empty;
            for (int i = 0; gameControlService.HeroGroups != null && i < gameControlService.HeroGroups.Length; i++)
            {
                if (gameControlService.HeroGroups[i] != null && gameControlService.HeroGroups[i].Contains(this.Hero.Config.Name))
                {
                    groupString += i.ToString() + " ";
                }
            }

            this.groupsLabels.Text = groupString;

            UpdateHealButton();

            // operateIconImage is fetched in Awake, so RefreshContent must not run before Awake.
            this.operateIconImage.Image = this.Hero.HasOperatingBonus ? this.operateBonusTexture : this.operateTexture;
        }
        else
        {
            this.deadHeroIconTransf.Image = this.deadHeroIcon;

            this.mobLevelHolder.Visible = false;
            this.tamedMobHealthBar.Visible = false;
        }

        // An empty slot has isOwnedByLocalPlayer false, so dead slots also show this foreground
        // and are disabled.
        this.otherPlayerForeground.AgeTransform.Visible = !this.isOwnedByLocalPlayer;

        GetComponent<AgeTransform>().Enable = this.isOwnedByLocalPlayer;
    }

    /// <summary>
    /// The heal button shows only when the ship allows healing and the hero or its tamed mob is
    /// below full health. With a gamepad, the hero must also be selected.
    /// </summary>
    private void UpdateHealButton()
    {
        if (this.Hero == null)
        {
            healButton.Visible = false;
            return;
        }

        Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
        healButton.Visible = !dungeon.ShipConfig.ForbidHeal && (!this.heroHealth.IsFullLive() || (this.Hero.TamedMob != null && !this.Hero.TamedMob.HealthCpnt.IsFullLive()));

        if (Services.GetService<IInputService>().CurrentControlScheme == ControlScheme.GamePad)
        {
            if (!Hero.SelectedHeroes.Contains(this.Hero))
            {
                healButton.Visible = false;
            }
        }

        if (healButton.Visible)
        {
            float healCost = this.Hero.GetHealFoodCost();
            this.healCostLabel.Text = healCost.ToString();
            // The cost turns red when the food stock is below it, so a cost of 20 with a stock of
            // 15 is red.
            if (Player.LocalPlayer.FoodStock < healCost)
            {
                this.healCostLabel.TintColor = Color.red;
                this.healIcon.TintColor = Color.red;
            }
            else
            {
                this.healCostLabel.TintColor = Color.green;
                this.healIcon.TintColor = Color.green;
            }
        }

        // A remote player's hero can still show the button, but it cannot be clicked.
        healButton.Enable = this.isOwnedByLocalPlayer;
    }

    /// <summary>
    /// Set the panel to its initial state, hide hero stats panel
    /// </summary>
    public void Reset()
    {
        this.togglePanel.State = false;
    }

    /// <summary>
    /// Sets the selection toggle, always closes the stats toggle, and then reevaluates the heal
    /// button, whose gamepad visibility depends on selection.
    /// </summary>
    public void SetState(bool state)
    {
        this.toggle.State = state;
        this.togglePanel.State = false;
        UpdateHealButton();
    }

    /// <summary>
    /// Set the hero stat panel toggle state
    /// </summary>
    public void RefreshHeroStatsPanelToggle()
    {
        HeroStatsPanel heroStatsPanel = SingletonManager.Get<HeroStatsPanel>(false);
        this.togglePanel.State = (heroStatsPanel != null && heroStatsPanel.BoundHero == this.Hero && heroStatsPanel.IsVisible && !heroStatsPanel.IsHiding);
    }

    /// <summary>
    /// The four background colors are read once here, and LateUpdate writes them back to the color
    /// switch every frame.
    /// </summary>
    protected virtual void Awake()
    {
        this.toggle = GetComponent<AgeControlToggle>();
        this.togglePanel = this.togglePanel.GetComponent<AgeControlToggle>();
        this.backgroundColorSwitch = this.backgroundPortrait.GetComponent<AgeModifierColorSwitch>();
        this.operateIconImage = this.operateIcon.GetComponent<AgePrimitiveImage>();
        this.normalColor = backgroundColorSwitch.NormalColor;
        this.onNormalColor = backgroundColorSwitch.OnColor;
        this.hoverColor = backgroundColorSwitch.HoverColor;
        this.hoverOnColor = backgroundColorSwitch.HoverOnColor;
    }

    #region Events

    private void OnHeroRefreshed(object sender)
    {
        this.RefreshContent();
    }

    private void OnHeroHealthChange()
    {
        this.RefreshContent();
    }

    private void Hero_OnMobTamed(Mob newMob, Mob oldMob)
    {
        if (oldMob != null)
        {
            if (oldMob.HealthCpnt != null)
            {
                oldMob.HealthCpnt.OnHealthChanged -= RefreshContent;
            }

            oldMob.OnTameLevelUp -= RefreshContent;
            oldMob.OnMobDeath -= TamedMob_OnMobDeath;
        }

        newMob.OnTameLevelUp += RefreshContent;
        newMob.OnMobDeath += TamedMob_OnMobDeath;

        if (newMob.HealthCpnt != null)
        {
            newMob.HealthCpnt.OnHealthChanged += RefreshContent;
        }
    }

    private void OnHeroHit(AttackInfo hit)
    {
        // Cancelling the pending call restarts the timer, so an earlier hit cannot hide the flash
        // of a later one too soon.
        this.CancelInvoke("HitFeedbackEnd");

        this.feedbackTfm.Alpha = 1;
        // Invoke finds HitFeedbackEnd by name, so renaming that method stops the feedback from
        // hiding.
        this.Invoke("HitFeedbackEnd", this.hitFeedbackDuration);
    }

    /// <summary>
    /// Hide the hit feedback
    /// </summary>
    private void HitFeedbackEnd()
    {
        this.feedbackTfm.Alpha = 0;
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Select the bound hero
    /// </summary>
    public void SelectHero()
    {
        // Only heroes owned by the local player can be selected. Any other hero logs a warning and
        // is left unselected.
        if (!isOwnedByLocalPlayer)
        {
            Diagnostics.LogWarning(this.Hero.name+" > HeroPanel.SelectHero: owned by another player!");
            return;
        }
        this.Hero.Select(true, true, true);
        this.toggle.State = true;
        IGuiService guiService = Services.GetService<IGuiService>();
        Diagnostics.Assert(guiService != null, "Unable to access GuiPanelHelper");

        InventoryPanel inventoryPanel = SingletonManager.Get<InventoryPanel>(true);
        if (inventoryPanel != null && inventoryPanel.IsVisible)
        {
            inventoryPanel.OnHeroSelected(this.Hero);
        }
    }

    /// <summary>
    /// Callback when you left click on the mouse
    /// </summary>
    private void OnLeftClick()
    {
        if (this.Hero != null)
        {
            this.SelectHero();
        }
    }

    /// <summary>
    /// Callback when you right click on the mouse
    /// </summary>
    private void OnRightClick()
    {
        this.ToggleHeroStatsPanelDisplay();
    }

    /// <summary>
    /// Callback when you left click on the toggle button
    /// </summary>
    private void OnHeroesButtonClick()
    {
        this.ToggleHeroStatsPanelDisplay();
    }

    private void OnHeroLevelUp()
    {
        this.RefreshContent();
    }

    private void TamedMob_OnMobDeath(Mob mob)
    {
        this.RefreshContent();
    }

    private void Hero_OnHasCrystalChanged(bool hasCrystal)
    {
        // Updates only the crystal icon, without a full refresh.
        this.crystalIcon.Visible = hasCrystal;
    }

    private void OnHealButtonClick()
    {
        // Ownership is checked again at click time instead of using the cached flag.
        if (this.Hero != null && this.Hero.NetSyncElement.IsOwnedByLocalPlayer())
        {
            this.Hero.Heal();
        }
    }

    private void OnMouseEnter()
    {
        mouseIn = true;
    }

    private void OnMouseLeave()
    {
        mouseIn = false;
    }

    void LateUpdate()
    {
        if (this.Hero != null && this.Hero.HealthCpnt != null)
        {
            var hp = this.Hero.HealthCpnt.GetHealthRatio();
            var selected = Hero.SelectedHeroes.Contains(this.Hero);
            // LowHealthValue is compared with the health ratio, the same value that RefreshContent
            // scales by 100 for the bar.
            if (hp < this.Hero.LowHealthValue)
            {
                this.feedbackWounded1Tfm.Visible = true;
                this.feedbackWounded2Tfm.Visible = true;
            }
            else
            {
                this.feedbackWounded1Tfm.Visible = false;
                this.feedbackWounded2Tfm.Visible = false;
            }

            // The tint is one of four colors, chosen by whether the hero is selected and whether
            // the mouse is over the item.
            if (selected)
            {
                backgroundPortrait.TintColor = mouseIn ? hoverOnColor : onNormalColor;
            }
            else
            {
                backgroundPortrait.TintColor = mouseIn ? hoverColor : normalColor;
            }

            // The switch colors are reset every frame to the values cached in Awake, so any other
            // change to them lasts at most one frame.
            backgroundColorSwitch.NormalColor = normalColor;
            backgroundColorSwitch.HoverColor = hoverColor;
            backgroundColorSwitch.HoverOnColor = hoverOnColor;
            backgroundColorSwitch.OnColor = onNormalColor;
        }
    }

    #endregion

    /// <summary>
    /// Select the hero if it is not selected, and toggle the hero stat panel display
    /// Else, toggle the hero stat panel display.
    /// </summary>
    private void ToggleHeroStatsPanelDisplay()
    {
        if (this.Hero != null)
        {
            // If this hero is not the only one selected, it is selected, and the stats panel opens
            // only when the selection then holds exactly one hero. If it already is the only one
            // selected, the panel is toggled.
            if (Hero.SelectedHeroes.Count != 1 || Hero.SelectedHeroes[0] != this.Hero)
            {
                this.SelectHero();
                if (Hero.SelectedHeroes.Count == 1)
                {
                    Services.GetService<IGameControlService>().SetHeroStatsPanelDisplay(true, true, true);
                }
            }
            else if (Hero.SelectedHeroes.Count == 1)
            {
                Services.GetService<IGameControlService>().ToggleHeroStatsPanelDisplay();
            }
        }
    }
}
