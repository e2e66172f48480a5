/*
 * Runs the between-floor results screen. Show pulls run statistics from the dungeon and the local
 * player's resource stocks into labels, and fills a portrait row with the heroes from
 * Hero.GetLevelWinningHeroes. It also animates a floor cursor and schedules a staggered reveal of
 * each stats block, each with its own sound. The continue action comes from a click or from the
 * control chosen in Awake and polled in Update; it first steps through pending story dialogs, and
 * only then either broadcasts the victory panel or starts the next level. Only the server or a
 * single player may advance, and clients see the panel with the next button hidden. Hide stops the
 * elevator ambiance and drops the lift and dungeon references that Show set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Unity.Audio;

public class EndLevelPanel : GuiPanel
{
    [SerializeField]
    private AgePrimitiveLabel levelTimeLabel;
    
    [SerializeField]
    private AgePrimitiveLabel totalTimeLabel;
    
    [SerializeField]
    private AgePrimitiveLabel mobCountLabel;
    
    [SerializeField]
    private AgePrimitiveLabel doorCountLabel;
    
    [SerializeField]
    private AgePrimitiveLabel scoreLabel;
    
    [SerializeField]
    private AgeTransform widget;
    
    [SerializeField]
    private DynamicTextureLoader[] backgroundsAutoLoaders;
    
    [SerializeField]
    private AgePrimitiveLabel foodStockLabel;
    
    [SerializeField]
    private AgePrimitiveLabel industryStockLabel;
    
    [SerializeField]
    private AgePrimitiveLabel scienceStockLabel;
    
    [SerializeField]
    private AgeControlButton globalButton;
    
    [SerializeField]
    private AgeControlButtonRadial nextButton;
    
    [SerializeField]
    private AgePrimitiveLabel nextButtonLabel;
    
    [SerializeField]
    private AgeTransform portraitTable;
    
    [SerializeField]
    private Transform portraitPfb;
    
    [SerializeField]
    private AgeTransform progressBar;
    
    [SerializeField]
    private AgeTransform floorCursor;
    
    [SerializeField]
    private AgePrimitiveLabel previousFloorLabel;
    
    [SerializeField]
    private AgePrimitiveLabel nextFloorLabel;
    
    [SerializeField]
    private AgeTransform[] floorMarkers;
    
    [SerializeField]
    private AgeTransform infiniteProgressBar;
    
    [SerializeField]
    private AgeTransform infiniteFloorCursor;
    
    [SerializeField]
    private AgePrimitiveLabel infinitePreviousFloorLabel;
    
    [SerializeField]
    private AgePrimitiveLabel infiniteNextFloorLabel;
    
    [SerializeField]
    private AgeTransform[] infiniteFloorMarkers;
    
    [SerializeField]
    private AgeTransform mainTitleToAnimate;
    
    [SerializeField]
    private AgeTransform heroesToAnimate;
    
    [SerializeField]
    private AgeTransform floorTimeToAnimate;
    
    [SerializeField]
    private AgeTransform totalTimeToAnimate;
    
    [SerializeField]
    private AgeTransform mobsKilledToAnimate;
    
    [SerializeField]
    private AgeTransform openedDoorsToAnimate;
    
    [SerializeField]
    private AgeTransform fidsToAnimate;
    
    [SerializeField]
    private AgeTransform scoreTitleToAnimate;
    
    [SerializeField]
    private ChatPanelLift chatPanelLift;
    
    private GameNetworkManager gameNetManager;
    
    private StoryDialogManager storyDialogManager;
    
    private IInputService inputManager;
    
    /// <summary>
    /// audioManager is fetched lazily in Show for the ambiance loop. audioEventService is set in
    /// OnLoad and cleared in OnUnload, and it plays the reveal sounds.
    /// </summary>
    private IAudioEventService audioManager;
    
    private StoryDialogPanel dialogPanel;
    
    private Dungeon dungeon;
    
    private Lift lift;
    
    /// <summary>
    /// Handle to the looping elevator ambiance started in Show. Hide stops it and sets it to null,
    /// so a second Hide skips the stop.
    /// </summary>
    private FMOD.Event ambianceSFX;
    
    private IAudioEventService audioEventService;
    
    private TutorialInteractivePanel tutorialPanel;
    
    /// <summary>
    /// Control that triggers continue from the shortcut path in Update. It is Action_1 when the pad
    /// scheme was active at Awake and Action_8 otherwise, and it is not re-evaluated after Awake.
    /// </summary>
    private Control nextDialogControl;
    
    public AgePrimitiveLabel NextButtonLabel
    {
        get
        {
            return this.nextButtonLabel;
        }
    }
    
    protected override void Awake()
    {
        base.Awake();
        this.gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
        this.storyDialogManager = SingletonManager.Get<StoryDialogManager>(true);
        this.nextDialogControl = ((Cyrotor.Unity.Framework.Services.GetService<IInputService>().CurrentControlScheme != ControlScheme.PadScheme) ? Control.Action_8 : Control.Action_1);
    }
    
    public override void Show(params object[] parameters)
    {
        base.Show(parameters);
        SingletonManager.Get<MainGameScreen>(true).MerchantPanel.Hide(false);
        // Computed once per Show and applied to both the global button and the next button. A
        // client therefore gets a disabled panel with no next button and has to wait for the
        // server.
        bool isServerOrSinglePlayer = this.gameNetManager.IsServerOrSinglePlayer();
        this.globalButton.AgeTransform.Enable = isServerOrSinglePlayer;
        this.nextButton.AgeTransform.Visible = isServerOrSinglePlayer;
        this.dungeon = SingletonManager.Get<Dungeon>(true);
        DungeonStatistics statistics = this.dungeon.Statistics;
        this.lift = SingletonManager.Get<Lift>(true);
        if (this.dialogPanel == null)
        {
            this.dialogPanel = SingletonManager.Get<StoryDialogPanel>(true);
        }
        if (this.tutorialPanel == null)
        {
            this.tutorialPanel = SingletonManager.Get<TutorialInteractivePanel>(true);
        }
        this.tutorialPanel.Hide(false);
        // Level time and total game time are both rendered with the same HH:mm:ss pattern.
        this.levelTimeLabel.Text = statistics.GetStat(DungeonStatistics.Stat_LevelTime).DurationToString("HH:mm:ss");
        this.totalTimeLabel.Text = statistics.GetStat(DungeonStatistics.Stat_GameTime).DurationToString("HH:mm:ss");
        int killedMobCount = (int)statistics.GetStat(DungeonStatistics.Stat_KilledMobs);
        this.mobCountLabel.Text = killedMobCount.ToString();
        // Stocks are floored before display, so a food stock of 12.9 shows as 12.
        this.foodStockLabel.Text = Mathf.Floor(Player.LocalPlayer.FoodStock).ToString();
        this.industryStockLabel.Text = Mathf.Floor(Player.LocalPlayer.IndustryStock).ToString();
        this.scienceStockLabel.Text = Mathf.Floor(Player.LocalPlayer.ScienceStock).ToString();
        this.scoreLabel.Text = Mathf.Floor(this.dungeon.GetScore()).ToString();
        // The door count adds two separate statistics, e.g. 7 plus 2 gives 9. That total then
        // replaces $Turn in the localized %TurnCount template.
        int openedDoorCount = (int)(statistics.GetStat(DungeonStatistics.Stat_OpenedDoors) + statistics.GetStat(DungeonStatistics.Stat_ActionOpenedDoors));
        this.doorCountLabel.Text = AgeLocalizer.Instance.LocalizeString("%TurnCount").Replace("$Turn", openedDoorCount.ToString());
        // Unlike the two buttons above, this check also treats a null network manager as server or
        // single player.
        this.widget.Visible = (this.gameNetManager == null || this.gameNetManager.IsServerOrSinglePlayer());
        // The button starts with the dialog title. OnDialogFinished switches it to the next-level
        // or last-level title once the story dialogs are done.
        this.NextButtonLabel.Text = "%LiftNextDialogTitle";
        List<Hero> levelWinningHeroes = Hero.GetLevelWinningHeroes();
        // Reserves one child per winning hero from the portrait prefab. The refresh that follows
        // calls RefreshHeroPortrait for each slot to set that hero's icon.
        this.portraitTable.ReserveChildren(levelWinningHeroes.Count, this.portraitPfb, "Item");
        this.portraitTable.RefreshChildrenIList<Hero>(levelWinningHeroes, new AgeTransform.RefreshTableItem<Hero>(this.RefreshHeroPortrait), true, false);
        // A LevelCount of 999 or more takes the infinite layout, which slides between two fixed
        // markers instead of indexing markers by floor number.
        if (this.dungeon.ShipConfig.LevelCount < 999)
        {
            this.ShowLevelCursor();
        }
        else
        {
            this.ShowInfiniteLevelCursor();
        }
        // Hides every stat block now and queues their timed reveals, the first of which fires 0.3
        // seconds after Show.
        this.StartSpecificModifiers();
        SingletonManager.Get<AchievementManagerDOTE>(true).Commit();
        if (this.audioManager == null)
        {
            this.audioManager = Cyrotor.Unity.Framework.Services.GetService<IAudioEventService>();
        }
        // A new ambiance event starts on every Show, and Hide is what stops it.
        this.ambianceSFX = this.audioManager.Play2DEvent("Master/Ambiances/Ambiance_Elevator");
        this.chatPanelLift.ShowIfAvailable();
    }
    
    public override void Hide(bool instant = false)
    {
        // Lift.Hide runs once here and the reference is cleared, so an OnDialogFinished call after
        // Hide no longer forwards to the lift.
        if (this.lift != null)
        {
            this.lift.Hide();
            this.lift = null;
        }
        this.chatPanelLift.Hide(true);
        if (this.ambianceSFX != null)
        {
            this.ambianceSFX.stop();
            this.ambianceSFX = null;
        }
        // After this, anything that reads this.dungeon needs a fresh Show to set it again.
        this.dungeon = null;
        base.Hide(instant);
    }
    
    /// <summary>
    /// Runs the base loading first, then fetches the audio service that the delayed Show* reveal
    /// methods use, then starts every background texture loader.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.audioEventService = Cyrotor.Unity.Framework.Services.GetService<IAudioEventService>();
        for (int i = 0; i < this.backgroundsAutoLoaders.Length; i++)
        {
            this.backgroundsAutoLoaders[i].Load(null, false);
        }
        yield break;
    }
    
    protected override void OnUnload()
    {
        this.audioEventService = null;
        base.OnUnload();
    }
    
    /// <summary>
    /// Callback for the table refresh. It looks up the hero's GUI element by config name and sets
    /// the slot image only when both the element and its small icon resolve; otherwise the slot
    /// keeps its previous image.
    /// </summary>
    private void RefreshHeroPortrait(AgeTransform portraitSlot, Hero hero, int index)
    {
        GuiElement guiElement;
        Texture2D texture2D;
        if (base.GuiService.GuiPanelHelper.TryGetGuiElement(hero.Config.Name, out guiElement) && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
        {
            portraitSlot.GetComponent<AgePrimitiveImage>().Image = texture2D;
        }
    }
    
    /// <summary>
    /// Reached from the button and from Update. The order matters: non-authoritative peers return
    /// at once, and queued story dialogs are shown one per press. A still-open dialog panel is
    /// closed next, and only after both of these does the level advance.
    /// </summary>
    private void OnClickContinue()
    {
        if (this.gameNetManager != null && !this.gameNetManager.IsServerOrSinglePlayer())
        {
            return;
        }
        if (this.storyDialogManager.EnableDialog)
        {
            this.storyDialogManager.DisplayDialog();
            // If that call used up the last dialog, EnableDialog is now false. The panel's
            // OnFinished is then hooked so the button title changes when the player closes the
            // dialog, and OnDialogFinished unhooks it again.
            if (!this.storyDialogManager.EnableDialog)
            {
                this.dialogPanel.OnFinished += this.OnDialogFinished;
            }
            return;
        }
        // Reached when no dialogs remain but the last one is still on screen. Closing it counts as
        // finishing it, and this press does not advance the level.
        if (this.dialogPanel != null && this.dialogPanel.IsVisible)
        {
            this.dialogPanel.Hide(false);
            this.OnDialogFinished();
            return;
        }
        // Turns off the dialog manager component so no further dialog appears while the next level
        // or the victory panel loads.
        this.storyDialogManager.enabled = false;
        int levelCount = this.dungeon.ShipConfig.LevelCount;
        // Victory is reached when the next floor would pass the ship's count. With LevelCount 12
        // and Level 12, 13 > 12 and the victory panel is sent to all peers; at Level 11 the game
        // starts floor 12 instead.
        if (this.dungeon.Level + 1 > levelCount)
        {
            this.dungeon.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_ShowVictoryPanel, new object[0]);
        }
        else
        {
            GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
            if (gameNetworkManager.IsMultiplayerSession())
            {
                if (gameNetworkManager.IsServer())
                {
                    Cyrotor.Unity.Framework.Services.GetService<IGameControlService>().StartNextLevelMultiplayerGame();
                }
                else
                {
                    // This logs and returns without hiding the lift or this panel.
                    Diagnostics.LogError("EndLevelPanel continue button should only be accessible to server in multiplayer mode!", new object[0]);
                    return;
                }
            }
            else
            {
                Cyrotor.Unity.Framework.Services.GetService<IGameControlService>().StartNextLevelSinglePlayerGame();
            }
        }
        // Both the victory branch and the next-level branch end here by closing the dialog panel,
        // the lift and this panel.
        SingletonManager.Get<StoryDialogPanel>(true).Hide(false);
        SingletonManager.Get<Lift>(true).Hide();
        this.Hide(false);
    }
    
    public void OnDialogFinished()
    {
        if (this.lift != null)
        {
            this.lift.OnDialogFinished();
        }
        // With LevelCount 12, Level 11 shows the next-level title and Level 12 shows the
        // last-level title.
        this.NextButtonLabel.Text = ((this.dungeon.ShipConfig.LevelCount != this.dungeon.Level) ? "%LiftNextLevelTitle" : "%LiftLastLevelTitle");
        if (this.dialogPanel != null)
        {
            // Unsubscribing on every call means the handler added in OnClickContinue fires only
            // once. Removing a handler that was never added has no effect on a C# event.
            this.dialogPanel.OnFinished -= this.OnDialogFinished;
        }
    }
    
    /// <summary>
    /// Polls each frame, but only while the panel is visible and keyboard shortcuts are enabled. If
    /// both controls go down in the same frame, continue wins over focusing the chat.
    /// </summary>
    private void Update()
    {
        if (this.inputManager == null)
        {
            this.inputManager = Cyrotor.Unity.Framework.Services.GetService<IInputService>();
        }
        if (base.IsVisible && this.inputManager.KeyboardShortcutEnabled)
        {
            if (this.inputManager.GetControlDown(this.nextDialogControl))
            {
                this.OnClickContinue();
            }
            else if (this.inputManager.GetControlDown(Control.Chat_3))
            {
                this.chatPanelLift.Focus();
            }
        }
    }
    
    /// <summary>
    /// floorMarkers is indexed by floor, so Level must be at least 1 and the array must hold at
    /// least Level + 1 entries. Both labels and the cursor move from marker Level - 1 to marker
    /// Level, e.g. on floor 3 from floorMarkers[2] to floorMarkers[3].
    /// </summary>
    private void ShowLevelCursor()
    {
        this.progressBar.Visible = true;
        this.infiniteProgressBar.Visible = false;
        Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
        this.previousFloorLabel.Text = AgeLocalizer.Instance.LocalizeString("%LevelNumberTitle") + " " + this.dungeon.Level.ToString();
        this.previousFloorLabel.GetComponent<AgeModifierPosition>().StartY = this.floorMarkers[dungeon.Level - 1].Y;
        this.previousFloorLabel.GetComponent<AgeModifierPosition>().EndY = this.floorMarkers[dungeon.Level].Y;
        this.previousFloorLabel.AgeTransform.StartAllModifiers(true, false);
        // On the last floor, the next label names the dungeon exit instead of a floor number.
        if (this.dungeon.Level + 1 <= this.dungeon.ShipConfig.LevelCount)
        {
            this.nextFloorLabel.Text = AgeLocalizer.Instance.LocalizeString("%LevelNumberTitle") + " " + (this.dungeon.Level + 1).ToString();
        }
        else
        {
            this.nextFloorLabel.Text = AgeLocalizer.Instance.LocalizeString("%DungeonExitTitle");
        }
        this.nextFloorLabel.GetComponent<AgeModifierPosition>().StartY = this.floorMarkers[this.dungeon.Level - 1].Y;
        this.nextFloorLabel.GetComponent<AgeModifierPosition>().EndY = this.floorMarkers[this.dungeon.Level].Y;
        this.nextFloorLabel.AgeTransform.StartAllModifiers(true, false);
        this.floorCursor.GetComponent<AgeModifierPosition>().StartY = this.floorMarkers[this.dungeon.Level - 1].Y;
        this.floorCursor.GetComponent<AgeModifierPosition>().EndY = this.floorMarkers[this.dungeon.Level].Y;
        this.floorCursor.GetComponent<AgeModifierPosition>().StartAnimation();
    }
    
    /// <summary>
    /// The floor numbers in the labels still advance, but both labels and the cursor always slide
    /// from infiniteFloorMarkers[0] to infiniteFloorMarkers[1], so that array needs at least two
    /// entries.
    /// </summary>
    private void ShowInfiniteLevelCursor()
    {
        this.progressBar.Visible = false;
        this.infiniteProgressBar.Visible = true;
        Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
        this.infinitePreviousFloorLabel.Text = AgeLocalizer.Instance.LocalizeString("%LevelNumberTitle") + " " + dungeon.Level.ToString();
        this.infinitePreviousFloorLabel.GetComponent<AgeModifierPosition>().StartY = this.infiniteFloorMarkers[0].Y;
        this.infinitePreviousFloorLabel.GetComponent<AgeModifierPosition>().EndY = this.infiniteFloorMarkers[1].Y;
        this.infinitePreviousFloorLabel.AgeTransform.StartAllModifiers(true, false);
        this.infiniteNextFloorLabel.Text = AgeLocalizer.Instance.LocalizeString("%LevelNumberTitle") + " " + (dungeon.Level + 1).ToString();
        this.infiniteNextFloorLabel.GetComponent<AgeModifierPosition>().StartY = this.infiniteFloorMarkers[0].Y;
        this.infiniteNextFloorLabel.GetComponent<AgeModifierPosition>().EndY = this.infiniteFloorMarkers[1].Y;
        this.infiniteNextFloorLabel.AgeTransform.StartAllModifiers(true, false);
        this.infiniteFloorCursor.GetComponent<AgeModifierPosition>().StartY = this.infiniteFloorMarkers[0].Y;
        this.infiniteFloorCursor.GetComponent<AgeModifierPosition>().EndY = this.infiniteFloorMarkers[1].Y;
        this.infiniteFloorCursor.GetComponent<AgeModifierPosition>().StartAnimation();
    }
    
    /// <summary>
    /// Each block is hidden first so it can appear later. Invoke calls the methods below by name
    /// after the given number of seconds, so renaming a Show* method breaks its reveal. Delays go
    /// from 0.3 to 2.4 seconds in this order: title, heroes, floor time, total time, mobs, doors,
    /// resources, score.
    /// </summary>
    private void StartSpecificModifiers()
    {
        this.mainTitleToAnimate.Visible = false;
        this.heroesToAnimate.Visible = false;
        this.floorTimeToAnimate.Visible = false;
        this.totalTimeToAnimate.Visible = false;
        this.mobsKilledToAnimate.Visible = false;
        this.openedDoorsToAnimate.Visible = false;
        this.fidsToAnimate.Visible = false;
        this.scoreTitleToAnimate.Visible = false;
        base.Invoke("ShowMainTitle", 0.3f);
        base.Invoke("ShowHeroes", 0.8f);
        base.Invoke("ShowFloorTime", 1.3f);
        base.Invoke("ShowTotalTime", 1.5f);
        base.Invoke("ShowMobsKilled", 1.7f);
        base.Invoke("ShowOpenedDoors", 1.9f);
        base.Invoke("ShowFIDS", 2.1f);
        base.Invoke("ShowScore", 2.4f);
    }
    
    private void ShowMainTitle()
    {
        // This guard means a timer that fires after the panel has started hiding shows nothing and
        // plays no sound.
        if (base.IsVisible && !base.IsHiding)
        {
            this.mainTitleToAnimate.Visible = true;
            this.mainTitleToAnimate.StartAllModifiers(true, true);
            this.audioEventService.Play2DEvent("Master/GUI/ScoreScreen/FloorCleared");
        }
    }
    
    private void ShowHeroes()
    {
        if (base.IsVisible && !base.IsHiding)
        {
            this.heroesToAnimate.Visible = true;
            this.heroesToAnimate.StartAllModifiers(true, true);
            this.audioEventService.Play2DEvent("Master/GUI/ScoreScreen/BigScore");
        }
    }
    
    private void ShowFloorTime()
    {
        if (base.IsVisible && !base.IsHiding)
        {
            this.floorTimeToAnimate.Visible = true;
            this.floorTimeToAnimate.StartAllModifiers(true, true);
            this.audioEventService.Play2DEvent("Master/GUI/ScoreScreen/SmallScore");
        }
    }
    
    private void ShowTotalTime()
    {
        if (base.IsVisible && !base.IsHiding)
        {
            this.totalTimeToAnimate.Visible = true;
            this.totalTimeToAnimate.StartAllModifiers(true, true);
            this.audioEventService.Play2DEvent("Master/GUI/ScoreScreen/SmallScore");
        }
    }
    
    private void ShowMobsKilled()
    {
        if (base.IsVisible && !base.IsHiding)
        {
            this.mobsKilledToAnimate.Visible = true;
            this.mobsKilledToAnimate.StartAllModifiers(true, true);
            this.audioEventService.Play2DEvent("Master/GUI/ScoreScreen/SmallScore");
        }
    }
    
    private void ShowOpenedDoors()
    {
        if (base.IsVisible && !base.IsHiding)
        {
            this.openedDoorsToAnimate.Visible = true;
            this.openedDoorsToAnimate.StartAllModifiers(true, true);
            this.audioEventService.Play2DEvent("Master/GUI/ScoreScreen/SmallScore");
        }
    }
    
    private void ShowFIDS()
    {
        if (base.IsVisible && !base.IsHiding)
        {
            this.fidsToAnimate.Visible = true;
            this.fidsToAnimate.StartAllModifiers(true, true);
            this.audioEventService.Play2DEvent("Master/GUI/ScoreScreen/SmallScore");
        }
    }
    
    private void ShowScore()
    {
        if (base.IsVisible && !base.IsHiding)
        {
            this.scoreTitleToAnimate.Visible = true;
            this.scoreTitleToAnimate.StartAllModifiers(true, true);
            // The final score has its own sound, while the five stat blocks in between share the
            // small-score sound.
            this.audioEventService.Play2DEvent("Master/GUI/ScoreScreen/FinalScore");
        }
    }
}
