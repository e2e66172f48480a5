/*
 * Shows one hero row with a portrait, a level and tables of active and passive skills. Bind stores
 * the hero and subscribes the row to several events: skill changes on every active recruited hero
 * of all players, the bound hero's sim refresh and level-up, and the dungeon FIDS change. Each of
 * these rebuilds the row through RefreshContent. Unbind removes the same handlers, using the hero
 * list captured at Bind, and unbinds the skill items. RefreshSkills resets preview levels, unbinds
 * the old items, then reserves and fills the table children, with passive skills capped at
 * maxPassiveSkills. Under the joystick scheme, select events on the skill items toggle the row
 * border through Selected.
 */
using UnityEngine;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using Cyrotor;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Framework;

public class HeroSkillsPadLine : MonoBehaviour
{
    #region Exposed to inspector

    // Hero portrait
    [SerializeField]
    private AgePrimitiveImage heroPortrait;

    [SerializeField]
    private AgeTransform activeSkillsTable;
    [SerializeField]
    private AgeTransform passiveSkillsTable;

    [SerializeField]
    private Transform activeSkillPfb;

    [SerializeField]
    private Transform passiveSkillPfb;

    [SerializeField]
    private AgePrimitiveLabel levelLabel;

    [SerializeField]
    private AgeTransform borders;

    #endregion Exposed to inspector

    #region Private variables
    private Selectable previousPassiveSkillSelected;
    #endregion Private variables


    #region Constants
    /// <summary>
    /// Starts at int.MaxValue and is set by Bind to the index the caller passes.
    /// </summary>
    protected int heroIndex = int.MaxValue;

    /// <summary>
    /// Icon size requested for the portrait texture in RefreshContent.
    /// </summary>
    private StaticString portraitSize = GuiPanel.IconSize.Small;

    // Skills count.
    private int maxPassiveSkills = 12;

    // List of the skills to display.
    private List<PassiveSkill> clampedPassiveSkills = new List<PassiveSkill>();
    #endregion Constants

    #region Getters / Setters
    public Hero BoundHero
    {
        get;
        private set;
    }

    /// <summary>
    /// A snapshot taken in Bind. Unbind detaches from this same list, so heroes recruited after
    /// Bind are never subscribed.
    /// </summary>
    private List<Hero> allHeroes;

    bool selected = false;
    /// <summary>
    /// The setter also sets the border visibility, so the border always mirrors the value.
    /// </summary>
    public bool Selected
    {
        get { return selected; }
        set 
        { 
            selected = value;
            borders.Visible = selected;
        }
    }

    #endregion Getters / Setters

    #region Cache

    /// <summary>
    /// Bind the specified hero onto this line.
    /// </summary>
    /// <param name="hero">Hero.</param>
    /// <param name="index">Index.</param>
    /// <param name="parentTooltipDock">Tooltip dock.</param>
    public void Bind(Hero hero, int index, AgeTransform parentTooltipDock)
    {
        BoundHero = hero;
        heroIndex = index;
        tooltipDock = parentTooltipDock;

        // The GUI service is fetched once and then kept for later RefreshContent calls.
        if (this.guiService == null)
        {
            this.guiService = Services.GetService<IGuiService>();
        }
        // Any recruited hero's skill change, not only the bound hero's, triggers a refresh of this
        // row; null entries are skipped.
        allHeroes = Hero.GetAllPlayersActiveRecruitedHeroes();
        for (int i = 0; i < allHeroes.Count; ++i)
        {
            if (allHeroes[i] != null)
            {
                allHeroes[i].OnSkillsChanged += OnHeroSkillsChanged;
            }
        }
        BoundHero.OnSimRefreshed += OnHeroSimRefreshed;
        BoundHero.OnLevelUp += OnHeroLevelUp;
        Services.GetService<IGameEventService>().OnDungeonFIDSChanged += OnDungeonFIDSChanged;

        // Every bind starts the row unselected, with its border hidden.
        Selected = false;
    }

    public void Unbind()
    {
        // Needs a prior Bind, because BoundHero and allHeroes are used without null checks.
        BoundHero.OnSimRefreshed -= OnHeroSimRefreshed;
        BoundHero.OnLevelUp -= OnHeroLevelUp;

        Services.GetService<IGameEventService>().OnDungeonFIDSChanged -= OnDungeonFIDSChanged;
        for (int i = 0; i < allHeroes.Count; ++i)
        {
            if (allHeroes[i] != null)
            {
                allHeroes[i].OnSkillsChanged -= OnHeroSkillsChanged;
            }
        }

        // Skill items are unbound while BoundHero is still set; it is cleared last.
        UnbindActiveSkillItems();
        UnbindPassiveSkillItems();
        BoundHero = null;
    }

    public void RefreshContent()
    {
        // Guards calls made with no hero bound, such as calls after Unbind.
        if (BoundHero == null)
        {
            return;
        }

        // Portrait
        GuiElement guiElement = null;
        Texture2D texture2D = null;

        // The portrait is replaced only if both the element lookup and the texture lookup succeed.
        if (this.guiService.GuiPanelHelper.TryGetGuiElement(BoundHero.Config.Name, out guiElement))
        {
            if (this.guiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, this.portraitSize, out texture2D))
                this.heroPortrait.Image = texture2D;
        }

        // Level
        if (BoundHero != null)
        {
            // The label is shown and set to the hero's current level on every refresh.
            this.levelLabel.AgeTransform.Visible = true;
            this.levelLabel.Text = BoundHero.Level.ToString();
        }

        this.RefreshSkills();
    }
    #endregion Cache

    #region Rendering

    /// <summary>
    /// The tooltip dock
    /// </summary>
    private AgeTransform tooltipDock;

    private void AssignTooltipToItem(AgeTransform itemTransform)
    {
        AgeTooltip ageTooltip = itemTransform.AgeTooltip;
        if (ageTooltip != null)
        {
            ageTooltip.Anchor = this.tooltipDock;
            ageTooltip.AnchorMode = AgeTooltipAnchorMode.Elbow;
        }
    }

    /// <summary>
    /// Refreshes the content of this page with the skills that the hero has.
    /// </summary>
    private void RefreshSkills()
    {
        
        // Every filtered skill's PreviewLevel is set to 0 before the items are rebuilt.
        foreach (ActiveSkill skill in this.BoundHero.FilteredActiveSkills)
        {
            skill.PreviewLevel = 0;
        }

        foreach (PassiveSkill skill in this.BoundHero.FilteredPassiveSkills)
        {
            skill.PreviewLevel = 0;
        }
        
        // ===================================
        // Active Skills
        // ===================================
        UnbindActiveSkillItems();
        // The old items were unbound just above, so reused children drop their previous bindings
        // and joystick handlers. This call ensures enough children exist, and RefreshChildrenIList
        // then calls RefreshActiveSkillItem for each skill.
        this.activeSkillsTable.ReserveChildren(this.BoundHero.FilteredActiveSkills.Count, this.activeSkillPfb, "ActiveSkillItem");
        this.activeSkillsTable.RefreshChildrenIList(this.BoundHero.FilteredActiveSkills, this.RefreshActiveSkillItem, true, false);

        // ===================================
        // Passive
        // ===================================
        UnbindPassiveSkillItems();
        this.clampedPassiveSkills.Clear();
        // Takes at most maxPassiveSkills entries in order. Example: 15 passives show the first 12,
        // and 5 passives show all 5.
        for (int j = 0; j < this.maxPassiveSkills && j < this.BoundHero.FilteredPassiveSkills.Count; ++j)
        {
            this.clampedPassiveSkills.Add(this.BoundHero.FilteredPassiveSkills[j]);
        }

        this.passiveSkillsTable.ReserveChildren(this.clampedPassiveSkills.Count, this.passiveSkillPfb, "PassiveSkillItem");
        passiveSkillsTable.RefreshChildrenIList(this.clampedPassiveSkills, this.RefreshPassiveSkillItem, true, false);
        
    }

    /// <summary>
    /// Refreshes the active skill item.
    /// </summary>
    /// <param name="tableItem">Table item.</param>
    /// <param name="activeSkill">Active skill.</param>
    /// <param name="index">Index.</param>
    private void RefreshActiveSkillItem(AgeTransform tableItem, ActiveSkill activeSkill, int index)
    {
        ActiveSkillItem activeSkillItem = tableItem.GetComponent<ActiveSkillItem>();
        // Binds the item to the row's hero, this skill and its table index before refreshing its
        // display.
        activeSkillItem.Bind(this.BoundHero, activeSkill, index, true);
        activeSkillItem.RefreshContent();

        AssignTooltipToItem(activeSkillItem.GetComponent<AgeTransform>());
        // Handlers are added only under the joystick scheme; UnbindActiveSkillItems removes them
        // under the same check.
        if (Services.GetService<IInputService>().CurrentControlScheme == ControlScheme.Joystick)
        {
            AGERowSelectable selectable = activeSkillItem.GetComponent<AGERowSelectable>();
            if (selectable != null)
            {
                selectable.OnSelectEvent += Selectable_OnSelectEvent;
                selectable.OnUnselectEvent += Selectable_OnUnselectEvent;
            }
        }
    }

    /// <summary>
    /// Refreshes the passive skill item.
    /// </summary>
    /// <param name="tableItem">Table item.</param>
    /// <param name="passiveSkill">Passive skill.</param>
    /// <param name="index">Index.</param>
    private void RefreshPassiveSkillItem(AgeTransform tableItem, PassiveSkill passiveSkill, int index)
    {
        PassiveSkillItem passiveSkillItem = tableItem.GetComponent<PassiveSkillItem>();
        passiveSkillItem.Bind(this.BoundHero, passiveSkill);
        passiveSkillItem.RefreshContent();

        AssignTooltipToItem(passiveSkillItem.GetComponent<AgeTransform>());
        // Same joystick wiring as for active items; UnbindPassiveSkillItems removes it.
        if (Services.GetService<IInputService>().CurrentControlScheme == ControlScheme.Joystick)
        {
            AGERowSelectable selectable = passiveSkillItem.GetComponent<AGERowSelectable>();
            if (selectable != null)
            {
                selectable.OnSelectEvent += Selectable_OnSelectEvent;
                selectable.OnUnselectEvent += Selectable_OnUnselectEvent;
            }
        }
    }

    void Selectable_OnSelectEvent(AGESelectable obj)
    {
        // Selecting any skill item in the row marks the whole row selected and shows its border.
        Selected = true;
    }

    void Selectable_OnUnselectEvent(AGESelectable obj)
    {
        // Unselecting an item clears the row selection and hides the border.
        Selected = false;
    }

    private void UnbindActiveSkillItems()
    {
        // The scheme is read once, and handlers are removed only if it is currently the joystick.
        ControlScheme controlScheme = Services.GetService<IInputService>().CurrentControlScheme;

        List<ActiveSkillItem> items = this.activeSkillsTable.GetChildren<ActiveSkillItem>();
        for (int i = 0; i < items.Count; ++i)
        {
            items[i].Unbind();
            if (controlScheme == ControlScheme.Joystick)
            {
                AGERowSelectable selectable = items[i].GetComponent<AGERowSelectable>();
                if (selectable != null)
                {
                    selectable.OnSelectEvent -= Selectable_OnSelectEvent;
                    selectable.OnUnselectEvent -= Selectable_OnUnselectEvent;
                }
            }
        }
    }

    private void UnbindPassiveSkillItems()
    {
        ControlScheme controlScheme = Services.GetService<IInputService>().CurrentControlScheme;

        // Unbinds every PassiveSkillItem that is currently a child of the table, whether it is in
        // use or not.
        List<PassiveSkillItem> items = this.passiveSkillsTable.GetChildren<PassiveSkillItem>();
        for (int i = 0; i < items.Count; ++i)
        {
            items[i].Unbind();
            if (controlScheme == ControlScheme.Joystick)
            {
                AGERowSelectable selectable = items[i].GetComponent<AGERowSelectable>();
                if (selectable != null)
                {
                    selectable.OnSelectEvent -= Selectable_OnSelectEvent;
                    selectable.OnUnselectEvent -= Selectable_OnUnselectEvent;
                }
            }
        }
    }
    #endregion Rendering

    #region Behaviors

    private AgeTransform heroLevelUpButton;
    private AgePrimitiveLabel heroLevelUpCostLabel;

    private IGuiService guiService;
    #endregion Behaviors

    #region Listeners

    /// <summary>
    /// Listener on hero skills changed.
    /// </summary>
    private void OnHeroSkillsChanged()
    {
        // Every listener rebuilds the whole row: portrait, level and both skill tables.
        this.RefreshContent();
    }

    private void OnHeroSimRefreshed()
    {
        this.RefreshContent();
    }

    private void OnHeroLevelUp()
    {
        this.RefreshContent();
    }

    private void OnDungeonFIDSChanged()
    {
        RefreshContent();
    }
    #endregion Listeners


}
