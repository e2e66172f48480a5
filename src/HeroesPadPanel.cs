/*
 * Gamepad hero menu that shows one tab panel at a time among stats, equipment, skills, an optional
 * player list and system. Awake maps each tab type to its panel and toggle, and SetupTabsAndPanels
 * builds activeTabPanelTypes, the ordered tabs for the current session, which CurrentTabIndex
 * indexes. While shown, the UpdateLoop coroutine polls menu left and right each frame to cycle
 * tabs. SpecialEscapeBehavior unwinds nested states before escape closes the panel, and its
 * test-only mode drives the close hint.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;
using GameUI.Scripts;

public class HeroesPadPanel : HeroPanel
{
    [SerializeField]
    private TabHeroesStatsPanel statPanel;

    [SerializeField]
    private TabHeroesEquipmentPanel equipementPanel;

    [SerializeField]
    private TabHeroesSkillsPanel skillsPanel;

    [SerializeField]
    private TabPlayerListPanel playerListPanel;

    [SerializeField]
    private TabSystemPanel systemPanel;

    /// <summary>
    /// Expected in the order Stats, Equipment, Skills, PlayerList, System, since Awake reads
    /// indices 0 to 4.
    /// </summary>
    [SerializeField]
    private AgeControlToggle[] tabTogglesArray;

    [SerializeField]
    private AgeTransform tabsTable;

    [SerializeField]
    protected AgeTransform closeGroup;

    [SerializeField]
    protected AgeTransform xboxTabButtonLeft;

    [SerializeField]
    protected AgeTransform xboxTabButtonRight;

    /// <summary>
    /// Keeps UpdateLoop running; OnHide clears it so the loop ends at its next check.
    /// </summary>
    private bool doUpdate;

    private IInputService inputService;

    private SelectableManager selectableManager;

    private IGameEventService gameEventService;

    private TutorialManager tutorialManager;

    private IGameCameraService gameCameraService;

    /// <summary>
    /// Tabs present in the current session, in display order; PlayerList appears only in
    /// multiplayer.
    /// </summary>
    private List<TabPanelType> activeTabPanelTypes = new List<TabPanelType>();

    /// <summary>
    /// This map and the panel map are filled in Awake for all five tab types, including tabs
    /// missing from activeTabPanelTypes.
    /// </summary>
    private Dictionary<TabPanelType, AgeControlToggle> tabTogglesByType = new Dictionary<TabPanelType, AgeControlToggle>();

    private Dictionary<TabPanelType, TabBasePanel> tabPanelsByType = new Dictionary<TabPanelType, TabBasePanel>();

    /// <summary>
    /// Position in activeTabPanelTypes, not in tabTogglesArray, so System is index 3 without
    /// PlayerList and 4 with it.
    /// </summary>
    public int CurrentTabIndex { get; set; }

    public TabHeroesStatsPanel StatPanel
    {
        get
        {
            return this.statPanel;
        }
        private set
        {
        }
    }

    public override void OnEscapeBehavior()
    {
        // Escape first unwinds a nested state; only when none is active does the panel close and
        // selection return to room movement.
        if (!this.SpecialEscapeBehavior(false))
        {
            this.Hide(false);
            this.selectableManager.SetCategory(SelectionCategory.RoomForMove, -1, false);
        }
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        // Only the current tab is refreshed.
        this.tabPanelsByType[this.activeTabPanelTypes[this.CurrentTabIndex]].RefreshContent();
    }

    protected override void Awake()
    {
        base.Awake();
        this.tabPanelsByType.Add(TabPanelType.Stats, this.statPanel);
        this.tabPanelsByType.Add(TabPanelType.Equipment, this.equipementPanel);
        this.tabPanelsByType.Add(TabPanelType.Skills, this.skillsPanel);
        this.tabPanelsByType.Add(TabPanelType.PlayerList, this.playerListPanel);
        this.tabPanelsByType.Add(TabPanelType.System, this.systemPanel);
        this.tabTogglesByType.Add(TabPanelType.Stats, this.tabTogglesArray[0]);
        this.tabTogglesByType.Add(TabPanelType.Equipment, this.tabTogglesArray[1]);
        this.tabTogglesByType.Add(TabPanelType.Skills, this.tabTogglesArray[2]);
        this.tabTogglesByType.Add(TabPanelType.PlayerList, this.tabTogglesArray[3]);
        this.tabTogglesByType.Add(TabPanelType.System, this.tabTogglesArray[4]);
        this.selectableManager = SingletonManager.Get<SelectableManager>(true);
        this.inputService = Services.GetService<IInputService>();
        // Under the gamepad scheme this panel is the registered HeroPanel instance, the
        // counterpart of HeroStatsPanel registering under the mouse scheme.
        if (this.inputService.CurrentControlScheme == ControlScheme.Xbox360)
        {
            SingletonManager.RegisterInstance(this, typeof(HeroPanel));
        }
        this.gameEventService = Services.GetService<IGameEventService>();
        // Tabs are rebuilt at each game start, because the multiplayer check in SetupTabsAndPanels
        // can differ between games.
        this.gameEventService.OnGameStarted += this.GameEventService_OnGameStarted;
        this.gameEventService.OnGameStopped += this.GameEventService_OnGameStopped;
        this.gameCameraService = Services.GetService<IGameCameraService>();
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // Fetched before setup and used on show and hide to move the tutorial panel.
        this.tutorialManager = SingletonManager.Get<TutorialManager>(true);
        this.SetupTabsAndPanels();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Clearing doUpdate ends UpdateLoop at its next frame check.
        this.doUpdate = false;
        Hero.OnLocalActiveHeroesChange -= this.Hero_OnLocalActiveHeroesChange;
        this.tabPanelsByType[this.activeTabPanelTypes[this.CurrentTabIndex]].Hide(instant);
        if (TutorialManager.IsEnable && this.tutorialManager != null)
        {
            this.tutorialManager.MovePanelLeft();
        }
        yield return base.OnHide(instant);
    }

    public override void Show(params object[] parameters)
    {
        // Show requests made during a camera switch are dropped, not queued.
        if (!this.gameCameraService.IsSwitchingCamera)
        {
            base.Show(parameters);
        }
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // The update loop and hero-change subscription start only after the base show has
        // finished.
        base.StartCoroutine(this.UpdateLoop());
        Hero.OnLocalActiveHeroesChange += this.Hero_OnLocalActiveHeroesChange;
        if (TutorialManager.IsEnable)
        {
            // In the tutorial the first tab, Stats, is always the one opened.
            this.CurrentTabIndex = 0;
            this.HandleShowInTutorial();
        }
        // Toggles are synced to CurrentTabIndex, and any other tab panel still visible is hidden
        // before the current one is shown.
        foreach (KeyValuePair<TabPanelType, AgeControlToggle> keyValuePair in this.tabTogglesByType)
        {
            keyValuePair.Value.State = (keyValuePair.Key == this.activeTabPanelTypes[this.CurrentTabIndex]);
            if (keyValuePair.Key != this.activeTabPanelTypes[this.CurrentTabIndex] && this.tabPanelsByType[keyValuePair.Key].IsVisible)
            {
                this.tabPanelsByType[keyValuePair.Key].Hide(false);
            }
        }
        this.tabPanelsByType[this.activeTabPanelTypes[this.CurrentTabIndex]].Show(parameters);
        if (TutorialManager.IsEnable && this.tutorialManager != null)
        {
            this.tutorialManager.MovePanelRight();
        }
    }

    private void Hero_OnLocalActiveHeroesChange()
    {
        // A change of local active heroes flags a refresh and drops any nested state such as a
        // level-up hover, biography mode or an equipment selection.
        this.NeedRefresh = true;
        this.SpecialEscapeBehavior(false);
    }

    private void GameEventService_OnGameStarted()
    {
        this.SetupTabsAndPanels();
    }

    private void GameEventService_OnGameStopped(bool killAutoSave)
    {
        this.Hide(false);
    }

    /// <summary>
    /// Shows the tab at this position in activeTabPanelTypes and checks its toggle;
    /// UnselectTabIndex undoes both.
    /// </summary>
    private void SelectTabIndex(int index)
    {
        TabPanelType key = this.activeTabPanelTypes[index];
        this.tabPanelsByType[key].Show(new object[0]);
        this.tabTogglesByType[key].State = true;
    }

    /// <summary>
    /// Rebuilds the tab list, hides every tab panel, shows only the toggles of active tabs and
    /// splits the table width evenly among visible toggles, rounded down: 500 px gives 125 with 4
    /// tabs and 100 with 5. Hidden toggles get the width too. Selection returns to the first tab
    /// with its toggle checked, but no tab panel is shown here.
    /// </summary>
    private void SetupTabsAndPanels()
    {
        this.activeTabPanelTypes.Clear();
        this.activeTabPanelTypes.Add(TabPanelType.Stats);
        this.activeTabPanelTypes.Add(TabPanelType.Equipment);
        this.activeTabPanelTypes.Add(TabPanelType.Skills);
        if (SingletonManager.Get<GameNetworkManager>(true).IsMultiplayerSession())
        {
            this.activeTabPanelTypes.Add(TabPanelType.PlayerList);
        }
        this.activeTabPanelTypes.Add(TabPanelType.System);
        foreach (GuiPanel guiPanel in this.tabPanelsByType.Values)
        {
            guiPanel.Hide(false);
        }
        for (int i = 0; i < this.tabTogglesArray.Length; i++)
        {
            this.tabTogglesArray[i].AgeTransform.Visible = false;
            this.tabTogglesArray[i].State = false;
        }
        for (int j = 0; j < this.activeTabPanelTypes.Count; j++)
        {
            TabPanelType key = this.activeTabPanelTypes[j];
            this.tabTogglesByType[key].AgeTransform.Visible = true;
        }
        int visibleTabCount = this.tabsTable.ComputeVisibleChildren();
        float tabWidth = Mathf.Floor(this.tabsTable.Width / (float)visibleTabCount);
        for (int k = 0; k < this.tabTogglesArray.Length; k++)
        {
            this.tabTogglesArray[k].AgeTransform.Width = tabWidth;
        }
        this.CurrentTabIndex = 0;
        this.tabTogglesByType[this.activeTabPanelTypes[this.CurrentTabIndex]].State = true;
    }

    /// <summary>
    /// Returns whether escape should unwind a nested state instead of closing, and with testOnly
    /// false also performs it. On the stats tab a level-up hover is left first, else biography mode
    /// is turned off; on the equipment tab a selected inventory item restores normal selection.
    /// </summary>
    private bool SpecialEscapeBehavior(bool testOnly)
    {
        bool result = false;
        if (this.statPanel.IsVisible)
        {
            HeroStatsPadLine selectedStatPanel = this.statPanel.GetSelectedStatPanel();
            if (selectedStatPanel != null && selectedStatPanel.IsMouseOverLevelUpButton)
            {
                if (!testOnly)
                {
                    selectedStatPanel.OnLevelUpButtonLeave();
                    this.statPanel.RefreshContent();
                }
                result = true;
            }
            else if (this.statPanel.BiographyMode)
            {
                if (!testOnly)
                {
                    this.statPanel.BiographyMode = false;
                }
                result = true;
            }
        }
        else if (this.equipementPanel.IsVisible && InventoryListPanel.SelectedGuiItem != null)
        {
            if (!testOnly)
            {
                this.equipementPanel.RestoreNormalSelection(true);
            }
            result = true;
        }
        return result;
    }

    private IEnumerator UpdateLoop()
    {
        this.doUpdate = true;
        ControlsOverviewPanel controlsOverviewPanel = SingletonManager.Get<ControlsOverviewPanel>(true);
        while (this.doUpdate)
        {
            // Tab switching waits while the current tab reports it cannot navigate or the controls
            // overview is open.
            if (this.tabPanelsByType[this.activeTabPanelTypes[this.CurrentTabIndex]].CanNavigate() && !controlsOverviewPanel.IsVisible)
            {
                if (this.inputService.GetControlDown(Control.MenuLeft))
                {
                    this.UnselectTabIndex(this.CurrentTabIndex);
                    // Adding Count before the modulo keeps the index non-negative when wrapping
                    // left: with 4 tabs, 0 becomes (0 + 3) % 4 = 3.
                    this.CurrentTabIndex = (this.CurrentTabIndex + this.activeTabPanelTypes.Count - 1) % this.activeTabPanelTypes.Count;
                    this.SelectTabIndex(this.CurrentTabIndex);
                    this.xboxTabButtonLeft.StartAllModifiers(true, false);
                }
                else if (this.inputService.GetControlDown(Control.MenuRight))
                {
                    this.UnselectTabIndex(this.CurrentTabIndex);
                    // Wraps from the last tab to the first: with 4 tabs, 3 becomes 0.
                    this.CurrentTabIndex = (this.CurrentTabIndex + 1) % this.activeTabPanelTypes.Count;
                    this.SelectTabIndex(this.CurrentTabIndex);
                    this.xboxTabButtonRight.StartAllModifiers(true, false);
                }
            }
            // The close hint is hidden whenever escape would unwind a nested state instead of
            // closing.
            this.closeGroup.Visible = !this.SpecialEscapeBehavior(true);
            yield return null;
        }
    }

    private void UnselectTabIndex(int index)
    {
        TabPanelType key = this.activeTabPanelTypes[index];
        this.tabPanelsByType[key].Hide(false);
        this.tabTogglesByType[key].State = false;
    }
}
