/*
 * Runs the in-game HUD screen. OnLoad gathers and loads the child panels, picks the construction
 * panel that matches the control scheme and turns on a 0.25 s refresh loop. OnShow shows the HUD
 * panels and subscribes to dungeon FIDS changes, which only set NeedRefresh. RefreshContent then
 * rewrites the food, industry, science and dust stock and production labels. The screen also shows
 * floating and label-based resource gain feedback. It opens inventory panels through the static
 * CurrentInventoryPanel so that one inventory panel is shown at a time. Awake and OnLoad fill in
 * the references that the other methods read.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameUI.Scripts;

public class MainGameScreen : GuiScreen
{
  [SerializeField]
  private DustBarPanel dustBarPanel;
  [SerializeField]
  private TurnPanel turnPanel;
  [SerializeField]
  private HeroListPanel heroListPanel;
  [SerializeField]
  private NotificationPanel notificationPanel;
  [SerializeField]
  private GameOverPanel gameOverPanel;
  [SerializeField]
  private PlayerListPanel playerListPanel;
  [SerializeField]
  private AgePrimitiveLabel foodStockLabel;
  [SerializeField]
  private AgePrimitiveLabel foodProdLabel;
  /// <summary>
  /// Pool of labels used in rotation for food gain feedback; it must hold at least one label, since
  /// it is indexed and used as a modulo divisor. The other three pools follow the same rule.
  /// </summary>
  [SerializeField]
  private AgePrimitiveLabel[] foodFeedbackLabels;
  [SerializeField]
  private AgeModifier foodGlowMod;
  [SerializeField]
  private AgePrimitiveLabel industryStockLabel;
  [SerializeField]
  private AgePrimitiveLabel industryProdLabel;
  [SerializeField]
  private AgePrimitiveLabel[] industryFeedbackLabels;
  [SerializeField]
  private AgeModifier industryGlowMod;
  [SerializeField]
  private AgePrimitiveLabel scienceStockLabel;
  [SerializeField]
  private AgePrimitiveLabel scienceProdLabel;
  [SerializeField]
  private AgePrimitiveLabel[] scienceFeedbackLabels;
  [SerializeField]
  private AgeModifier scienceGlowMod;
  [SerializeField]
  private AgePrimitiveLabel dustStockLabel;
  [SerializeField]
  private AgePrimitiveLabel dustProdLabel;
  [SerializeField]
  private AgePrimitiveLabel[] dustFeedbackLabels;
  [SerializeField]
  private AgeModifier dustGlowMod;
  [SerializeField]
  private GameObject fidsLootFeedbackPfb;
  [SerializeField]
  private AgeControlToggle inventoryToggle;
  [SerializeField]
  private StelePanel stelePanel;
  [SerializeField]
  private Transform moduleSlotHighlightsContainer;
  [SerializeField]
  private Transform steleTimersContainer;
  [SerializeField]
  private Transform heroPlayerNameContainer;
  [SerializeField]
  private Transform situationDialogPnaelContainer;
  [SerializeField]
  private HeroActiveSkillsPanel heroActiveSkillsPanel;
  [SerializeField]
  private HeroPanel heroStatsPanel;
  [SerializeField]
  private LogPanel logPanel;
  [SerializeField]
  private CrystalLiftPanel crystalLiftPanel;
  [SerializeField]
  private ChatPanelInGame chatPanelInGame;
  [SerializeField]
  private float fidsFeedbackDelay;
  [SerializeField]
  private Transform worldPosGUIContainer;
  [SerializeField]
  private AgeTransform xboxRoomPowerIcon;
  private InventoryPanel sharedInventoryPanel;
  private InventoryPanel backPackInventoryPanel;
  private ConstructionPanel constructionPanel;
  private ConstructionControlPanel constructionControlPanel;
  private MerchantPanel merchantPanel;
  /// <summary>
  /// Index of the next label to use in each resource's feedback pool; it wraps back to zero after
  /// the last label.
  /// </summary>
  private int foodFeedbackLabelIndex;
  private int industryFeedbackLabelIndex;
  private int dustFeedbackLabelIndex;
  private int scienceFeedbackLabelIndex;
  private IInputService inputService;
  private EndLevelPanel endLevelPanel;

  /// <summary>
  /// Static, so it is shared by every screen instance; this class only reads it, to decide whether
  /// another inventory panel must be hidden first.
  /// </summary>
  public static InventoryPanel CurrentInventoryPanel { get; set; }

  public Transform ModuleSlotHighlightsContainerTfm
  {
    get
    {
      return this.moduleSlotHighlightsContainer;
    }
  }

  public Transform HeroPlayerNameContainerTfm
  {
    get
    {
      return this.heroPlayerNameContainer;
    }
  }

  public Transform WorldPosGUIContainer
  {
    get
    {
      return this.worldPosGUIContainer;
    }
  }

  public Transform SituationDialogPanelContainer
  {
    get
    {
      return this.situationDialogPnaelContainer;
    }
  }

  public Transform SteleTimersContainer
  {
    get
    {
      return this.steleTimersContainer;
    }
  }

  public InventoryPanel BackpackInventoryPanel
  {
    get
    {
      return this.backPackInventoryPanel;
    }
  }

  public InventoryPanel SharedInventoryPanel
  {
    get
    {
      return this.sharedInventoryPanel;
    }
  }

  public MerchantPanel MerchantPanel
  {
    get
    {
      return this.merchantPanel;
    }
  }

  public AgeTransform XboxRoomPowerIcon
  {
    get
    {
      return this.xboxRoomPowerIcon;
    }
  }

  protected override void Awake()
  {
    base.Awake();
    // Fetched in Awake because OnLoad and DisplayInventoryPanel read the current control scheme
    // from it.
    this.inputService = Services.GetService<IInputService>();
  }

  public override void RefreshContent()
  {
    base.RefreshContent();
    Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
    // Without a dungeon, the error is logged and every label keeps its previous text.
    if (dungeon == null)
    {
      Diagnostics.LogError("Trying to refresh MainGameScreen while there is no Dungeon");
    }
    else
    {
      // Stocks are floored, so 12.7 shows as "12". Production values are shown unrounded after "+
      // ".
      this.foodStockLabel.Text = Mathf.Floor(Player.LocalPlayer.FoodStock).ToString();
      this.foodProdLabel.Text = "+ " + dungeon.GetFoodProd().ToString();
      this.industryStockLabel.Text = Mathf.Floor(Player.LocalPlayer.IndustryStock).ToString();
      this.industryProdLabel.Text = "+ " + dungeon.GetIndustryProd().ToString();
      this.scienceStockLabel.Text = Mathf.Floor(Player.LocalPlayer.ScienceStock).ToString();
      this.scienceProdLabel.Text = "+ " + dungeon.GetScienceProd().ToString();
      this.dustStockLabel.Text = Mathf.Floor(dungeon.DustStock).ToString();
      float dustProd = dungeon.GetDustProd();
      // Dust production is left blank when it is zero or negative, while the other three
      // productions always get a "+ " prefix.
      this.dustProdLabel.Text = (double) dustProd <= 0.0 ? string.Empty : "+ " + dustProd.ToString();
    }
  }

  public void AddFIDSFeedback(float bonusValue, FIDS fidsType)
  {
    this.DisplayFIDSFeedback(bonusValue, fidsType);
  }

  public void DisplayFIDSGameFeedback(float bonusValue, StaticString fidsType, Transform gameTfm)
  {
    // Only positive values get a "+": 3 gives "+3", -2 gives "-2" and 0 gives "0".
    this.DisplayFIDSGameFeedback(((double) bonusValue <= 0.0 ? string.Empty : "+") + bonusValue.ToString(), fidsType, gameTfm);
  }

  public void DisplayFIDSGameFeedback(string bonusValueStr, StaticString fidsType, Transform gameTfm)
  {
    // Each call creates a new feedback object under this screen. Its FIDSLootFeedbackItem receives
    // the text, the resource type and the world transform it follows.
    GameObject feedbackObject = (GameObject) UnityEngine.Object.Instantiate((UnityEngine.Object) this.fidsLootFeedbackPfb, Vector3.zero, Quaternion.identity);
    feedbackObject.transform.parent = this.transform;
    feedbackObject.GetComponent<FIDSLootFeedbackItem>().Init(bonusValueStr, fidsType, gameTfm);
  }

  public void OnMenuButtonClick()
  {
    SingletonManager.Get<GameMenuPanel>(true).ToggleVisibility(false);
  }

  public void OnInventoryButtonClick()
  {
    // The inventory toggle state is passed as both of the first two arguments.
    Services.GetService<IGameControlService>().SetHeroStatsPanelDisplay(this.inventoryToggle.State, this.inventoryToggle.State, true);
  }

  public void OnPlayerListButtonClick()
  {
    if (this.playerListPanel.IsVisible)
      this.playerListPanel.Hide(false);
    else
      this.playerListPanel.Show(new object[0]);
  }

  public void CloseConcurrentInventoryPanel(InventoryPanel panel)
  {
    // Returns without action when no panel is current or when the argument is the current panel;
    // otherwise the current panel is hidden.
    if (!(MainGameScreen.CurrentInventoryPanel != null) || !(panel != MainGameScreen.CurrentInventoryPanel))
      return;
    MainGameScreen.CurrentInventoryPanel.Hide(false);
  }

  public void DisplayInventoryPanel(InventoryPanel panel, params object[] parameters)
  {
    // In the BackToBasics scheme with exactly one selected hero, that hero's equipment slots are
    // appended. Otherwise null is appended, so the parameters always gain one last element.
    EquipmentSlot[] equipmentSlotArray = (EquipmentSlot[]) null;
    if (this.inputService.CurrentControlScheme == ControlScheme.BackToBasics && Hero.SelectedHeroes.Count == 1)
      equipmentSlotArray = Hero.SelectedHeroes[0].EquipmentSlots;
    List<object> objectList = parameters.ToList<object>();
    objectList.Add((object) equipmentSlotArray);
    parameters = objectList.ToArray();
    // If the requested panel is already current, it is rebound and refreshed in place. If another
    // panel is current, that one is hidden and the new one shows after hiding finishes. With none
    // current, the new panel shows directly.
    if (MainGameScreen.CurrentInventoryPanel != null)
    {
        if (panel == MainGameScreen.CurrentInventoryPanel)
        {
            panel.Bind(parameters);
            panel.RefreshContent();
        }
        else
        {
            MainGameScreen.CurrentInventoryPanel.Hide(false);
            panel.ShowWhenFinishedHiding(parameters);
        }
    }
    else
        panel.ShowWhenFinishedHiding(parameters);
  }

  public void ToggleSharedInventoryPanel()
  {
    // Asks for the opposite of the toggle's current state.
    this.SetSharedInventoryPanelDisplay(!this.inventoryToggle.State);
  }

  public void SetSharedInventoryPanelDisplay(bool display)
  {
    // The request is ignored, and the toggle left as is, when some inventory panel other than the
    // shared one is current.
    if (MainGameScreen.CurrentInventoryPanel == null || MainGameScreen.CurrentInventoryPanel == this.SharedInventoryPanel)
    {
      if (this.inventoryToggle.State != display)
        this.inventoryToggle.State = display;
      Services.GetService<IGameControlService>().SetSharedInventoryPanelDisplay(this.inventoryToggle.State);
    }
  }

  protected override IEnumerator OnShow(params object[] parameters)
  {
    // The base show completes before the sub-panels are shown. OnLoad sets at most one of the two
    // construction panels, and neither for other schemes.
    yield return base.OnShow(parameters);
    this.heroListPanel.Show(parameters);
    this.dustBarPanel.Show(parameters);
    this.turnPanel.Show(parameters);
    if (this.constructionPanel)
      this.constructionPanel.Show(parameters);
    else if (this.constructionControlPanel)
      this.constructionControlPanel.Show(parameters);
    this.notificationPanel.Show(parameters);
    this.logPanel.Show(parameters);
    this.chatPanelInGame.ShowIfAvailable();
    this.gameOverPanel.Hide(false);
    IGameEventService gameEventService = Services.GetService<IGameEventService>();
    // FIDS changes only mark the screen for refresh; the refresh loop then updates the labels.
    gameEventService.OnDungeonFIDSChanged += new DungeonFIDSChangedEventHandler(this.OnDungeonFIDSChanged);
    // Requests an immediate first refresh so the labels are filled as soon as the screen shows.
    this.NeedRefresh = true;
  }

  protected override IEnumerator OnHide(bool instant)
  {
    // Refreshing stops before the hide starts.
    this.NeedRefresh = false;
    yield return base.OnHide(instant);
    this.heroListPanel.Hide(instant);
    this.dustBarPanel.Hide(instant);
    this.turnPanel.Hide(instant);
    if (this.constructionPanel != null)
      this.constructionPanel.Hide(instant);
    else if (this.constructionControlPanel != null)
      this.constructionControlPanel.Hide(instant);
    this.crystalLiftPanel.Hide(instant);
    this.logPanel.Hide(instant);
    this.chatPanelInGame.Hide(instant);
    this.heroStatsPanel.Hide(instant);
    // The end-level panel is looked up once and cached.
    if (this.endLevelPanel == null)
      this.endLevelPanel = SingletonManager.Get<EndLevelPanel>(true);
    // While the end-level panel is visible, the coroutine ends here and leaves the notification
    // panel shown.
    if (this.endLevelPanel.IsVisible)
      yield break;
    this.notificationPanel.Hide(instant);
  }

  protected override IEnumerator OnLoad()
  {
    this.sharedInventoryPanel = SingletonManager.Get<InventoryPanel>(true);
    // The backpack panel is a SubInventoryPanel among the shared panel's children and may be
    // absent, which is why it is null-checked below.
    this.backPackInventoryPanel = this.sharedInventoryPanel.GetComponentInChildren<SubInventoryPanel>();
    // Turns on the base screen's periodic refresh every 0.25 s, which the NeedRefresh flag set in
    // this class requests.
    this.UseRefreshLoop = true;
    this.RefreshDelay = 0.25f;
    this.dustBarPanel.Load();
    this.heroListPanel.Load();
    this.turnPanel.Load();
    this.notificationPanel.Load();
    this.gameOverPanel.Load();
    this.sharedInventoryPanel.Load();
    this.playerListPanel.Load();
    if (this.BackpackInventoryPanel != null)
      this.BackpackInventoryPanel.Load();
    this.merchantPanel = SingletonManager.Get<MerchantPanel>(true);
    this.merchantPanel.Load();
    SingletonManager.Get<ResearchPanel>(true).Load();
    SingletonManager.Get<ResearchingPanel>(true).Load();
    this.stelePanel.Load();
    this.heroActiveSkillsPanel.Load();
    this.heroStatsPanel.Load();
    this.logPanel.Load();
    this.crystalLiftPanel.Load();
    // The construction panel depends on the control scheme; any other scheme leaves both
    // references null, and OnShow and OnHide skip them.
    if (this.inputService.CurrentControlScheme == ControlScheme.BackToBasics)
      this.constructionPanel = SingletonManager.Get<ConstructionPanel>(true);
    else if (this.inputService.CurrentControlScheme == ControlScheme.Minimalist)
      this.constructionControlPanel = SingletonManager.Get<ConstructionControlPanel>(true);
    // The inventory toggle starts off, so the shared inventory reads as closed after load.
    this.inventoryToggle.State = false;
    yield return base.OnLoad();
  }

  private void DisplayFIDSFeedback(float bonusValue, AgePrimitiveLabel label, AgeModifier glowMod)
  {
    // The value is rounded to two decimals and then formatted with an explicit sign: 3.46 gives
    // "+3.46", -1.5 gives "-1.5" and 0 gives "+0".
    label.Text = Extensions.RoundWithDecimals(bonusValue, 2).ToString("+######0.##;-######0.##;+0");
    // Resetting before starting replays the label's animation from the beginning, even if it is
    // still running.
    label.AgeTransform.ResetAllModifiers(true, false);
    label.AgeTransform.StartAllModifiers(true, false);
    glowMod.StartAnimation();
  }

  private void DisplayFIDSFeedback(float bonusValue, FIDS fidsType)
  {
    AgePrimitiveLabel label = (AgePrimitiveLabel) null;
    AgeModifier mod = (AgeModifier) null;
    // Takes the next label from the resource's pool and advances the index modulo the pool size;
    // with three labels the order is 0, 1, 2, 0. Gains that come close together therefore animate
    // on different labels. Any other FIDS value leaves the label and modifier null when they are
    // passed on.
    switch (fidsType)
    {
      case FIDS.Food:
        label = this.foodFeedbackLabels[this.foodFeedbackLabelIndex];
        this.foodFeedbackLabelIndex = (this.foodFeedbackLabelIndex + 1) % this.foodFeedbackLabels.Length;
        mod = this.foodGlowMod;
        break;
      case FIDS.Industry:
        label = this.industryFeedbackLabels[this.industryFeedbackLabelIndex];
        this.industryFeedbackLabelIndex = (this.industryFeedbackLabelIndex + 1) % this.industryFeedbackLabels.Length;
        mod = this.industryGlowMod;
        break;
      case FIDS.Dust:
        label = this.dustFeedbackLabels[this.dustFeedbackLabelIndex];
        this.dustFeedbackLabelIndex = (this.dustFeedbackLabelIndex + 1) % this.dustFeedbackLabels.Length;
        mod = this.dustGlowMod;
        break;
      case FIDS.Science:
        label = this.scienceFeedbackLabels[this.scienceFeedbackLabelIndex];
        this.scienceFeedbackLabelIndex = (this.scienceFeedbackLabelIndex + 1) % this.scienceFeedbackLabels.Length;
        mod = this.scienceGlowMod;
        break;
    }
    this.DisplayFIDSFeedback(bonusValue, label, mod);
  }

  private void OnDungeonFIDSChanged()
  {
    this.NeedRefresh = true;
  }
}
