using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using Cyrotor.Unity.XboxOne;
using Multiplayer;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages user commands classic or toggle mode (such as pause) 
/// and start of game sessions.
/// </summary>
public class GameControlManager : Manager, IGameControlService, IService
{
    public static readonly string PauseForbiddenInMultiplayerError = "Pause_ForbiddenInMultiplayer";
    public static readonly string PauseForbiddenByShipError = "Pause_ForbiddenByShip";
    public static readonly int HeroGroupCount = 10;

    // Events
    public event RoomPowerModeChangedEventHandler OnRoomPowerToggleModeChanged;
    public event HeroStatsPanelChangedEventHandler OnHeroStatsPanelChanged;

    // Public Properties
    public bool RoomPowerMode { get; private set; }
    public string ConstructionBPName { get; set; }
    public bool MultipleModuleConstructionsMode { get; set; }
    public bool MultipleHeroSelectionMode { get; set; }
    public bool HeroGroupAssignationMode { get; set; }
    public bool IsMajorModuleCategorySelected { get; set; }
    public bool IsMinorModuleCategorySelected { get; set; }
    public bool ModuleDestructionMode { get; set; }
    public bool ForbidGamePause { get; set; }

    // Inspector Fields
    [SerializeField]
    private Texture2D roomPowerToggleCursorTexture;

    // Services
    private IGuiService guiManager;
    private IGameEventService gameEventManager;
    private IMatchMakingService matchMakingManager;
    private IRuntimeService runtimeManager;
    private IInputService inputService;

    // Cache
    private EndLevelPanel endLevelPanel;
    private HeroListPanel heroListPanel;

    // Multiplayer
    private ServicesMultiplayerSessionReference pendingMPJoin_sessionReference;
    private ulong pendingMPJoin_lobbyID;
    private bool pendingMPJoin_checkLobbyType;

    // Group
    public StaticString[][] HeroGroups { get; set; }

    /// <summary>
    /// Prepares the service.
    /// </summary>
    /// <returns>
    /// The next awaited object.
    /// </returns>
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        this.SetLastError(0, "Waiting for service dependencies...");

        // Bind Gui
        yield return base.BindService<IGuiService>(delegate (IGuiService service)
        {
            this.guiManager = service;
        });

        // Bind GameEventManager
        yield return base.BindService<IGameEventService>(delegate (IGameEventService service)
        {
            this.gameEventManager = service;
        });

        // Bind runtime
        yield return base.BindService<IRuntimeService>(delegate (IRuntimeService service)
        {
            this.runtimeManager = service;
        });

        // Bind match making
        yield return base.BindService<IMatchMakingService>(delegate (IMatchMakingService service)
        {
            this.matchMakingManager = service;
        });

        this.HeroGroups = new StaticString[HeroGroupCount][];
        Services.AddService<IGameControlService>(this);
    }

    public void SetRoomPowerToggleMode(bool on)
    {
        this.RoomPowerMode = on;
        if (on)
        {
            this.guiManager.ChangeCursor(roomPowerToggleCursorTexture, CursorMode.Auto);
        }
        else
        {
            this.guiManager.ChangeCursorToDefault();
        }

        if (this.OnRoomPowerToggleModeChanged != null)
        {
            this.OnRoomPowerToggleModeChanged(on);
        }
    }

    public void StartNewSinglePlayerGame()
    {
        Dungeon.PrepareForNewGame(false);
        this.StartSinglePlayerGame();
    }

    public void StartSavedSinglePlayerGame(string saveKey)
    {
        Dungeon.PrepareForSavedGame(saveKey, false);
        this.StartSinglePlayerGame();
    }

    public void StartNextLevelSinglePlayerGame()
    {
        // Prepare next level
        Dungeon.PrepareForNextLevel();

        // Stop and restart game
        this.StopGame();
        this.StartSinglePlayerGame();
    }

    public void StartLevelXSinglePlayerGame(int level)
    {
        Dungeon.PrepareForLevelX(level);

        // Stop and restart game
        this.StopGame();
        this.StartSinglePlayerGame();
    }



    public void StartNewMultiplayerGame()
    {
        Dungeon.PrepareForNewGame(true);
        this.runtimeManager.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby),
            new object[] { SessionMode.ONLINE_MULTIPLAYER });
    }

    public void StartSavedMultiplayerGame(string saveKey, int slotCount)
    {
        Dungeon.PrepareForSavedGame(saveKey, true);
        this.runtimeManager.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby),
            new object[] { SessionMode.ONLINE_MULTIPLAYER, saveKey, slotCount });
    }

    public void JoinMultiplayerGame(ulong lobbyID, bool checkLobbyType = true)
    {
        try
        {
            if (this.matchMakingManager.RequestLobbyList(SteamMatchMaking.ELobbyDistanceFilter.Worldwide))
            {
                this.pendingMPJoin_lobbyID = lobbyID;
                this.pendingMPJoin_checkLobbyType = checkLobbyType;
                this.matchMakingManager.MatchMakingRequestLobbyList += MatchMaking_CallbackRequestLobbyList;
            }
            else
            {
                Diagnostics.LogWarning("Failed to request the list of lobbies.");
                this.pendingMPJoin_sessionReference = null;
            }
        }
        catch
        {
            // Prevent multiple adds.
            this.matchMakingManager.MatchMakingRequestLobbyList -= MatchMaking_CallbackRequestLobbyList;
        }
    }

    private void MatchMaking_CallbackRequestLobbyList(object sender, MatchMakingRequestLobbyListEventArgs e)
    {
        this.matchMakingManager.MatchMakingRequestLobbyList -= MatchMaking_CallbackRequestLobbyList;
        this.DoJoinMultiplayerGame();
    }

    public void DoJoinMultiplayerGame()
    {
        Diagnostics.Log("DoJoinMultiplayerGame(), pendingMPJoin_lobbyID: {0}, pendingMPJoin_sessionReference: {1}.",
            this.pendingMPJoin_lobbyID, (this.pendingMPJoin_sessionReference == null)? "null" : this.pendingMPJoin_sessionReference.SessionName);

        ulong lobbyID = this.pendingMPJoin_lobbyID;
        if (this.pendingMPJoin_sessionReference != null)
        {
            lobbyID = (this.matchMakingManager as XboxOneManager).GetLobbyByMultiplayerSessionReference(this.pendingMPJoin_sessionReference);
        }

        Diagnostics.Log("DoJoinMultiplayerGame(), Using lobbyID: {0}.",
            lobbyID);

        this.pendingMPJoin_sessionReference = null;
        this.pendingMPJoin_lobbyID = 0;

        // Check lobby
        if (lobbyID == 0)
        {
            Diagnostics.LogWarning("DoJoinMultiplayerGame(), Canceled! because the session reference couldn't be found (maybe closed or turned private).");

            RequesterPanel requesterPanel = SingletonManager.Get<RequesterPanel>(true);
            if (requesterPanel != null)
            {
                requesterPanel.Display(
                    "%Error_LobbyJoinAvailability",
                    null,
                    RequesterPanel.ButtonsMode.OK,
                    "%RequesterPanelTitle",
                    -1,
                    true);
            }

            // Prevent pool running after the message box was displayed.
            SingletonManager.Get<XboxMainMenuPanel>(true).EndOfFirstPrompt();

            return;
        }
            
        try
        {
            LobbyDescription lobbyDescription = new LobbyDescription(this.matchMakingManager, lobbyID);

            // Check lobby joinable
            if (!lobbyDescription.IsJoinable(this.pendingMPJoin_checkLobbyType))
            {
                Diagnostics.LogWarning("DoJoinMultiplayerGame(), Canceled! because the lobby isn't joinable.");
                return;
            }

            Diagnostics.Log("DoJoinMultiplayerGame(), Proceeding...");

            // Take the join decision
            if (!string.IsNullOrEmpty(lobbyDescription.SaveKey))
            {
                Dungeon.PrepareForSavedGame(null, true);
                this.runtimeManager.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby),
                    new object[] { SessionMode.ONLINE_MULTIPLAYER, lobbyID, lobbyDescription.SaveKey, lobbyDescription.PlayerIDs.Length });
            }
            else
            {
                Dungeon.PrepareForNewGame(true);
                this.runtimeManager.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby),
                    new object[] { lobbyID });
            }

            // Hide undecided panels
            SingletonManager.Get<MPSaveListPanel>(true).Hide(true);
            SingletonManager.Get<RequesterPanel>(true).Hide(true);
        }
        catch (System.Exception ex)
        {
            Diagnostics.LogWarning("DoJoinMultiplayerGame(), Exception caught: {0}", ex.ToString());
            throw;
        }
    }

    public void StartNextLevelMultiplayerGame()
    {
        GameNetworkManager networkManager = SingletonManager.Get<GameNetworkManager>(true);
        if (!networkManager.IsMultiplayerSession())
        {
            Diagnostics.LogError("StartNextLevelMultiplayerGame should only be called in multiplayer games!");
            return;
        }
        if (!networkManager.IsServer())
        {
            Diagnostics.LogError("StartNextLevelMultiplayerGame should only be called by server!");
            return;
        }
        ISessionService sessionService = Services.GetService<ISessionService>();
        if (sessionService == null)
        {
            Diagnostics.LogError("Unable to get session manager!");
            return;
        }
        Session session = sessionService.Session as Session;
        if (session == null)
        {
            Diagnostics.LogError("Unable to get session from manager!");
            return;
        }
        session.GameServer.PostStateChange(typeof(GameServerState_RestartGame));
    }

    public void GoBackToMainMenu(bool killAutoSave = true)
    {
        Diagnostics.Log("GameControlManager.GoBackToMainMenu");
        GameNetworkManager networkManager = SingletonManager.Get<GameNetworkManager>(true);
        networkManager.StopMonitorPlayerLeft();
        networkManager.StopMonitorServerLeft();
        this.StopGame(killAutoSave);

        SingletonManager.Get<SessionListPanel>(true).Hide(false);
        SingletonManager.Get<MPSaveListPanel>(true).Hide(false);
        SingletonManager.Get<HeroPanel>(true).Hide(false);
        SingletonManager.Get<StoryDialogPanel>(true).Hide(false);
    }
                    
    public void SetHeroStatsPanelDisplay(bool on, bool displayInventory = true, bool autoHideMerchantPanel = true)
    {
        if (this.inputService == null)
        {
            this.inputService = Services.GetService<IInputService>();
        }

        HeroPanel heroListPanel = SingletonManager.Get<HeroPanel>(true);
        if (this.inputService.CurrentControlScheme == ControlScheme.KeyboardAndMouse)
        {
            HeroStatsPanel gamepadHeroStatsPanel = SingletonManager.Get<HeroStatsPanel>(false);
            if (Hero.SelectedHeroes.Count >= 1 && on)
            {
                if (Hero.SelectedHeroes.Count > 1)
                {
                    Hero.SelectedHeroes[0].Select(true, true, true);
                }

                if (gamepadHeroStatsPanel != null && gamepadHeroStatsPanel.BoundHero != Hero.SelectedHeroes[0])
                {
                    gamepadHeroStatsPanel.Unbind();
                    if (gamepadHeroStatsPanel.IsVisible)
                    {
                        gamepadHeroStatsPanel.Hide(true);
                    }

                    gamepadHeroStatsPanel.Bind(Hero.SelectedHeroes[0], 0);
                }

                if (heroListPanel.IsVisible && !heroListPanel.IsHiding)
                {
                    heroListPanel.RefreshContent();
                }
                else
                {
                    // If hiding, we must wait that hiding is done to show.
                    heroListPanel.ShowWhenFinishedHiding();
                }
            }
            else
            {
                heroListPanel.Hide(false);
                if (gamepadHeroStatsPanel != null)
                {
                    gamepadHeroStatsPanel.Unbind();
                }
            }
        }
        else
        {
            if (on)
            {
                if (heroListPanel.IsVisible)
                {
                    heroListPanel.RefreshContent();
                }
                else
                {
                    // If hiding, we must wait that hiding is done to show.
                    heroListPanel.ShowWhenFinishedHiding();
                }
            }
            else
            {
                heroListPanel.Hide(false);
            }
        }

        if (this.OnHeroStatsPanelChanged != null)
        {
            this.OnHeroStatsPanelChanged(on);
        }

        if (this.inputService.CurrentControlScheme == ControlScheme.KeyboardAndMouse)
        {
            SingletonManager.Get<MainGameScreen>(true).SetSharedInventoryPanelDisplay(on && displayInventory);

            if (autoHideMerchantPanel && !on)
            {
                MerchantPanel merchantPanel = SingletonManager.Get<MainGameScreen>(true).MerchantPanel;
                if (merchantPanel.IsVisible)
                {
                    merchantPanel.Hide(false);
                }
            }
        }
    }

    public void ToggleHeroStatsPanelDisplay()
    {
        this.SetHeroStatsPanelDisplay(!SingletonManager.Get<HeroPanel>(true).IsVisible);
    }

    /// <summary>
    /// Invoked when start interacting
    /// </summary>
    public void ClosePanelsAtStartOfInteraction()
    {
        if (
            Services.GetService<IInputService>().CurrentControlScheme == ControlScheme.GamepadWin &&
            !this.CanPauseGame())
        {
            if (SingletonManager.Get<HeroPanel>(true).IsVisible)
            {
                this.SetHeroStatsPanelDisplay(false);
                SingletonManager.Get<SelectableManager>(true).SetCategory(SelectionCategory.RoomForMove);
            }
        }

        var selectableManager = SingletonManager.Get<SelectableManager>(true);
        var currentCategory = selectableManager.CurrentCategory.Category;
        if (currentCategory == SelectionCategory.BuildMenu ||
            currentCategory == SelectionCategory.RoomForBuild ||
            currentCategory == SelectionCategory.Module)
        {
            selectableManager.SetCategory(SelectionCategory.RoomForMove);
        }

        if (PopupMenuPanel.GetTopPopupMenuPanel() != null)
        {
            PopupMenuPanel.CloseTopPopupMenuPanelForEscapeBehavior();
        }

        var merchantPanel = SingletonManager.Get<MerchantPanel>(true);
        if (merchantPanel != null && merchantPanel.IsVisible)
        {
            merchantPanel.Hide(true);
        }

        var stelePanel = SingletonManager.Get<StelePanel>(true);
        if (stelePanel != null)
        {
            stelePanel.Hide(true);
        }
    }

    public void SetSharedInventoryPanelDisplay(bool on)
    {
        MainGameScreen mainGameScreen = SingletonManager.Get<MainGameScreen>(true);
        if (mainGameScreen != null)
        {
            if (on)
            {
                mainGameScreen.CloseConcurrentInventoryPanel(mainGameScreen.SharedInventoryPanel);
                mainGameScreen.DisplayInventoryPanel(mainGameScreen.SharedInventoryPanel,
                    SingletonManager.Get<Dungeon>(true).SharedInventory);
            }
            else
            {
                mainGameScreen.SharedInventoryPanel.Hide(false);
            }
        }
    }

    public bool CanPauseGame(List<GuiError> guiErrors = null, bool ignoreShipConfig = false)
    {
        Dungeon dungeon = SingletonManager.Get<Dungeon>(false);
        if (dungeon == null)
        {
            return false;
        }
        if (!dungeon.IsStarted || !dungeon.IsDisplayed)
        {
            return false;
        }
        if (dungeon.IsLevelOver)
        {
            return false;
        }
        if (this.ForbidGamePause)
        {
            return false;
        }
        if (endLevelPanel == null)
        {
            endLevelPanel = SingletonManager.Get<EndLevelPanel>(true);
        }
        if (endLevelPanel.IsVisible)
        {
            return false;
        }
        GameNetworkManager networkManager = SingletonManager.Get<GameNetworkManager>(true);
        if (networkManager != null && networkManager.IsMultiplayerSession())
        {
            GuiError.Add(guiErrors, PauseForbiddenInMultiplayerError);
            return false;
        }

        // Forbid pause just in case, and display just the first error
        if (dungeon.ShipConfig != null && dungeon.ShipConfig.ForbidPause && !ignoreShipConfig)
        {
            GuiError.Add(guiErrors, PauseForbiddenByShipError);
            return false;
        }
        return true;
    }

    public void ToggleGamePause()
    {
        this.SetGamePause(Time.timeScale != 0.0f);

        if (Time.timeScale == 0.0f)
            SingletonManager.Get<AchievementManagerDOTE>(true).AddToStatistic(StatisticName.PAUSE_USES_NEGATIVE, -1);
    }

    public void SetGamePause(bool paused, bool ignoreCheck = false)
    {
        if (paused && !ignoreCheck && !CanPauseGame())
        {
            Diagnostics.LogError("Cannot pause game!");
            return;
        }
        GamePausePanel gamePausePanel = SingletonManager.Get<GamePausePanel>(true);
        IAudioService audioManager = Services.GetService<IAudioService>();
        Diagnostics.Assert(audioManager != null);
        if (paused)
        {
            Time.timeScale = 0.0f;
            gamePausePanel.Show();
            audioManager.SetCategoryVolume("InGameSFX/SFX/SFX_Pause", 0.0f, 0.5f);
        }
        else
        {
            Time.timeScale = 1.0f;
            gamePausePanel.Hide(false);
            audioManager.SetCategoryVolume("InGameSFX/SFX/SFX_Pause", 1.0f, 0.5f);
        }
        SingletonManager.Get<TurnPanel>(true).RefreshContent();
    }

    private void StartSinglePlayerGame()
    {
        this.runtimeManager.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby),
            new object[] { SessionMode.OFFLINE_SINGLEPLAYER });
    }

    // In parameters: bool killAutoSave = true
    private void StopGame(params object[] parameters)
    {
        bool killAutoSave = true;
        if (parameters.Length == 1 && parameters[0] is bool)
        {
            killAutoSave = (bool)parameters[0];
        }

        // Reset game event manager
        this.gameEventManager.TriggerGameStoppedEvent(killAutoSave);
        this.runtimeManager.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame),
            parameters);
    }

    public void AssignHeroGroup(int index)
    {
        this.HeroGroups[index] = new StaticString[Hero.SelectedHeroes.Count];
        for (int i = 0; i < Hero.SelectedHeroes.Count; i++)
        {
            this.HeroGroups[index][i] = Hero.SelectedHeroes[i].Config.Name;
        }

        if (this.heroListPanel == null)
        {
            this.heroListPanel = SingletonManager.Get<HeroListPanel>(true);
        }
        
        if (this.heroListPanel != null)
        {
            this.heroListPanel.RefreshContent();
        }
    }

}
