/*
 * Shows one hero's stats, biography, equipment and skill lists, and previews what the next
 * level-up or a compared item would change. Bind resets the passive scroll state and fills the
 * biography. Show and OnShow hook inventory, skill-change and right-click events, which Hide and
 * OnHide release; the inventory and skill events only set NeedRefresh, so the next RefreshContent
 * redraws. RefreshSkillsTables clears every skill's preview level, marks previews from either the
 * next level or the compared item, then rebuilds both tables. The passive table shows at most six
 * skills through a window that the scroll handlers move one step at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class HeroStatsPanel : HeroStatsBasePanel, IPopupMenuPanel
{
    [SerializeField]
    private AgePrimitiveLabel heroBiography;

    [SerializeField]
    private AgeControlScrollView heroBiographyScrollView;

    [SerializeField]
    private AGESelectable heroBiographySelectable;

    [SerializeField]
    private AgeTransform activeSkillsTable;

    [SerializeField]
    private AgeTransform passiveSkillsTable;

    [SerializeField]
    private Transform activeSkillPfb;

    [SerializeField]
    private Transform passiveSkillPfb;

    [SerializeField]
    private AgeTransform newActiveSkillIcon;

    [SerializeField]
    private AgeTransform newPassiveSkillIcon;

    [SerializeField]
    private AgeTransform scrollRightButton;

    [SerializeField]
    private AgeTransform scrollLeftButton;

    [SerializeField]
    private AGESelectable defaultSelectable;

    [SerializeField]
    private AgePrimitiveLabel xboxEquipInputLabel;

    [SerializeField]
    private AGESelectable passiveSkillScrollLeft;

    [SerializeField]
    private AGESelectable passiveSkillScrollRight;

    [SerializeField]
    private AgeTransform gameMenuIndication;

    [SerializeField]
    private HeroEquipementBasePanel equipmentPanel;

    /// <summary>
    /// Index in FilteredPassiveSkills of the first passive skill shown in the table.
    /// </summary>
    private int passiveSkillShowIndex;

    /// <summary>
    /// Passive slots held back for the new-skill icon: 0 normally, 1 while that icon is shown with
    /// six or more passive skills.
    /// </summary>
    private int scrollModifier;

    /// <summary>
    /// Last passive row that got gamepad focus, selected again after a scroll so focus stays on the
    /// same slot.
    /// </summary>
    private Selectable previousPassiveSkillSelected;

    /// <summary>
    /// Slot count of the passive window, also the number of children reserved in the passive table.
    /// </summary>
    private int passiveSkillMaxShowCount = 6;

    public AgePrimitiveLabel XboxEquipInputLabel
    {
        get
        {
            return this.xboxEquipInputLabel;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        IInputService service = Services.GetService<IInputService>();
        // Only the mouse scheme makes this panel the registered HeroPanel instance and registers
        // its equipment panel; under the Xbox360 scheme HeroesPadPanel registers itself as
        // HeroPanel instead.
        if (service.CurrentControlScheme == ControlScheme.Mouse)
        {
            SingletonManager.RegisterInstance(this, typeof(HeroPanel));
            SingletonManager.RegisterInstance(this.equipmentPanel, null);
        }
    }

    public override void Bind(Hero hero, int index)
    {
        base.Bind(hero, index);
        this.equipmentPanel.Bind(hero, null);
        // Each bind starts the passive window at the first skill with no slot reserved for the
        // new-skill icon.
        this.scrollModifier = 0;
        this.passiveSkillShowIndex = 0;
        this.RefreshHeroBiography();
    }

    public override void Unbind()
    {
        base.Unbind();
        // Skill items are unbound before the equipment panel, and unbinding passive items also
        // detaches their gamepad select handlers.
        this.UnbindActiveSkillItems();
        this.UnbindPassiveSkillItems();
        this.equipmentPanel.Unbind();
    }

    public override void Show(params object[] parameters)
    {
        // The handler is added before base.Show and removed in Hide, so inventory selections only
        // reach this panel while it is shown.
        this.gameEventService.OnItemListSelected += this.InventoryListPanel_OnItemSelected;
        base.Show(parameters);
        this.equipmentPanel.Show(parameters);
    }

    public override void Hide(bool instant = false)
    {
        if (this.gameEventService != null)
        {
            this.gameEventService.OnItemListSelected -= this.InventoryListPanel_OnItemSelected;
        }
        base.Hide(instant);
    }

    public override void RefreshContent()
    {
        // Nothing is drawn without a bound hero, because the base refresh, the skill tables and
        // the equipment panel all work on BoundHero.
        if (this.BoundHero == null)
        {
            return;
        }
        base.RefreshContent();
        this.RefreshSkillsTables();
        this.equipmentPanel.RefreshContent();
    }

    /// <summary>
    /// Passes the chosen inventory item to the equipment panel, then recomputes stat bonuses and
    /// skill previews, both of which read the equipment panel's compared item.
    /// </summary>
    public void SetSelectedInventoryItem(InventoryItem item)
    {
        this.equipmentPanel.SelectedInventoryItem = item;
        this.RefreshStatBonuses();
        this.RefreshSkillsTables();
    }

    /// <summary>
    /// Same as SetSelectedInventoryItem, for the item under the pointer.
    /// </summary>
    public void SetHoveredInventoryItem(InventoryItem item)
    {
        this.equipmentPanel.HoveredInventoryItem = item;
        this.RefreshStatBonuses();
        this.RefreshSkillsTables();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        PopupMenuPanel.RegisterPopupMenuPanel(this);
        SingletonManager.Get<ResearchPanel>(true).Hide(false);
        SingletonManager.Get<ResearchingPanel>(true).Hide(false);
        List<Hero> heroes = this.GetReleventHeroList();
        // heroIndex is only used when it falls inside the relevant hero list; otherwise no hero is
        // selected here.
        if (heroes.Count > this.heroIndex)
        {
            heroes[this.heroIndex].Select(true, true, false);
        }
        // The heroes are kept in allHeroes so OnHide can unsubscribe from the same heroes
        // subscribed here.
        this.allHeroes = Hero.GetAllPlayersActiveRecruitedHeroes();
        for (int i = 0; i < this.allHeroes.Count; i++)
        {
            if (this.allHeroes[i] != null)
            {
                this.allHeroes[i].OnSkillsChanged += this.OnHeroSkillsChanged;
            }
        }
        this.HandleShowInTutorial();
        // Right-click closing is wired only for the mouse scheme and only when the event service
        // exists.
        if (this.inputService.CurrentControlScheme == ControlScheme.Mouse && this.gameEventService != null)
        {
            this.gameEventService.OnInGameClickDown += this.OnInGameClickDown;
        }
        yield return base.OnShow(parameters);
    }

    protected override IEnumerator OnHide(bool instant)
    {
        for (int i = 0; i < this.allHeroes.Count; i++)
        {
            if (this.allHeroes[i] != null)
            {
                this.allHeroes[i].OnSkillsChanged -= this.OnHeroSkillsChanged;
            }
        }
        // The gamepad scheme starts the game-menu indication modifiers; any other scheme removes
        // the right-click handler, which does nothing if it was never added, since removing an
        // absent delegate from a C# event is a no-op.
        if (this.inputService.CurrentControlScheme == ControlScheme.Xbox360)
        {
            this.gameMenuIndication.StartAllModifiers(false, false);
        }
        else if (this.gameEventService != null)
        {
            this.gameEventService.OnInGameClickDown -= this.OnInGameClickDown;
        }
        // Pairs with the registration at the start of OnShow.
        PopupMenuPanel.UnregisterPopupMenuPanel(this);
        yield return base.OnHide(instant);
    }

    public override void OnEscapeBehavior()
    {
        this.Hide(false);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // The portrait size is set only after base.OnLoad has finished.
        this.portraitSize = GuiPanel.IconSize.Large;
    }

    private void RefreshHeroBiography()
    {
        GuiElement guiElement;
        // A hero with no GUI element keyed by its config name keeps whatever biography text the
        // label already held.
        if (!base.GuiService.GuiPanelHelper.TryGetGuiElement(this.BoundHero.Config.Name, out guiElement))
        {
            return;
        }
        // Text and height are cleared first, so the label starts from zero height instead of from
        // the previous hero's size.
        this.heroBiography.Text = string.Empty;
        this.heroBiography.AgeTransform.Height = 0f;
        this.heroBiography.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
        // The biography is the localized description followed by the GetBackstories string.
        this.heroBiography.Text += this.GetBackstories();
        this.heroBiographyScrollView.ResetUp();
    }

    private void RefreshSkillsTables()
    {
        if (this.BoundHero == null)
        {
            return;
        }
        // The next level config may be null, which rules out the level-up preview branch below.
        HeroLevelConfig nextLevelConfig = this.BoundHero.GetNextLevelConfig();
        // Every preview level is zeroed first so previews from an earlier hover or compared item
        // never linger; the branches below only set previews on skills they touch.
        using (List<ActiveSkill>.Enumerator enumerator = this.BoundHero.FilteredActiveSkills.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Skill skill = enumerator.Current;
                skill.PreviewLevel = 0;
            }
        }
        using (List<PassiveSkill>.Enumerator enumerator2 = this.BoundHero.FilteredPassiveSkills.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                Skill skill = enumerator2.Current;
                skill.PreviewLevel = 0;
            }
        }
        // Both new-skill icons start hidden and turn on only when a previewed skill has no lesser
        // counterpart on the hero.
        this.newActiveSkillIcon.Visible = false;
        this.newPassiveSkillIcon.Visible = false;
        // The level-up preview takes priority: while the level-up button is hovered and a next
        // level exists, the compared item is ignored.
        if (nextLevelConfig != null && this.isMouseOverLevelUpButton)
        {
            // Each skill named by the next level is looked up and initialized; a null from
            // ActiveSkillLesserThan means no owned skill gets upgraded, so the new-skill icon
            // shows, otherwise that skill previews the config's level.
            if (nextLevelConfig.HasActiveSkills)
            {
                foreach (string name in nextLevelConfig.Skills)
                {
                    SkillConfig value = Databases.GetDatabase<SkillConfig>(false).GetValue(name);
                    value.Init();
                    ActiveSkill activeSkill = this.BoundHero.ActiveSkillLesserThan(value);
                    if (activeSkill == null)
                    {
                        this.newActiveSkillIcon.Visible = true;
                    }
                    else
                    {
                        activeSkill.PreviewLevel = value.Level;
                    }
                }
            }
            // The passive pass walks the same Skills list, using PassiveSkillLesserThan.
            if (nextLevelConfig.HasPassiveSkills)
            {
                foreach (string name2 in nextLevelConfig.Skills)
                {
                    SkillConfig value2 = Databases.GetDatabase<SkillConfig>(false).GetValue(name2);
                    value2.Init();
                    PassiveSkill passiveSkill = this.BoundHero.PassiveSkillLesserThan(value2);
                    if (passiveSkill == null)
                    {
                        this.newPassiveSkillIcon.Visible = true;
                    }
                    else
                    {
                        passiveSkill.PreviewLevel = value2.Level;
                    }
                }
            }
        }
        else if (this.equipmentPanel.ComparedItem != null && this.BoundHero.CanEquipItem(this.equipmentPanel.ComparedItem) && this.equipmentPanel.ComparedItem.ItemConfig.Skills != null && this.equipmentPanel.ComparedItem.ItemConfig.Skills.Length > 0)
        {
            // Item comparison applies only when the hero can equip the compared item and it
            // carries at least one skill; each skill goes to the active or passive side by
            // IsActive and is previewed as for a level-up.
            for (int j = 0; j < this.equipmentPanel.ComparedItem.ItemConfig.Skills.Length; j++)
            {
                SkillConfig value3 = Databases.GetDatabase<SkillConfig>(false).GetValue(this.equipmentPanel.ComparedItem.ItemConfig.Skills[j]);
                value3.Init();
                if (value3.IsActive)
                {
                    ActiveSkill activeSkill2 = this.BoundHero.ActiveSkillLesserThan(value3);
                    if (activeSkill2 == null)
                    {
                        this.newActiveSkillIcon.Visible = true;
                    }
                    else
                    {
                        activeSkill2.PreviewLevel = value3.Level;
                    }
                }
                else
                {
                    PassiveSkill passiveSkill2 = this.BoundHero.PassiveSkillLesserThan(value3);
                    if (passiveSkill2 == null)
                    {
                        this.newPassiveSkillIcon.Visible = true;
                    }
                    else
                    {
                        passiveSkill2.PreviewLevel = value3.Level;
                    }
                }
            }
        }
        if (this.newActiveSkillIcon.Visible)
        {
            // The icon sits just after the last active item; each slot is the icon width plus a 2
            // px gap, so a 40 px icon with 3 active skills gets a margin of 42 × 3 = 126.
            this.newActiveSkillIcon.PixelMarginLeft = (this.newActiveSkillIcon.Width + 2f) * (float)this.BoundHero.FilteredActiveSkills.Count;
        }
        if (this.newPassiveSkillIcon.Visible)
        {
            // The passive icon goes to slot min(5, count) at most, so with 8 passive skills and a
            // 40 px icon the margin is 42 × 5 = 210.
            this.newPassiveSkillIcon.PixelMarginLeft = (this.newPassiveSkillIcon.Width + 2f) * (float)Mathf.Min(this.passiveSkillMaxShowCount - 1, this.BoundHero.FilteredPassiveSkills.Count);
            // From six passive skills on, one slot is reserved for the icon and the window jumps
            // to the end: 8 skills gives index max(0, 8 − 6 + 1) = 3, showing skills 3 to 7 in
            // five slots.
            if (this.BoundHero.FilteredPassiveSkills.Count >= this.passiveSkillMaxShowCount)
            {
                this.scrollModifier = 1;
                this.passiveSkillShowIndex = Mathf.Max(0, this.BoundHero.FilteredPassiveSkills.Count - this.passiveSkillMaxShowCount + this.scrollModifier);
            }
        }
        else if (this.scrollModifier > 0)
        {
            // When the icon goes away, the reserved slot is released and the window shows the last
            // six: 8 skills gives index 2. This runs only when a slot was reserved, so a window
            // the user scrolled survives other refreshes.
            this.scrollModifier = 0;
            this.passiveSkillShowIndex = Mathf.Max(0, this.BoundHero.FilteredPassiveSkills.Count - this.passiveSkillMaxShowCount);
        }
        // All active skills are shown; old items are unbound before the table is refilled.
        this.UnbindActiveSkillItems();
        this.activeSkillsTable.ReserveChildren(this.BoundHero.FilteredActiveSkills.Count, this.activeSkillPfb, "ActiveSkillItem");
        this.activeSkillsTable.RefreshChildrenArray<ActiveSkill>(this.BoundHero.FilteredActiveSkills.ToArray(), new AgeTransform.RefreshTableItem<ActiveSkill>(this.RefreshActiveSkillItem), true, false);
        // Visible passive count is the window size minus any reserved slot, capped by the list
        // length.
        int count = Mathf.Min(this.passiveSkillMaxShowCount - this.scrollModifier, this.BoundHero.FilteredPassiveSkills.Count);
        // List.GetRange throws when the window runs past the list end, so in that case the passive
        // table keeps its previous rows.
        if (this.passiveSkillShowIndex + count <= this.BoundHero.FilteredPassiveSkills.Count)
        {
            List<PassiveSkill> range = this.BoundHero.FilteredPassiveSkills.GetRange(this.passiveSkillShowIndex, count);
            this.UnbindPassiveSkillItems();
            // The full window size is reserved however many skills the range holds.
            this.passiveSkillsTable.ReserveChildren(this.passiveSkillMaxShowCount, this.passiveSkillPfb, "PassiveSkillItem");
            this.passiveSkillsTable.RefreshChildrenArray<PassiveSkill>(range.ToArray(), new AgeTransform.RefreshTableItem<PassiveSkill>(this.RefreshPassiveSkillItem), true, false);
        }
        // Scroll buttons appear only when passive skills outnumber the window;
        // UpdateScrollButtonVisibility then narrows this under the gamepad scheme.
        bool visible = this.BoundHero.FilteredPassiveSkills.Count > this.passiveSkillMaxShowCount;
        this.scrollRightButton.Visible = visible;
        this.scrollLeftButton.Visible = visible;
        this.UpdateScrollButtonVisibility();
    }

    /// <summary>
    /// Called before the active table is refilled and from Unbind.
    /// </summary>
    private void UnbindActiveSkillItems()
    {
        List<ActiveSkillItem> children = this.activeSkillsTable.GetChildren<ActiveSkillItem>(true);
        for (int i = 0; i < children.Count; i++)
        {
            children[i].Unbind();
        }
    }

    private void UnbindPassiveSkillItems()
    {
        List<PassiveSkillItem> children = this.passiveSkillsTable.GetChildren<PassiveSkillItem>(true);
        for (int i = 0; i < children.Count; i++)
        {
            children[i].Unbind();
            // The select handler is removed only under the gamepad scheme, matching where
            // RefreshPassiveSkillItem adds it, so repeated refreshes do not stack handlers on a
            // row.
            if (this.inputService.CurrentControlScheme == ControlScheme.Xbox360)
            {
                children[i].RowSelectable.OnSelectEvent -= this.RowSelectable_OnSelectEvent;
            }
        }
    }

    /// <summary>
    /// Callback from RefreshChildrenArray: binds a row to its active skill and index, then redraws
    /// it.
    /// </summary>
    private void RefreshActiveSkillItem(AgeTransform tableItem, ActiveSkill activeSkill, int index)
    {
        ActiveSkillItem component = tableItem.GetComponent<ActiveSkillItem>();
        component.Bind(this.BoundHero, activeSkill, index, true);
        component.RefreshContent();
    }

    private void RefreshPassiveSkillItem(AgeTransform tableItem, PassiveSkill passiveSkill, int index)
    {
        PassiveSkillItem component = tableItem.GetComponent<PassiveSkillItem>();
        component.Bind(this.BoundHero, passiveSkill);
        component.RefreshContent();
        // On the gamepad the row gets its slot within the visible window, 0 to 5, which
        // RowSelectable_OnSelectEvent uses to find the edge rows.
        if (this.inputService.CurrentControlScheme == ControlScheme.Xbox360)
        {
            component.RowSelectable.Index = index;
            component.RowSelectable.OnSelectEvent += this.RowSelectable_OnSelectEvent;
        }
    }

    /// <summary>
    /// Runs when a passive row gets gamepad focus. With more skills than slots, the left scroll
    /// selectable is registered when slot 0 is selected while it is unregistered, and the right one
    /// likewise for slot 5; in other cases a registered one is unregistered. Without overflow both
    /// are unregistered. The row is then remembered for reselection after scrolling.
    /// </summary>
    private void RowSelectable_OnSelectEvent(AGESelectable obj)
    {
        if (this.BoundHero.FilteredPassiveSkills.Count > this.passiveSkillMaxShowCount)
        {
            AGERowSelectable aGERowSelectable = obj as AGERowSelectable;
            if (aGERowSelectable != null && aGERowSelectable.Index == 0 && !this.passiveSkillScrollLeft.IsRegistered)
            {
                this.passiveSkillScrollLeft.Register();
            }
            else if (this.passiveSkillScrollLeft.IsRegistered)
            {
                this.passiveSkillScrollLeft.Unregister();
            }
            if (aGERowSelectable != null && aGERowSelectable.Index == this.passiveSkillMaxShowCount - 1 && !this.passiveSkillScrollRight.IsRegistered)
            {
                this.passiveSkillScrollRight.Register();
            }
            else if (this.passiveSkillScrollRight.IsRegistered)
            {
                this.passiveSkillScrollRight.Unregister();
            }
        }
        else
        {
            if (this.passiveSkillScrollLeft.IsRegistered)
            {
                this.passiveSkillScrollLeft.Unregister();
            }
            if (this.passiveSkillScrollRight.IsRegistered)
            {
                this.passiveSkillScrollRight.Unregister();
            }
        }
        this.UpdateScrollButtonVisibility();
        this.previousPassiveSkillSelected = obj;
    }

    private void UpdateScrollButtonVisibility()
    {
        // Only the gamepad scheme narrows the buttons: left shows once the window has moved off
        // the start, right only while it sits at index 0. With 8 skills at index 1, only left is
        // visible.
        if (this.inputService.CurrentControlScheme == ControlScheme.Xbox360)
        {
            bool visible = this.BoundHero.FilteredPassiveSkills.Count > this.passiveSkillMaxShowCount;
            this.scrollLeftButton.Visible = (visible && this.passiveSkillShowIndex > 0);
            this.scrollRightButton.Visible = (visible && this.passiveSkillShowIndex == 0);
        }
    }

    protected override void RefreshStatBonuses()
    {
        base.RefreshStatBonuses();
        // Compared-item bonuses are skipped while the level-up button is hovered, the same
        // priority RefreshSkillsTables gives the level-up preview.
        if (!this.isMouseOverLevelUpButton)
        {
            this.equipmentPanel.RefreshComparedItemBonuses();
        }
    }

    private void OnHeroSkillsChanged()
    {
        // A skill change on any subscribed hero, not only the bound one, flags a refresh while the
        // panel is visible.
        if (base.IsVisible)
        {
            this.NeedRefresh = true;
        }
    }

    public override void OnLevelUpButtonEnter()
    {
        base.OnLevelUpButtonEnter();
        // Previews are rebuilt after the base handler runs, since RefreshSkillsTables branches on
        // isMouseOverLevelUpButton.
        this.RefreshSkillsTables();
    }

    public override void OnLevelUpButtonLeave()
    {
        base.OnLevelUpButtonLeave();
        this.RefreshSkillsTables();
    }

    private void OnCloseButtonClick()
    {
        this.Hide(false);
    }

    private void OnDismissButtonClick()
    {
        Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
        // Dismissal is offered only during the Spire phase; the yes/no dialog reports to
        // OnDismissConfirmResult, and any other phase queues an error notification.
        if (dungeon.CurrentGamePhase == GamePhase.Spire)
        {
            SingletonManager.Get<RequesterPanel>(true).Display("%DismissHeroConfirm", new RequesterPanel.ResultEventHandler(this.OnDismissConfirmResult), RequesterPanel.ButtonsMode.YesNo, "%RequesterPanelTitle", -1f, true);
        }
        else
        {
            dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_ActionDismissFail"));
        }
    }

    public void OnScrollPassiveLeft()
    {
        // Moves the window one skill toward the start, never below 0, and leaves the redraw to
        // NeedRefresh; on the gamepad the last focused row is selected again.
        if (this.passiveSkillShowIndex > 0)
        {
            this.passiveSkillShowIndex--;
            this.NeedRefresh = true;
        }
        if (this.inputService.CurrentControlScheme == ControlScheme.Xbox360 && this.previousPassiveSkillSelected != null)
        {
            this.previousPassiveSkillSelected.Select(true);
        }
        this.UpdateScrollButtonVisibility();
    }

    public void OnScrollPassiveRight()
    {
        // Moves right only while skills remain beyond the window: with 8 skills the index goes 0,
        // 1, 2 and stops, since 8 − 2 is not above 6.
        if (this.BoundHero.FilteredPassiveSkills.Count - this.passiveSkillShowIndex > this.passiveSkillMaxShowCount)
        {
            this.passiveSkillShowIndex++;
            this.NeedRefresh = true;
        }
        if (this.inputService.CurrentControlScheme == ControlScheme.Xbox360 && this.previousPassiveSkillSelected != null)
        {
            this.previousPassiveSkillSelected.Select(true);
        }
        this.UpdateScrollButtonVisibility();
    }

    private void OnDismissConfirmResult(RequesterPanel.Result result)
    {
        if (result == RequesterPanel.Result.Yes)
        {
            Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
            // The phase is checked again because it can change while the dialog is open; a
            // dismissal then plays the button sound, closes the panel and, on the gamepad, returns
            // selection to room movement.
            if (dungeon.CurrentGamePhase != GamePhase.Spire)
            {
                dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_ActionDismissFail"));
            }
            else
            {
                this.BoundHero.Dismiss();
                IAudioEventService service = Services.GetService<IAudioEventService>();
                service.Play2DEvent("Master/GUI/DismissButton");
                this.Hide(false);
                if (this.inputService.CurrentControlScheme == ControlScheme.Xbox360)
                {
                    this.selectableManager.SetCategory(SelectionCategory.RoomForMove, -1, false);
                }
            }
        }
    }

    public void InventoryListPanel_OnItemSelected(InventoryListPanel sender, InventoryGuiItem inventoryGuiItem)
    {
        // Any inventory list selection while visible only flags a refresh; sender and item are not
        // read.
        if (base.IsVisible)
        {
            this.NeedRefresh = true;
        }
    }

    protected override List<Hero> GetReleventHeroList()
    {
        // The relevant heroes are the currently selected ones, which OnShow indexes with
        // heroIndex.
        return Hero.SelectedHeroes;
    }

    private void OnInGameClickDown(MouseButton mouseButton)
    {
        // Right-click closes the panel; this handler is attached only under the mouse scheme.
        if (mouseButton == MouseButton.Right)
        {
            this.Hide(false);
        }
    }
}
