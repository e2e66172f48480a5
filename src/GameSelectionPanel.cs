/*
 * Runs the pre-game lobby screen where the player picks a ship, a difficulty, a lobby type and
 * heroes, for solo games, new multiplayer lobbies and resumed multiplayer saves. Display builds
 * the ship list, the locked ships and the hero slots, and pushes the starting choices into
 * Dungeon's next-generation parameters; on the host it also pushes them into lobby data.
 * RefreshContent then lays out the widgets and rebuilds the hero and competitor tables. Session
 * events only raise a flag, which Update handles on the frame loop, so a client's shown ship,
 * difficulty and lobby type follow the host's lobby data. CanChange… predicates guard every input
 * path, UpdateInteractivity copies them onto the buttons, and the confirm animation's end event
 * reports success to the handler given to Display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using UnityEngine;
using Cyrotor.Interop.Steamworks;
using Cyrotor;
using GameUI.Scripts;

/// <summary>
/// Popup panel with a split lifecycle. Awake fetches input and selection managers, and the Start
/// coroutine fetches the remaining singletons and schedules the lobby ping. OnLoad and OnUnload add
/// and remove the persona subscription, OnShow and OnHide pair the session subscription, and each
/// Display call starts a fresh selection.
/// </summary>
public class GameSelectionPanel : PopupMenuPanel
{
    #region Delegates
    /// <summary>
    /// Raised once per selection: with true when the confirm animation ends, with false from
    /// QuitLobby.
    /// </summary>
    public delegate void GameSelectionFinishedHandler(bool selectionConfirmed);
    public delegate void HeroesSelectionFinishedHandler(bool selectionConfirmed, StaticString selectedHero);
    public delegate void HeroSelectedHandler();
    public delegate void HeroUnselectedHandler();
    #endregion

    #region Fields
    [SerializeField]
    private AgeTransform shipGroup = null;
    [SerializeField]
    private AgePrimitiveLabel shipTitleLabel = null;
    [SerializeField]
    private AgePrimitiveImage shipTitleUnderline = null;
    [SerializeField]
    private AgePrimitiveLabel shipDescriptionLabel = null;
    [SerializeField]
    private AgeTransform difficultyGroup = null;
    [SerializeField]
    private AgeTransform lobbyTypeGroup = null;
    [SerializeField]
    private AgeTransform competitorsTable = null;
    [SerializeField]
    private GameObject competitorSlotPrefab = null;
    [SerializeField]
    private AgeControlButton[] shipSelectButtons = null;
    [SerializeField]
    private DynamicTextureLoader shipPreviousIconAutoLoader = null;
    [SerializeField]
    private DynamicTextureLoader shipNextIconAutoLoader = null;
    [SerializeField]
    private AgeTransform shipLockedGroup = null;
    [SerializeField]
    private DynamicTextureLoader shipLockedIconAutoLoader = null;
    [SerializeField]
    private AgePrimitiveLabel shipUnlockDescriptionLabel = null;
    [SerializeField]
    private AgeControlButton startButton = null;
    [SerializeField]
    private AgeControlButton cancelButton = null;
    [SerializeField]
    private AgeControlToggle startReadyToggle = null;
    [SerializeField]
    private GameDifficultyToggle[] gameDifficultyToggles = null;
    [SerializeField]
    private LobbyTypeToggle[] lobbyTypeToggles = null;
    /// <summary>
    /// Number of hero slots used when Display is called without a positive slotCount.
    /// </summary>
    [SerializeField]
    private int maxHeroCount = 4;
    [SerializeField]
    private AgeTransform heroesTable = null;
    [SerializeField]
    private Transform heroSelectionPfb = null;
    [SerializeField]
    private AgePrimitiveImage lockedShipImg = null;
    [SerializeField]
    private ChatPanelLobby chatPanelLobby = null;
    [SerializeField]
    private AgeTransform xboxDifficultyIcon = null;
    [SerializeField]
    private AgeTransform xboxLobbyIcon = null;
    /// <summary>
    /// Lobby type the host applies to a new multiplayer game; a resumed save always uses
    /// LobbyType.Invisible instead.
    /// </summary>
    [SerializeField]
    private LobbyType defaultLobbyType;

    /// <summary>
    /// Last known ready flag of each lobby member. It only decides which ready, unready or
    /// all-ready sound to play when a member's flag flips, and it is emptied whenever the session
    /// is replaced.
    /// </summary>
    private Dictionary<UInt64, Boolean> readinessByPlayerID = new Dictionary<ulong, Boolean>();
    private ShipConfig[] allShipConfigs = null;
    /// <summary>
    /// Names of the ships that pass the DLC filter and, in multiplayer, the ForbidMultiplayer
    /// filter, kept in database order. The previous and next arrows cycle through this list.
    /// </summary>
    private List<StaticString> availableShips = null;
    /// <summary>
    /// Ships in availableShips whose unlocking achievements are not earned. The list is filled only
    /// on the server or in solo, so on a client it stays empty.
    /// </summary>
    private List<StaticString> lockedShips = null;
    /// <summary>
    /// Null between OnHide and the next Display. UpdateShip tests for null to skip the "out"
    /// animation of a previous ship.
    /// </summary>
    private StaticString selectedShipName = null;
    /// <summary>
    /// Slot components whose list position equals the player or slot index. RefreshCompetitorSlot
    /// appends them in table order, and the solo branch of RefreshContent builds them directly.
    /// </summary>
    private List<CompetitorSlot> competitorSlots = new List<CompetitorSlot>();
    /// <summary>
    /// Created once in OnLoad so that every RefreshChildrenIList call reuses the same delegate
    /// instance.
    /// </summary>
    private AgeTransform.RefreshTableItem<Int32> refreshCompetitorSlotDelegate;
    private Int32 previousHeroCount = 0;
    private Session session = null; // backing field for Session
    private GameNetworkManager gameNetManager = null;
    /// <summary>
    /// Heroes the profile allows. selectableHeroesStats copies them and appends the random
    /// pseudo-hero, and selectableHeroesHidden is the second list GetHeroStats searches.
    /// </summary>
    private HeroGameStatsData[] selectableHeroes = null;
    private HeroGameStatsData[] selectableHeroesHidden;
    private List<HeroGameStatsData> selectableHeroesStats;
    private PrivateGameConfigManager privateGameConfigManager = null;
    private AchievementManagerDOTE achievementManager = null;
    private ShipSelectionCamera shipSelectionCamera;
    private MainMenuPanel mainMenuPanel;
    private IAudioEventService audioEventManager = null;
    private IAudioLayeredMusicService musicManager;
    private FMOD.Event ambiantSFX = null;
    private LayeredEvent musicEvent = null;
    private FMOD.Event currentShipSFX = null;
    /// <summary>
    /// Slot filled by the last TrySelectHero. In solo it is reused as the target when no slot still
    /// holds the random marker.
    /// </summary>
    private Int32 lastUsedSlotIndex;
    private IInputService inputManager;
    /// <summary>
    /// Read from the game config on every RefreshContent. The value from the previous refresh is
    /// where the duplicate-hero scan starts.
    /// </summary>
    private Int32 shipMaxHeroCount;
    /// <summary>
    /// Number of competitor slots for the current Display; it also sets the length of
    /// SelectedHeroes.
    /// </summary>
    private Int32 slotCount;

    /// <summary>
    /// Kept locally because, unlike difficulty and ship, lobby type is not stored in Dungeon's
    /// parameters. NavigateDown cycles from this value.
    /// </summary>
    private LobbyType currentLobbyType;
    /// <summary>
    /// Cached by RefreshContent and read by the start button, the hero items and
    /// UpdateInteractivity between refreshes.
    /// </summary>
    private Boolean isShipLocked;

    /// <summary>
    /// Marker for a slot with no chosen hero. It is also the config name of the pseudo-hero
    /// appended to selectableHeroesStats.
    /// </summary>
    public static readonly StaticString RandomHeroName = "_Random_";
    private SelectableManager selectableManager;
    private RequesterPanel requesterPanel;
    /// <summary>
    /// Set only when a saved multiplayer game is resumed by the server. It stays null for new games
    /// and for clients of a resumed save.
    /// </summary>
    private DungeonGenerationSaveData mpSaveData;
    private IDatabase<ShipConfig> shipConfigDB;
    private DLCController dlcController;
    #endregion

    #region Events
    /// <summary>
    /// Replaced, not combined, by each Display call, so only the latest caller's handler is
    /// notified.
    /// </summary>
    private event GameSelectionFinishedHandler OnGameSelectionFinished;

    #endregion

    #region Properties

    /// <summary>
    /// Set by the session event handlers and cleared by Update after OnLobbyDataChanged runs, so
    /// lobby changes are applied on the frame loop.
    /// </summary>
    private Boolean LobbyDataChanged { get; set; }
    /// <summary>
    /// Moves the LobbyDataChange and LobbyMemberDataChange subscriptions from the old session to
    /// the new one. An aborted session is stored as null.
    /// </summary>
    private Session Session
    {
        get
        {
            return this.session;
        }
        set
        {
            // Assigning the same instance does nothing, which keeps the handlers from being
            // subscribed twice.
            if (value != this.session)
            {
                if (null != this.session)
                {
                    this.session.LobbyDataChange -= this.Session_LobbyDataChange;
                    this.session.LobbyMemberDataChange -= this.Session_LobbyMemberDataChange;

                    // Emptying the cache makes the new session's members start from "not ready"
                    // again.
                    readinessByPlayerID.Clear();
                }

                if (value != null && !value.IsAborted)
                {
                    this.session = value;
                }
                else
                {
                    this.session = null;
                }

                if (null != this.Session)
                {
                    this.session.LobbyDataChange += this.Session_LobbyDataChange;
                    this.session.LobbyMemberDataChange += this.Session_LobbyMemberDataChange;
                }

                // Runs for every real change, including a change to null, which empties the
                // competitor table.
                this.RefreshCompetitorSlots();
            }
        }
    }

    [Service]
    private ISessionService SessionService { get; set; }

    [Service]
    private ISteamMatchMakingService SteamMatchMakingService { get; set; }

    [Service]
    private INetworkingService NetworkingService { get; set; }

    public Boolean IsMultiplayer { get; private set; }
    public Boolean IsSavedMPGame { get; private set; }

    public Int32 MPMinPlayerCount { get; private set; }

    public HeroSelectionItem RandomHeroItem { get; set; }

    public StaticString[] SelectedHeroes { get; private set; }

    public Dictionary<StaticString, HeroSelectionItem> HeroSelectionItemsByHeroName { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    /// True when the panel is displayed and every condition to launch the game is met.
    /// </summary>
    /// <returns></returns>
    public Boolean IsGameReadyToLaunch()
    {
        // The remaining tests run only while the panel is shown and holds a live session.
        if (!base.IsVisible || this.Session == null)
        {
            return false;
        }

        //consider the game as not "ready", the time we get disconnected from the Steam services
        if (null != this.NetworkingService && !this.NetworkingService.IsMultiplayerAvailable)
        {
            return false;
        }

        if (this.gameNetManager.IsMultiplayerSession() == false) // SinglePlayer OR Saved MPGame
        {
            return true;
        }

        // multiplayer here
        if (this.gameNetManager.GetPlayerCount() < this.MPMinPlayerCount)
        {
            return false;
        }

        // Members who never set the key count as not ready because of the false default.
        var readinesses = this.Session.GetLobbyMemberDataOfEveryone<Boolean>(Session.MEMBERDATA_IS_READY, false);
        // The length guard stops a short or empty array from passing, since All on an empty array
        // is true. Example: minimum 2 and flags [true, false, true] gives false, while [true,
        // true] gives true.
        if (readinesses != null && readinesses.Length >= MPMinPlayerCount)
        {
            return readinesses.All(b => b);
        }

        return false;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        // Persona changes refresh competitor names; OnUnload removes the same handler.
        ISteamClientService steamClientService = Services.GetService<ISteamClientService>();
        Diagnostics.Assert(steamClientService != null);
        steamClientService.ClientPersonaStateChanged += ISteamClientService_ClientPersonaStateChanged;

        //Init UI
        this.competitorsTable.DestroyAllChildren();
        // The table delegate must exist before any RefreshCompetitorSlots call, and the Session
        // setter can make such a call.
        this.refreshCompetitorSlotDelegate = this.RefreshCompetitorSlot;

        this.shipLockedIconAutoLoader.Load();
        this.shipPreviousIconAutoLoader.Load();
        this.shipNextIconAutoLoader.Load();

        this.closeOnRightClick = false;    // right click must not close this panel
    }

    /// <summary>
    /// Undoes OnLoad in reverse: persona handler, competitor table, then the cached delegate,
    /// before the base unload.
    /// </summary>
    protected override void OnUnload()
    {
        //disconnect from event
        ISteamClientService steamClientService = Services.GetService<ISteamClientService>();
        Diagnostics.Assert(steamClientService != null);
        steamClientService.ClientPersonaStateChanged -= ISteamClientService_ClientPersonaStateChanged;

        this.competitorsTable.DestroyAllChildren();
        this.refreshCompetitorSlotDelegate = null;

        base.OnUnload();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // Fetched on each show because OnHide clears it after unsubscribing, so SessionChange
        // subscriptions stay paired.
        this.SessionService = Services.GetService<ISessionService>();

        if (this.SessionService != null)
        {
            this.SessionService.SessionChange += SessionService_SessionChange;
            // The `as` cast yields null for a session of another type, which leaves the panel
            // without lobby data.
            this.Session = this.SessionService.Session as Session;
            // Only the toggle's display is reset here; Session.LocalPlayerReady is not written.
            startReadyToggle.State = false;
        }

        if (null == this.NetworkingService)
        {
            this.NetworkingService = Services.GetService<INetworkingService>();
        }

        // The ship scene camera runs only while this panel is shown; OnHide turns it off and
        // brings the main menu back.
        shipSelectionCamera.Camera.enabled = true;
        mainMenuPanel.Hide(true);

        HeroBiographyPanel heroBiographyPanel = SingletonManager.Get<HeroBiographyPanel>();
        heroBiographyPanel.Hide(true);

        ControlsOverviewPanel controlsOverviewPanel = SingletonManager.Get<ControlsOverviewPanel>();
        controlsOverviewPanel.Hide(true);

        // Both handles are kept so OnHide can stop the ambiance and the music.
        this.ambiantSFX = this.audioEventManager.Play2DEvent("Master/GUI/SpaceShip/ShipMenu_Ambiance");
        this.musicEvent = this.musicManager.PlayLayeredMusic("SpaceShipSelectionMenu_Music", "SpaceShipSelectionMenu_Music", 0);

        if (this.chatPanelLobby != null)
        {
            ChatManager chatManager = SingletonManager.Get<ChatManager>();
            chatManager.ClearHistory();
            this.chatPanelLobby.ShowIfAvailable();
        }

        // With a gamepad, the first hero item gets focus so navigation has a starting point. The
        // dictionary is filled by the RefreshContent that Display runs before Show.
        if (this.inputManager.CurrentControlScheme == ControlScheme.XBox
            && this.HeroSelectionItemsByHeroName != null
            && this.HeroSelectionItemsByHeroName.Count > 0)
        {
            HeroSelectionItem firstHero = this.HeroSelectionItemsByHeroName.First().Value;
            AGESelectable selectable = firstHero.GetComponentInChildren<AGESelectable>();
            selectableManager.Select(selectable, true);
            selectable.KeepDisplayOnStart = true;
        }
    }

    protected override IEnumerator OnHide(Boolean instant)
    {
        if (this.SessionService != null)
        {
            this.SessionService.SessionChange -= SessionService_SessionChange;
            // The Session setter unsubscribes the session handlers before the service reference is
            // dropped.
            this.Session = null;
            this.SessionService = null;
        }

        shipSelectionCamera.Camera.enabled = false;
        mainMenuPanel.Show();
        // Plays the outgoing ship animation without its launch sound.
        this.LaunchSelectedShipOutAnimation(true, playOutSFX: false);

        // Display relies on the null name so its first UpdateShip plays no "out" animation for a
        // stale ship.
        this.selectedShipName = null;

        if (this.currentShipSFX != null)
        {
            this.currentShipSFX.stop();
            this.currentShipSFX = null;
        }

        if (this.ambiantSFX != null)
        {
            this.ambiantSFX.stop();
            this.ambiantSFX = null;
        }

        if (this.musicEvent != null)
        {
            this.musicManager.StopMusic(this.musicEvent.Name);
            this.musicEvent = null;
        }

        if (this.chatPanelLobby != null)
        {
            this.chatPanelLobby.Hide(true);
        }

        // clearing some data
        this.allShipConfigs = null;
        this.availableShips = null;
        this.lockedShips = null;
        this.selectableHeroes = null;
        this.selectableHeroesStats = null;

        yield return base.OnHide(instant);
    }

    /// <summary>
    /// Called from Update once per burst of lobby events. It re-arms the disconnect handlers,
    /// refreshes slots and buttons, and on clients mirrors the host's choices.
    /// </summary>
    private void OnLobbyDataChanged()
    {
        if (null != this.Session)
        {
            if (this.IsGameReadyToLaunch())
            {
                // Removing before adding keeps exactly one subscription, however often the lobby
                // data changes.
                this.gameNetManager.OnPlayerLeft -= OnPlayerLeftAfterLaunch;
                this.gameNetManager.OnPlayerLeft += OnPlayerLeftAfterLaunch;
            }

            // A resumed save watches for the host leaving even before everyone is ready.
            if(this.IsGameReadyToLaunch() || this.IsSavedMPGame)
            {
                this.gameNetManager.OnServerLeft -= OnServerLeftAfterLaunch;
                this.gameNetManager.OnServerLeft += OnServerLeftAfterLaunch;
            }

            this.RefreshCompetitorSlots();

            this.UpdateInteractivity();

            // synchronizing displayed info
            if (!this.Session.IsHosting)
            {
                object gameDifficulty = Session.GetLobbyDataObject(Session.LOBBYDATA_GAME_DIFFICULTY);
                if (gameDifficulty != null)
                {
                    // Rights checks are skipped because a client would fail them, and sync is off
                    // so the client does not write lobby data back.
                    this.SelectGameDifficulty((gameDifficulty as string).ToEnum<GameDifficulty>(), syncOverNetwork: false, checkChangeRights: false);
                }

                object lobbyType = Session.GetLobbyDataObject(Session.LOBBYDATA_LOBBY_TYPE);
                if (lobbyType != null)
                {
                    this.SelectLobbyType((lobbyType as string).ToEnum<LobbyType>(), syncOverNetwork: false, checkChangeRights: false);
                }

                object selectedShip = Session.GetLobbyDataObject(Session.LOBBYDATA_GAME_SHIP);
                if (selectedShip != null)
                {
                    // UpdateShip returns at once when the name is unchanged, so repeated lobby
                    // updates don't restart the ship animation.
                    this.UpdateShip((String)selectedShip, nextOrPrevious: false, syncOverNetwork: false, refreshContent: true);
                }
            }
        }
    }

    private void OnPlayerLeftAfterLaunch(UInt64 playerID, StaticString playerLeftName)
    {
        // Falls back to a lookup by ID when the event gives no name.
        String name = (String) playerLeftName ?? this.gameNetManager.GetPlayerName(playerID);
        String playerLeftMessage = AgeLocalizer.Instance.LocalizeString("%PlayerLeftMessage").Replace("$PlayerName", name);
        SingletonManager.Get<RequesterPanel>().Display(playerLeftMessage,
            null,
            RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle");
    }

    /// <summary>
    /// Returns to the main menu first, then shows the host-left message on top.
    /// </summary>
    private void OnServerLeftAfterLaunch(UInt64 playerID, StaticString serverPlayerName)
    {
        //Resetting runtime state
        IGameControlService gameController = Services.GetService<IGameControlService>();
        gameController.GoBackToMainMenu(true);

        //Displaying message
        String name = (String) serverPlayerName ?? this.gameNetManager.GetPlayerName(playerID);
        String hostLeftMessage = AgeLocalizer.Instance.LocalizeString("%HostLeftMessage").Replace("$PlayerName", name);
        SingletonManager.Get<RequesterPanel>().Display(hostLeftMessage,
            null,
            RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle");
    }

    /// <summary>
    /// Only the flagged persona change triggers a refresh; other persona changes are ignored.
    /// </summary>
    private void ISteamClientService_ClientPersonaStateChanged(object sender, PersonaStateChangedEventArgs e)
    {
        // name change flag
        if ((e.Message.m_nChangeFlags & 1) > 0)
        {
            this.RefreshCompetitorSlots();
        }
    }

    /// <summary>
    /// Nothing happens while a ship transition runs or the game is launching. Otherwise a Yes/No
    /// requester is shown, worded for multiplayer or solo, and Yes reaches QuitLobby through
    /// OnQuitConfirmResult.
    /// </summary>
    private void QuitLobbyIfPossible()
    {
        if (this.CanQuitLobby())
        {
            if (this.IsMultiplayer)
            {
                SingletonManager.Get<RequesterPanel>().Display("%QuitLobbyConfirm", this.OnQuitConfirmResult, RequesterPanel.ButtonsMode.YesNo, "%RequesterPanelTitle");
            }
            else
            {
                SingletonManager.Get<RequesterPanel>().Display("%QuitSingleConfirm", this.OnQuitConfirmResult, RequesterPanel.ButtonsMode.YesNo, "%RequesterPanelTitle");
            }
        }
    }

    /// <summary>
    /// Order: post the out-game runtime state, report false to the selection handler, stop watching
    /// disconnects, then hide.
    /// </summary>
    public void QuitLobby(Boolean instantHide = false)
    {
        IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
        if (runtimeService != null)
        {
            runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
        }
        if (OnGameSelectionFinished != null)
        {
            OnGameSelectionFinished(false);
        }

        this.gameNetManager.StopMonitorPlayerLeft();
        this.gameNetManager.StopMonitorServerLeft();

        this.Hide(instantHide);
    }

    /// <summary>
    /// Called for each member data change. A member seen for the first time starts as false, so
    /// becoming ready counts as a flip. Example: A ready and B unready, then B turns ready: every
    /// value is true and the all-ready sound plays instead of the single ready sound.
    /// </summary>
    private void UpdateReadinessByPlayerID(UInt64 playerID)
    {
        if (this.Session == null)
        {
            return;
        }

        if (!readinessByPlayerID.ContainsKey(playerID))
        {
            readinessByPlayerID.Add(playerID, false);
        }
        Boolean currentReadiness = this.Session.GetLobbyMemberData(playerID, Session.MEMBERDATA_IS_READY, false);
        if (readinessByPlayerID[playerID] != currentReadiness)
        {
            readinessByPlayerID[playerID] = currentReadiness;
            //Play a sound
            if (readinessByPlayerID.Values.All(ready => ready == true))
            {
                this.audioEventManager.Play2DEvent("Master/GUI/Lobby/AllReady");
            }
            else if (currentReadiness)
            {
                this.audioEventManager.Play2DEvent("Master/GUI/Lobby/Ready");
            }
            else
            {
                this.audioEventManager.Play2DEvent("Master/GUI/Lobby/UnReady");
            }
        }
    }

    #region Callbacks

    /// <summary>
    /// Opens the separate difficulty selection panel with no callback.
    /// </summary>
    private void OnGameDifficultyButtonClick()
    {
        SingletonManager.Get<GameDifficultySelectionPanel>().StartSelection(null);
    }

    private void OnStartReadyToggleCB()
    {
        this.SetLocalPlayerReadyState(this.startReadyToggle.State);
    }

    /// <summary>
    /// Update the readiness and start the game if needed
    /// </summary>
    private void SetLocalPlayerReadyState(Boolean ready)
    {
        // Returns early once launch conditions hold, so readiness cannot change after that point.
        if (this.IsGameReadyToLaunch())
        {
            return; //already started, already visibly disabled.
        }

        this.startReadyToggle.State = ready;
        // Writing LocalPlayerReady publishes readiness to the lobby; the resulting member data
        // event reaches UpdateReadinessByPlayerID.
        this.Session.LocalPlayerReady = ready;

        // race conditions management when running CanChangeMPReadyState, therefore preventing the user from changing back his mind
        startReadyToggle.AgeTransform.Enable = false;
        // On a gamepad a full refresh re-evaluates hero item registration for the new state.
        if (inputManager.CurrentControlScheme == ControlScheme.XBox)
        {
            RefreshContent();
        }
    }

    /// <summary>
    /// Rebuilds one table row per slot index. Example: slotCount 3 gives indexes 0, 1 and 2, and
    /// RefreshCompetitorSlot appends the slots in that order, so competitorSlots[i] belongs to slot
    /// i.
    /// </summary>
    private void RefreshCompetitorSlots()
    {
        if (this.Session == null)
        {
            this.competitorsTable.DestroyAllChildren();
            return;
        }

        this.competitorSlots.Clear();

        // refresh competitors
        List<Int32> slotIndexes = new List<Int32>(this.slotCount);
        for (Int32 index = 0; index < this.slotCount; ++index)
        {
            slotIndexes.Add(index);
        }

        // Reserves the rows before refreshing so every index has a child to bind.
        this.competitorsTable.ReserveChildren(this.slotCount, this.competitorSlotPrefab.transform, "Item");
        this.competitorsTable.RefreshChildrenIList(slotIndexes, this.refreshCompetitorSlotDelegate, forceRefresh: true, activeSelfAfterValidation: true);
    }

    /// <summary>
    /// The table passes each list value as title and its position as index. With the 0..n-1 list
    /// built by RefreshCompetitorSlots both are equal.
    /// </summary>
    private void RefreshCompetitorSlot(AgeTransform tableItem, Int32 title, Int32 index)
    {
        if (tableItem == null)
        {
            throw new InvalidOperationException();
        }

        CompetitorSlot competitorSlot = tableItem.GetComponent<CompetitorSlot>();
        if (competitorSlot != null)
        {
            competitorSlot.RefreshContent(index);
            this.competitorSlots.Add(competitorSlot);
        }
    }

    /// <summary>
    /// Only flags the change; Update does the work on the next frame.
    /// </summary>
    private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
    {
        this.LobbyDataChanged = true;
    }

    private void Session_LobbyMemberDataChange(object sender, LobbyMemberDataChangeEventArgs e)
    {
        // The readiness sound plays right away, while the rest of the refresh waits for Update.
        this.UpdateReadinessByPlayerID(e.MemberID);
        this.LobbyDataChanged = true;
    }

    /// <summary>
    /// Follows the session service: closing or aborting drops the session, opening adopts the new
    /// one.
    /// </summary>
    private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
    {
        switch (e.Action)
        {
            case SessionChangeAction.Aborted:
            case SessionChangeAction.Closed:
                this.Session = null;
                break;
            case SessionChangeAction.Opened:
                this.Session = e.Session as Session;
                break;
            case SessionChangeAction.LobbyMemberDataChange:
                // Member data changes arrive through Session_LobbyMemberDataChange instead.
                break;
            case SessionChangeAction.RefreshContent:
                this.RefreshContent();
                break;
        }
    }

    /// <summary>
    /// Runs every second through InvokeRepeating. While the panel is shown in multiplayer, the host
    /// re-pushes all lobby data.
    /// </summary>
    private void LobbyPingUpdate()
    {
        if (this.IsVisible && this.IsMultiplayer && gameNetManager.IsServer())
        {
            this.session.PushAllLobbyData();
        }
    }

    /// <summary>
    /// Escape and the close action both go through the same guarded quit confirmation.
    /// </summary>
    public override void OnEscapeBehavior()
    {
        this.QuitLobbyIfPossible();
    }

    public override void ClosePanel()
    {
        this.QuitLobbyIfPossible();
    }

    protected override void Awake()
    {
        base.Awake();

        // Fetched in Awake, before Start's coroutine, because Update and OnShow read the input
        // scheme.
        this.inputManager = Services.GetService<IInputService>();

        this.selectableManager = SingletonManager.Get<SelectableManager>();
    }

    protected override IEnumerator Start()
    {
        yield return this.StartCoroutine(base.Start());

        this.privateGameConfigManager = SingletonManager.Get<PrivateGameConfigManager>();
        this.achievementManager = SingletonManager.Get<AchievementManagerDOTE>();
        this.audioEventManager = Services.GetService<IAudioEventService>();
        this.musicManager = Services.GetService<IAudioLayeredMusicService>();
        this.dlcController = SingletonManager.Get<DLCController>();
        this.gameNetManager = SingletonManager.Get<GameNetworkManager>();
        this.shipSelectionCamera = SingletonManager.Get<ShipSelectionCamera>();
        this.mainMenuPanel = SingletonManager.Get<MainMenuPanel>();
        // Invoked by name every second from one second after Start, whether or not the panel is
        // shown; LobbyPingUpdate checks visibility itself.
        this.InvokeRepeating("LobbyPingUpdate", 1f, 1f);
    }

    /// <summary>
    /// Display the Game panel with the relevant lobby type.
    /// </summary>
    /// <param name="isMultiplayer">true for a multiplayer game</param>
    /// <param name="mpSaveKey">Pass saveKey here and shipName will be retrieved automatically just like the difficulty level</param>
    public void Display(Boolean isMultiplayer = false, String mpSaveKey = null, Int32 slotCount = -1, GameSelectionFinishedHandler onGameSelectionFinished = null)
    {
        // Entry point for a new selection. It resets heroes, builds the ship and unlock lists,
        // applies the saved or default ship, difficulty and lobby type, lays out the panel, then
        // shows it. A second call while shown only logs a warning.
        if (base.IsVisible)
        {
            Diagnostics.LogWarning("GameSelectionPanel.Display: already displayed!");
            return;
        }

        if (this.shipConfigDB == null)
        {
            this.shipConfigDB = Databases.GetDatabase<ShipConfig>();
        }

        this.IsMultiplayer = isMultiplayer;

        // Used only by the saved-game loop below to publish each player's hero.
        Session session = this.gameNetManager.GetSession();

        this.IsSavedMPGame = !String.IsNullOrEmpty(mpSaveKey);
        this.mpSaveData = null;
        // Only the server loads save data; clients of a resumed game keep mpSaveData null and
        // follow lobby data.
        if (this.IsSavedMPGame && this.gameNetManager.IsServer())
        {
            this.mpSaveData = GameSave.GetBestSaveData(mpSaveKey, true);
        }

        this.MPMinPlayerCount = this.gameNetManager.GetMultiplayerMinPlayerCount();
        // Lowers the quorum to the players still connected in the save. Example: a minimum of 3
        // with 2 still connected gives 2.
        if (this.mpSaveData != null)
        {
            Int32 playerCount = this.mpSaveData.GetStillConnectedPlayerCount();
            if (playerCount < this.MPMinPlayerCount)
            {
                this.MPMinPlayerCount = playerCount;
            }
        }

        Int32 j = 0;
        // Every entry of the next game's hero list is reset to the random marker; a null array is
        // skipped.
        while (Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes != null
               && j < Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes.Length)
        {
            Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes[j] = RandomHeroName;
            j++;
        }

        // CompetitorSlot
        if (this.competitorsTable != null)
        {
            this.competitorsTable.DestroyAllChildren();
            this.competitorSlots.Clear();
        }

        this.OnGameSelectionFinished = onGameSelectionFinished;

        // ship stuff
        this.allShipConfigs = this.shipConfigDB.GetValues();
        this.availableShips = new List<StaticString>();

        int n;
        int shipConfigLength = this.allShipConfigs.Length;
        for (n = 0; n < shipConfigLength; n++)
        {
            ShipConfig config = this.allShipConfigs[n];
            if (!this.dlcController.IsObjectAvailable(DLCObjectType.Ship, config.Name))
            {
                continue;
            }

            if (IsMultiplayer && config.ForbidMultiplayer)
            {
                continue;
            }

            this.availableShips.Add(config.Name);
        }

        this.selectedShipName = null;
        // A resumed game uses the saved ship, otherwise the first database entry. If that entry
        // was filtered out, IsSelectedShipLocked reports it as locked. RefreshContent is deferred
        // because lockedShips and the hero lists are not built yet.
        if (this.mpSaveData != null)
        {
            this.UpdateShip(this.mpSaveData.ShipName, refreshContent: false);
        }
        else
        {
            this.UpdateShip(this.shipConfigDB.GetValues()[0].Name, refreshContent: false);
        }

        this.selectableHeroes = UserProfile.GetSelectableHeroes(false);

        this.selectableHeroesStats = new List<HeroGameStatsData>(this.selectableHeroes);
        // The random pseudo-hero is always unlocked and is added at the end, so the heroes table
        // shows it last.
        this.selectableHeroesStats.Add(new HeroGameStatsData() { ConfigName = RandomHeroName, Status = HeroStatus.Unlocked });

        this.selectableHeroesHidden = UserProfile.GetSelectableHeroes(true);

        ////////////////
        //heroes stuff//
        ////////////////
        this.slotCount = slotCount > 0 ? slotCount : this.maxHeroCount;
        this.SelectedHeroes = new StaticString[this.slotCount];

        // making sure all the players are considered as playable
        for (Int32 i = 0; i < this.slotCount; i++)
        {
            this.SelectedHeroes[i] = RandomHeroName;
            if (this.IsSavedMPGame && this.mpSaveData != null)
            {
                // Precondition for resumed games: the save lists at least slotCount players, in
                // slot order.
                UInt64 playerID = this.mpSaveData.Players[i].ID;

                StaticString heroName = RandomHeroName;

                // Full game saves carry heroes with SimDescName; other save data falls back to
                // HeroesPersistent. In both cases the first hero owned by this player wins, and
                // random remains when none matches.
                GameSaveData gameSaveData = this.mpSaveData as GameSaveData;
                if (gameSaveData != null)
                {
                    for (Int32 h = 0; h < gameSaveData.Heroes.Length; h++)
                    {
                        if (gameSaveData.Heroes[h].OwnerPlayerID == playerID)
                        {
                            heroName = gameSaveData.Heroes[h].SimDescName;
                            break;
                        }
                    }
                }
                else
                {
                    for (Int32 h = 0; h < this.mpSaveData.HeroesPersistent.Length; h++)
                    {
                        if (this.mpSaveData.HeroesPersistent[h].OwnerPlayerID == playerID)
                        {
                            heroName = this.mpSaveData.HeroesPersistent[h].HeroDescName;
                            break;
                        }
                    }
                }

                String key = String.Format(Session.LOBBYDATA_HERO_BY_PLAYER_ID, playerID);
                // Publishes each player's saved hero under a lobby key formatted with the player
                // ID.
                session.SetLobbyData(key, heroName.ToString());
            }
        }

        //clear heroes infos
        this.competitorSlots.Clear();

        //init each selected hero
        for (Int32 i = 0; i < this.SelectedHeroes.Length; i++)
        {
            this.SelectHero(i, this.SelectedHeroes[i]);
        }
        Dungeon.SetSelectedHeroes(this.SelectedHeroes);

        ////////////////////////////////
        // ship availability handling //
        ////////////////////////////////
        this.lockedShips = new List<StaticString>();
        if (this.gameNetManager.IsServerOrSinglePlayer())
        {
            ShipUnlockData[] shipUnlocks = this.privateGameConfigManager.ShipUnlocks;
            foreach (StaticString shipName in this.availableShips)
            {
                Boolean unlocked = false;
                try
                {
                    Boolean found = false;
                    ShipUnlockData shipUnlockData = new ShipUnlockData();
                    for (Int32 i = 0; i < shipUnlocks.Length; i++)
                    {
                        if (shipUnlocks[i].ShipName == shipName)
                        {
                            shipUnlockData = shipUnlocks[i];
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        foreach (AchievementName achievementName in shipUnlockData.UnlockingAchievement)
                        {
                            if (this.achievementManager.GetAchievement(achievementName, false))
                            {
                                unlocked = true;
                                Diagnostics.Log("Ship {0} is unlocked thanks to {1}", shipName, achievementName.ToString());
                                break;
                            }
                        }
                    }
                    else
                    {
                        unlocked = true;
                    }

                    if (!unlocked)
                    {
                        this.lockedShips.Add(shipName);
                    }
                }
                catch (Exception ex)
                {
                    Diagnostics.LogError("Exception raised while retrieving ShipUnlockData for ship name {0}: {1}\n{2}", shipName, ex.Message, ex.StackTrace);
                }
            }
        }

        // difficulty
        if (this.mpSaveData != null)
        {
            this.SelectGameDifficulty(this.mpSaveData.GameDifficulty, syncOverNetwork: true, checkChangeRights: false);
        }
        else if (this.gameNetManager.IsServerOrSinglePlayer())
        {
            this.SelectGameDifficulty(GameDifficulty.Normal, syncOverNetwork: true, checkChangeRights: false);
        }

        if (this.gameNetManager.IsServer())
        {
            // Lobby type is set only on the host: Invisible for a resumed save, otherwise the
            // configured default.
            this.SelectLobbyType(this.IsSavedMPGame ? LobbyType.Invisible : this.defaultLobbyType, syncOverNetwork: true, checkChangeRights: false);
        }

        //Purge invalide heroes stats --
        List<HeroGameStatsData> heroes = new List<HeroGameStatsData>(UserProfile.Data.HeroesGameStats);
        foreach (HeroGameStatsData data in heroes)
        {
            HeroConfig heroConfig = Databases.GetDatabase<HeroConfig>().GetValue(data.ConfigName);
            if (heroConfig == null)
            {
                Diagnostics.LogWarning(data.ConfigName + " was found in profile but not in config");
                UserProfile.Data.HeroesGameStats.Remove(data);
            }
        }

        // basically send Analytics only for the player 1 when Googles Analytics are ready
        GoogleAnalyticsManager googleAnalyticsManager = SingletonManager.Get<GoogleAnalyticsManager>();
        if (googleAnalyticsManager != null && googleAnalyticsManager.SentUnlockAnalytics == false)
        {
            // Unlocked ships are all configs minus locked ones. Example: 6 configs with 1 locked
            // reports 5, together with the count of unlocked heroes.
            googleAnalyticsManager.SendUnlockAnalytics(
                this.allShipConfigs.Length - this.lockedShips.Count,
                selectableHeroes.Count(hero => hero.Status == HeroStatus.Unlocked));
        }

        // The in animation marks a transition, so every change stays blocked until OnShipArrived
        // fires.
        this.LaunchSelectedShipInAnimation();

        // Content is built before Show, so OnShow can focus the first hero item.
        this.RefreshContent();

        SteamAPI.SteamFriends.SetRichPresence("status", AgeLocalizer.Instance.LocalizeString(this.IsMultiplayer ? "%RichPresenceInMultiplayerLobby" : "%RichPresenceInSinglePlayerLobby"));
        this.Show();

        // Any other menu panel that might be open is hidden at once, along with a pending
        // requester.
        GuiPanel panel = SingletonManager.Get<CreditsPanel>();
        if (panel != null)
        {
            panel.Hide(instant: true);
        }

        panel = SingletonManager.Get<JournalPanel>();
        if (panel != null)
        {
            panel.Hide(instant: true);
        }

        panel = SingletonManager.Get<OptionsPanel>();
        if (panel != null)
        {
            panel.Hide(instant: true);
        }

        panel = SingletonManager.Get<SessionListPanel>();
        if (panel != null)
        {
            panel.Hide(instant: true);
        }

        panel = SingletonManager.Get<AlbumPanel>();
        if (panel != null)
        {
            panel.Hide(instant: true);
        }

        panel = SingletonManager.Get<SituationDialogPanel>();
        if (panel != null)
        {
            panel.Hide(instant: true);
        }

        panel = SingletonManager.Get<StoryDialogPanel>();
        if (panel != null)
        {
            panel.Hide(instant: true);
        }

        GuiModalPanel modalPanel = SingletonManager.Get<RequesterPanel>();
        if (modalPanel != null)
        {
            modalPanel.Hide(instant: true);
        }
    }

    /// <summary>
    /// Refreshes ship text and lock state, stacks the groups vertically, checks for duplicate
    /// heroes, rebinds every hero item, and in solo rebuilds the competitor slots. Precondition:
    /// selectedShipName is set and present in the ship database.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        this.isShipLocked = this.IsSelectedShipLocked();

        // update ship's info
        ShipConfig config = this.shipConfigDB.GetValue(this.selectedShipName);
        this.shipTitleLabel.Text = config.GetLocalizedName(this.isShipLocked);
        this.shipTitleLabel.AgeTransform.Width = this.shipTitleLabel.Font.ComputeTextWidth(this.shipTitleLabel.Text);
        this.shipTitleUnderline.AgeTransform.Width = this.shipTitleLabel.AgeTransform.Width;
        // The layout below reads the label's height after ForceText, so the height is reset first.
        this.shipDescriptionLabel.AgeTransform.Height = 0f;
        this.shipDescriptionLabel.ForceText(config.GetLocalizedDescription());
        if (this.isShipLocked)
        {
            this.shipLockedGroup.Visible = true;
            this.shipUnlockDescriptionLabel.Text = config.GetLocalizedUnlockDescription();
        }
        else
        {
            this.shipLockedGroup.Visible = false;
            this.shipUnlockDescriptionLabel.Text = String.Empty;
        }

        // Reposition panels to fit in the layout
        this.shipGroup.Height = this.shipDescriptionLabel.AgeTransform.Y + this.shipDescriptionLabel.AgeTransform.Height;

        Single y = this.shipGroup.Y + this.shipGroup.Height;
        this.difficultyGroup.Y = y + this.difficultyGroup.PixelMarginTop;

        y = this.difficultyGroup.Y + this.difficultyGroup.Height;
        // The lobby type group is shown and stacked only in multiplayer; in solo the chat follows
        // the difficulty group.
        this.lobbyTypeGroup.Visible = this.IsMultiplayer;
        if (this.IsMultiplayer)
        {
            this.lobbyTypeGroup.Y = y + this.lobbyTypeGroup.PixelMarginTop;
            y = this.lobbyTypeGroup.Y + this.lobbyTypeGroup.Height;
        }

		if (this.chatPanelLobby != null)
		{
            this.chatPanelLobby.AgeTransform.PixelMarginTop = y + this.chatPanelLobby.InputTextField.AgeTransform.Height;
            this.chatPanelLobby.OnResized();
        }

        // The locked-ship image appears only for the host or solo player of a new game.
        this.lockedShipImg.AgeTransform.Visible = this.isShipLocked && this.mpSaveData == null && this.gameNetManager.IsServerOrSinglePlayer();

        //Adjust heroes - Ugly hack to avoid error if WarTable has not enough heroes to sastify shipMaxHeroCount's capacity
        Int32 oldShipMaxHeroCount = this.shipMaxHeroCount;
        // The hero count comes from the game config, not from the selected ship.
        this.shipMaxHeroCount = (Int32)GameConfig.GetGameConfig().PlayerInitHeroCount.GetValue(null);

        DungeonGenerationParams dungeonGenerationParams = Dungeon.NextDungeonGenerationParams;
        if (dungeonGenerationParams.NewGame_SelectedHeroes != null)
        {
            // Only slots added since the last refresh are checked; a hero also present elsewhere
            // in the list is reset to random. Example: old 2, new 4, heroes [A, B, A, C] resets
            // slot 2 to random and keeps C. If the count did not grow, nothing runs.
            for (Int32 i = oldShipMaxHeroCount; i < Mathf.Min(this.shipMaxHeroCount, Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes.Length); i++)
            {
                if (Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes.Count(hero => hero == Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes[i]) > 1)
                {
                    Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes[i] = RandomHeroName;
                }
            }
        }

        // update heroes table and selection items
        this.UnbindHeroSelectionItems();

        if (HeroSelectionItemsByHeroName == null)
        {
            HeroSelectionItemsByHeroName = new Dictionary<StaticString, HeroSelectionItem>();
        }
        else
        {
            // Repopulated by RefreshHeroSelectionItem; a config name seen twice in one refresh
            // would make Add throw.
            HeroSelectionItemsByHeroName.Clear();
        }

        // One row per selectable hero, plus the random pseudo-hero.
        this.heroesTable.ReserveChildren(this.selectableHeroesStats.Count, this.heroSelectionPfb, "HeroSelectionItem");
        this.heroesTable.RefreshChildrenArray(this.selectableHeroesStats.ToArray(), this.RefreshHeroSelectionItem);

        // update competitors table for solo
        if (!this.IsMultiplayer)
        {
            this.competitorSlots.Clear();
            this.competitorsTable.DestroyAllChildren();

            // Solo count is the save's still-connected players when resuming, otherwise
            // shipMaxHeroCount. Example: 4 creates "0-HeroSlot" to "3-HeroSlot". Slots past
            // SelectedHeroes or with an empty name stay without a hero.
            for (int playerIndex = this.mpSaveData != null ? this.mpSaveData.GetStillConnectedPlayerCount() : this.shipMaxHeroCount, slotIdx = 0; slotIdx < playerIndex; slotIdx++)
            {
                GameObject competitorSlotPfb = GameObject.Instantiate(this.competitorSlotPrefab) as GameObject;

                competitorSlotPfb.name = slotIdx.ToString() + "-HeroSlot";
                competitorSlotPfb.transform.parent = this.competitorsTable.transform;

                CompetitorSlot competitorSlot = competitorSlotPfb.GetComponent<CompetitorSlot>();
                competitorSlot.SetSlotIndex(slotIdx);
                if (slotIdx < this.SelectedHeroes.Length && !string.IsNullOrEmpty(this.SelectedHeroes[slotIdx]))
                {
                    competitorSlot.UpdateHero(this.GetHeroStats(this.SelectedHeroes[slotIdx]));
                }

                this.competitorSlots.Add(competitorSlot);
            }

            this.competitorsTable.ArrangeChildren();
            //The game creator can change the ship ?
            this.competitorsTable.Enable = !this.IsSelectedShipLocked();
        }
    }

    /// <summary>
    /// Each ship name has its own sprite animation in the ship selection camera scene.
    /// </summary>
    private SpriteAnimationRuntime2 GetShipAnimation(StaticString shipName)
    {
        return this.shipSelectionCamera.GetShipAnimation(shipName);
    }

    /// <summary>
    /// True from an in or confirm animation until its end event. While set, every CanChange…
    /// predicate returns false.
    /// </summary>
    private Boolean isRunningShipTransition { get; set; }

    /// <summary>
    /// Listens for OnShipArrived to end the transition, marks the ship selected, and keeps its
    /// sound handle so later out or hide calls can stop it.
    /// </summary>
    private void LaunchSelectedShipInAnimation()
    {
        SpriteAnimationRuntime2 shipAnimation = this.GetShipAnimation(this.selectedShipName);
        shipAnimation.MonitorAnimEvent("OnShipArrived", OnShipArrivedAnimEvent);
        shipAnimation.SetBool(SpriteAnimationBool.IsSelected, true);

        ShipConfig shipConfig = this.shipConfigDB.GetValue(this.selectedShipName);

        this.currentShipSFX = this.audioEventManager.Play2DEvent("Master/GUI/SpaceShip/SpaceShip_" + shipConfig.Name);

        // don't let transition be interrupted
        this.isRunningShipTransition = true;
        this.UpdateInteractivity();
    }

    /// <summary>
    /// The nextOrPrevious flag picks the exit direction: true for next, false for previous. The
    /// launch sound is optional and is off when hiding.
    /// </summary>
    private void LaunchSelectedShipOutAnimation(Boolean nextOrPrevious, Boolean playOutSFX = true)
    {
        SpriteAnimationRuntime2 shipAnimation = this.GetShipAnimation(this.selectedShipName);
        shipAnimation.SetBool(SpriteAnimationBool.NextOrPrevious, nextOrPrevious);
        shipAnimation.SetBool(SpriteAnimationBool.IsSelected, false);

        if (this.currentShipSFX != null)
        {
            this.currentShipSFX.stop();
        }

        if (playOutSFX)
        {
            // play ship 'out' sound
            ShipConfig shipConfig = this.shipConfigDB.GetValue(this.selectedShipName);
            this.audioEventManager.Play2DEvent("Master/GUI/SpaceShip/SpaceShip_Start_" + shipConfig.Name);
        }
    }

    /// <summary>
    /// The flag is set and the buttons disabled before the OnConfirm trigger, so nothing can be
    /// clicked while the ship launches.
    /// </summary>
    private void LaunchSelectedShipConfirmAnimation()
    {
        // don't let transition be interrupted
        this.isRunningShipTransition = true;
        this.UpdateInteractivity();

        SpriteAnimationRuntime2 shipAnimation = this.GetShipAnimation(this.selectedShipName);
        shipAnimation.MonitorAnimEvent("OnConfirmEnd", this.OnConfirmEndAnimEvent);
        shipAnimation.Trigger(SpriteAnimationTrigger.OnConfirm, autoPlayIfStopped: true);

        if (this.currentShipSFX != null)
        {
            this.currentShipSFX.stop();
        }

        // play ship 'out' sound
        ShipConfig shipConfig = this.shipConfigDB.GetValue(this.selectedShipName);
        this.audioEventManager.Play2DEvent("Master/GUI/SpaceShip/SpaceShip_Start_" + shipConfig.Name);
    }

    /// <summary>
    /// Unsubscribes so the handler runs once per arrival, then re-enables the controls.
    /// </summary>
    private void OnShipArrivedAnimEvent()
    {
        SpriteAnimationRuntime2 shipAnimation = this.GetShipAnimation(this.selectedShipName);
        shipAnimation.UnmonitorAnimEvent("OnShipArrived", this.OnShipArrivedAnimEvent);
        this.isRunningShipTransition = false;
        this.UpdateInteractivity();
    }

    /// <summary>
    /// A Yes goes to QuitLobbyIfPossible, which shows its own quit confirmation.
    /// </summary>
    private void OnConfirmBackToMainMenu(RequesterPanel.Result result)
    {
        if (result == RequesterPanel.Result.Yes)
        {
            this.QuitLobbyIfPossible();
        }
    }

    /// <summary>
    /// Ends a confirmed selection: unsubscribes, reports true to the handler, hides the panel, and
    /// hides the main menu again because OnHide shows it.
    /// </summary>
    private void OnConfirmEndAnimEvent()
    {
        SpriteAnimationRuntime2 shipAnimation = this.GetShipAnimation(this.selectedShipName);
        shipAnimation.UnmonitorAnimEvent("OnConfirmEnd", this.OnConfirmEndAnimEvent);

        if (this.OnGameSelectionFinished != null)
        {
            this.OnGameSelectionFinished(true);
        }

        this.Hide(instant: false);
        this.mainMenuPanel.Hide(true);
    }

    private void OnNextShipButtonClick()
    {
        this.SelectNextShip();
    }

    /// <summary>
    /// Moves forward with wrap-around. Example: three ships with index 2 selected goes to 0; a name
    /// missing from the list (IndexOf -1) goes to 1.
    /// </summary>
    private void SelectNextShip()
    {
        if (!this.CanChangeShip())
        {
            return;
        }

        // hide tooltip
        IGuiTooltipService guiTooltipService = Services.GetService<IGuiTooltipService>();
        guiTooltipService.HideTooltip();

        Int32 nextIdx = this.availableShips.IndexOf(this.selectedShipName);
        if (nextIdx >= (this.availableShips.Count - 1))
        {
            nextIdx = 0;
        }
        else
        {
            // there is no verification done here because Dungeon.SetShip(shipName) already do it.
            nextIdx++;
        }

        // The current ship leaves forward, matching the default nextOrPrevious of UpdateShip.
        this.GetShipAnimation(this.selectedShipName).SetBool(SpriteAnimationBool.NextOrPrevious, true);
        this.UpdateShip(this.availableShips[nextIdx]);
    }

    private void OnPreviousShipButtonClick()
    {
        this.SelectPreviousShip();
    }

    /// <summary>
    /// Moves backward with wrap-around. Example: index 0 or a missing name (-1) goes to the last
    /// ship. False makes the current ship leave in the previous direction.
    /// </summary>
    private void SelectPreviousShip()
    {
        if (!this.CanChangeShip())
        {
            return;
        }

        // hide tooltip
        IGuiTooltipService guiTooltipService = Services.GetService<IGuiTooltipService>();
        guiTooltipService.HideTooltip();

        Int32 nextIdx = this.availableShips.IndexOf(this.selectedShipName);
        if (nextIdx <= 0)
        {
            nextIdx = this.availableShips.Count - 1;
        }
        else
        {
            // there is no verification done here because Dungeon.SetShip(shipName) already do it.
            nextIdx--;
        }

        this.UpdateShip(this.availableShips[nextIdx], false);
    }

    /// <summary>
    /// No-op for the current ship. Otherwise it plays the old ship's exit, records the new ship in
    /// Dungeon, writes lobby data when hosting and asked to sync, then plays the new ship's
    /// arrival.
    /// </summary>
    private void UpdateShip(StaticString shipName, Boolean nextOrPrevious= true, Boolean syncOverNetwork = true, Boolean refreshContent = true)
    {
        if (shipName == this.selectedShipName)
        {
            return;
        }

        if (this.selectedShipName != null)
        {
            this.LaunchSelectedShipOutAnimation(nextOrPrevious);
        }

        this.selectedShipName = shipName;

        Dungeon.SetShip(this.selectedShipName);

        if (syncOverNetwork && this.gameNetManager.IsServer())
        {
            Session session = this.gameNetManager.GetSession();
            session.SetLobbyData(Session.LOBBYDATA_GAME_SHIP, this.selectedShipName.ToString());
        }

        this.LaunchSelectedShipInAnimation();

        if (refreshContent)
        {
            this.RefreshContent();
        }
    }

    /// <summary>
    /// Per frame processing
    /// </summary>
    protected virtual void Update()
    {
        // Lobby changes are applied even while hidden, so the state is current when the panel
        // returns. Input handling after this needs the panel to be visible.
        if (this.LobbyDataChanged)
        {
            this.OnLobbyDataChanged();
            this.LobbyDataChanged = false;
        }

        if (!base.AgeTransform.Visible || !base.IsVisible)
        {
            return;
        }

        if (this.inputManager == null)
        {
            this.inputManager = Services.GetService<IInputService>();
        }

        if (this.gameNetManager == null)
        {
            this.gameNetManager = SingletonManager.Get<GameNetworkManager>();
        }

        if (this.requesterPanel == null)
        {
            this.requesterPanel = SingletonManager.Get<RequesterPanel>();
        }

        // An open requester takes all input.
        if (this.requesterPanel.IsVisible)
        {
            return;
        }

        // gamepad stuff
        if (this.gameNetManager.IsServerOrSinglePlayer())
        {
            if (this.inputManager.GetControlDown(Control.NavigateLeft))
            {
                this.SelectPreviousShip();
            }
            else if (this.inputManager.GetControlDown(Control.NavigateRight))
            {
                this.SelectNextShip();
            }

            if (this.inputManager.GetControlDown(Control.NavigateUp))
            {
                // Cycles by enum position and assumes the values run 0..n-1. Example: with two
                // difficulties, index 1 wraps to 0.
                this.SelectGameDifficulty((((Int32)Dungeon.NextDungeonGenerationParams.GameDifficulty + 1) % GenericUtilities.GetEnumValues<GameDifficulty>().Length).ToEnum<GameDifficulty>());
                if (this.inputManager.CurrentControlScheme == ControlScheme.XBox)
                {
                    this.xboxDifficultyIcon.StartAllModifiers(true, false);
                }
            }
            if (this.IsMultiplayer && this.inputManager.GetControlDown(Control.NavigateDown))
            {
                this.SelectLobbyType((((int)this.currentLobbyType + 1) % GenericUtilities.GetEnumValues<LobbyType>().Length).ToEnum<LobbyType>());
                if (this.inputManager.CurrentControlScheme == ControlScheme.XBox)
                {
                    this.xboxLobbyIcon.StartAllModifiers(true, false);
                }
            }
        }

        // In multiplayer Accept flips readiness, and the panel's selection category is removed
        // while ready and restored when unready. In solo it starts the game; CanChangeMPReadyState
        // already refuses a locked ship of a new game.
        if (this.inputManager.GetControlDown(Control.Accept) && this.CanChangeMPReadyState())
        {
            if (this.IsMultiplayer)
            {
                this.SetLocalPlayerReadyState(!this.startReadyToggle.State);

                if (this.startReadyToggle.State)
                {
                    this.selectableManager.UnsetCategory(SelectionCategory.GameSelectionPanel);
                }
                else
                {
                    this.selectableManager.SetCategory(SelectionCategory.GameSelectionPanel);
                }
            }
            else
            {
                this.StartGame();
            }
        }

        //Chat Panel is available only if multiplayer
        if (this.IsMultiplayer && this.inputManager.GetControlDown(Control.SelectChat))
        {
            // Chat focus is offered only in multiplayer, where the chat panel is used.
            this.chatPanelLobby.Focus();
        }
    }

    /// <summary>
    /// Only used for popup hero contextualisation, use the HeroSelectable handlers otherwise
    /// </summary>
    public void SetSelectedHero(Int32 index, StaticString heroConfigName)
    {
        // Writes the slot and Dungeon directly, with no rights check and no competitor slot
        // update.
        this.SelectedHeroes[index] = heroConfigName;
        Dungeon.SetSelectedHeroes(this.SelectedHeroes);
    }

    #endregion

    #region Callbacks

    private void OnCancelButtonClick()
    {
        this.QuitLobbyIfPossible();
    }

    /// <summary>
    /// A locked ship blocks the start even if the button's disabled state were bypassed.
    /// </summary>
    private void OnStartButtonClick()
    {
        if (!this.isShipLocked)
        {
            this.StartGame();
        }
    }

    private void StartGame()
    {
        // display confirm phase (animation)
        this.LaunchSelectedShipConfirmAnimation();
    }

    /// <summary>
    /// Only Yes quits; any other answer keeps the lobby open.
    /// </summary>
    private void OnQuitConfirmResult(RequesterPanel.Result result)
    {
        if (result == RequesterPanel.Result.Yes)
        {
            this.QuitLobby();
        }
    }

    /// <summary>
    /// The toggle handlers check rights up front; SelectGameDifficulty and SelectLobbyType repeat
    /// the check.
    /// </summary>
    private void OnEasyDifficultyToggleClick(GameObject eventSender)
    {
        if (!this.CanChangeDifficulty())
        {
            return;
        }

        this.SelectGameDifficulty(GameDifficulty.Easy);
    }

    private void OnNormalDifficultyToggleClick(GameObject eventSender)
    {
        if (!this.CanChangeDifficulty())
        {
            return;
        }

        this.SelectGameDifficulty(GameDifficulty.Normal);
    }

    private void OnPrivateLobbyToggleClick(GameObject eventSender)
    {
        if (!this.CanChangeLobbyType())
        {
            return;
        }

        this.SelectLobbyType(LobbyType.Private);
    }

    private void OnFriendsLobbyToggleClick(GameObject eventSender)
    {
        if (!this.CanChangeLobbyType())
        {
            return;
        }

        this.SelectLobbyType(LobbyType.Friends);
    }

    private void OnPublicLobbyToggleClick(GameObject eventSender)
    {
        if (!this.CanChangeLobbyType())
        {
            return;
        }

        this.SelectLobbyType(LobbyType.Public);
    }

    /// <summary>
    /// Applies the difficulty to Dungeon, publishes it in multiplayer when asked, then checks
    /// exactly the matching toggle. Callers that write lobby data are host-side: Display,
    /// host-gated input and rights-checked toggles.
    /// </summary>
    private void SelectGameDifficulty(GameDifficulty difficulty, Boolean syncOverNetwork = true, Boolean checkChangeRights = true)
    {
        if (checkChangeRights && !this.CanChangeDifficulty())
        {
            return;
        }

        Dungeon.SetGameDifficulty(difficulty);

        if (this.IsMultiplayer && syncOverNetwork)
        {
            Session session = this.gameNetManager.GetSession();
            session.SetLobbyData(Session.LOBBYDATA_GAME_DIFFICULTY, difficulty.ToString());
        }

        foreach (GameDifficultyToggle gameDifficultyToggle in gameDifficultyToggles)
        {
            gameDifficultyToggle.Toggle.State = (gameDifficultyToggle.Difficulty == difficulty);
        }
    }

    /// <summary>
    /// Same flow as difficulty, but the value is only kept in currentLobbyType and lobby data.
    /// </summary>
    private void SelectLobbyType(LobbyType type, Boolean syncOverNetwork = true, Boolean checkChangeRights = true)
    {
        if (checkChangeRights && !this.CanChangeLobbyType())
        {
            return;
        }

        this.currentLobbyType = type;

        if (this.IsMultiplayer && syncOverNetwork)
        {
            Session session = this.gameNetManager.GetSession();
            session.SetLobbyData(Session.LOBBYDATA_LOBBY_TYPE, type.ToString());
        }

        foreach (LobbyTypeToggle lobbyTypeToggle in lobbyTypeToggles)
        {
            lobbyTypeToggle.Toggle.State = (lobbyTypeToggle.Type == type);
        }
    }

    /// <summary>
    /// Called before the table is refreshed, so every existing item drops its old binding.
    /// </summary>
    private void UnbindHeroSelectionItems()
    {
        List<HeroSelectionItem> heroes = this.heroesTable.GetChildren<HeroSelectionItem>(true);
        for (Int32 i = 0; i < heroes.Count; i++)
        {
            heroes[i].Unbind();
        }
    }

    /// <summary>
    /// Binds one hero row and indexes it by name. Example: SelectedHeroes [Random, A, Random, A]
    /// gives A's row indexes [1, 3] and the random row [0, 2].
    /// </summary>
    private void RefreshHeroSelectionItem(AgeTransform tableItem, HeroGameStatsData heroStats, Int32 index)
    {
        HeroSelectionItem heroItem = tableItem.GetComponent<HeroSelectionItem>();

        List<Int32> playerIndexes = new List<Int32>();

        for (Int32 j = 0; j < this.SelectedHeroes.Length; j++)
        {
            if (heroStats.ConfigName == this.SelectedHeroes[j])
            {
                playerIndexes.Add(j);
            }
        }

        if (inputManager.CurrentControlScheme == ControlScheme.XBox)
        {
            // On a gamepad a locked ship unregisters items, except the one currently focused; an
            // unlocked ship registers them again.
            HeroItemSelectable heroItemSelectable = tableItem.GetComponent<HeroItemSelectable>();
            heroItemSelectable.IsShipLocked = this.isShipLocked;

            if (heroItemSelectable.IsRegistered && isShipLocked && selectableManager.GetCurrentCategorySelectedElement() != heroItemSelectable)
            {
                heroItemSelectable.Unregister();
            }
            else if (!heroItemSelectable.IsRegistered && !isShipLocked)
            {
                heroItemSelectable.Register();
            }
        }

        heroItem.Bind(heroStats, playerIndexes);
        heroItem.RefreshContent();

        this.HeroSelectionItemsByHeroName.Add(heroStats.ConfigName, heroItem);

        // The random row is hidden for non-mouse schemes. It is still added to the dictionary
        // first.
        if (inputManager.CurrentControlScheme != ControlScheme.Mouse && heroStats.ConfigName == RandomHeroName)
        {
            tableItem.Visible = false;
            return;
        }
    }

    /// <summary>
    /// Searches the visible list (including the random pseudo-hero) before the hidden one. An
    /// unknown name is logged and returns default data, not null.
    /// </summary>
    public HeroGameStatsData GetHeroStats(StaticString heroConfigName)
    {
        for (Int32 i = 0; i < this.selectableHeroesStats.Count; i++)
        {
            if (this.selectableHeroesStats[i].ConfigName == heroConfigName)
            {
                return this.selectableHeroesStats[i];
            }
        }
        for (Int32 i = 0; i < this.selectableHeroesHidden.Length; i++)
        {
            if (this.selectableHeroesHidden[i].ConfigName == heroConfigName)
            {
                return this.selectableHeroesHidden[i];
            }
        }
        Diagnostics.LogError("Could not find " + heroConfigName);
        return new HeroGameStatsData();
    }

    /// <summary>
    /// Returns the position of the first slot owned by the local player, or -1 when none is.
    /// </summary>
    public Int32 GetLocalPlayerIndex()
    {
        for (Int32 i = 0; i < this.competitorSlots.Count; i++)
        {
            if (this.competitorSlots[i].CompetitorIsLocalOwner)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Try to select the hero passed in argument
    /// </summary>
    public void TrySelectHero(StaticString heroConfigName)
    {
        // Multiplayer always targets the local player's slot. Solo takes the first slot holding
        // the random marker, for example slot 1 of [A, Random, B, Random]. With no free slot it
        // falls back to lastUsedSlotIndex clamped to shipMaxHeroCount - 1. Precondition:
        // SelectedHeroes has at least shipMaxHeroCount entries.
        if (!CanChangeHero())
        {
            return;
        }

        // we look up for the right index of the heroe to select
        Int32 targetIndex = -1;

        if (this.IsMultiplayer)
        {
            targetIndex = this.GetLocalPlayerIndex();
        }
        else
        {
            for (Int32 i = 0; i < shipMaxHeroCount; i++)
            {
                if (this.SelectedHeroes[i] == RandomHeroName)
                {
                    targetIndex = i;
                    break;
                }
            }

            // no free slot: replace the hero of the last used slot
            if (targetIndex < 0)
            {
                targetIndex = Mathf.Min(this.lastUsedSlotIndex, shipMaxHeroCount - 1);
            }
        }

        if (targetIndex < 0)
        {
            return;
        }

        this.lastUsedSlotIndex = targetIndex;
        this.SelectHero(targetIndex, heroConfigName);
    }

    /// <summary>
    /// Try to unselect the hero passed in argument
    /// </summary>
    public void TryUnselectHero(StaticString heroConfigName)
    {
        // Multiplayer clears the local player's slot. Solo clears the first slot holding that
        // hero, and an unknown hero is logged with no change.
        if (!CanChangeHero())
        {
            return;
        }

        // we look up for the right index of the heroe to unselect
        int targetIndex = -1;

        if (this.IsMultiplayer)
        {
            targetIndex = this.GetLocalPlayerIndex();
        }
        else
        {
            for (Int32 i = 0; i < shipMaxHeroCount; i++)
            {
                if (this.SelectedHeroes[i] == heroConfigName)
                {
                    targetIndex = i;
                    break;
                }
            }
        }

        if (targetIndex < 0)
        {
            Diagnostics.LogError("Unable to unselect " + heroConfigName + ": not in selected heroes list");
            return;
        }

        this.SelectHero(targetIndex, RandomHeroName);
    }

    /// <summary>
    /// Internal call after having successfuly selected a free slot - Used by drag 'n' drop
    /// </summary>
    public void SelectHero(Int32 playerIndex, StaticString heroConfigName)
    {
        // player index is the index in the list of players that participate to the hero selection (not a slot)
        // NOTE: in solo mode, playerIndex is in fact a slot index

        if (this.IsMultiplayer && !this.IsSavedMPGame && playerIndex == this.gameNetManager.GetLocalPlayerSlotIndex())
        {
            // Only a new multiplayer game publishes the local player's hero as member data; a
            // resumed save keeps saved heroes.
            Session session = this.gameNetManager.GetSession();
            session.SetLobbyMemberData(Session.MEMBERDATA_HERO, heroConfigName);
        }

        // An index without a slot yet, as during Display, only skips the visual update.
        if (this.competitorSlots.Count > playerIndex)
        {
            this.competitorSlots[playerIndex].UpdateHero(this.GetHeroStats(heroConfigName));
        }
    }

    /// <summary>
    /// The game creator cannot change the ship if :
    /// - the ship changing animation is running
    /// - the game was created from a save file (the creator cannot make the selection anymore)
    /// - this is a multiplayer game and he is not the Host
    /// - the player ready is enabled
    /// - all the safety conditions are met and the Start Game is called
    /// </summary>
    /// <returns></returns>
    private Boolean CanChangeShip()
    {
        // Unlike difficulty and lobby type, a locked ship does not block this, so the host can
        // still move to an unlocked ship.
        if (this.isRunningShipTransition)
        {
            return false;
        }

        if (this.IsSavedMPGame)
        {
            return false;
        }

        if (this.IsMultiplayer && !this.gameNetManager.IsServer())
        {
            return false;
        }

        if (this.Session != null && this.Session.LocalPlayerReady)
        {
            return false;
        }

        if (this.IsGameReadyToLaunch())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The game creator cannot change the game difficulty if :
    /// - the ship changing animation is running
    /// - the game was created from a save file (the creator cannot make the selection anymore)
    /// - this is a multiplayer game and he is not the Host
    /// - this is a multiplayer game and the player is ready to start
    /// - the selected ship is locked
    /// - all the safety conditions are met and the Start Game is called
    /// </summary>
    /// <returns></returns>
    private Boolean CanChangeDifficulty()
    {
        // Cheap flag tests come first; IsGameReadyToLaunch, which queries lobby member data, runs
        // last.
        if (this.isRunningShipTransition)
        {
            return false;
        }

        if (this.IsSavedMPGame)
        {
            return false;
        }

        if (this.IsMultiplayer && !this.gameNetManager.IsServer())
        {
            return false;
        }

        if (this.Session != null && this.Session.LocalPlayerReady)
        {
            return false;
        }

        if (this.IsSelectedShipLocked())
        {
            return false;
        }

        if (this.IsGameReadyToLaunch())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The game creator cannot change the lobby type if :
    /// - the ship changing animation is running
    /// - the game was created from a save file (the creator cannot make the selection anymore)
    /// - this is a multiplayer game and he is not the Host
    /// - this is a multiplayer game and the player is ready to start
    /// - the selected ship is locked
    /// - all the safety conditions are met and the Start Game is called
    /// </summary>
    /// <returns></returns>
    private Boolean CanChangeLobbyType()
    {
        // Uses the same conditions as CanChangeDifficulty, so both groups of toggles switch
        // together.
        if (this.isRunningShipTransition)
        {
            return false;
        }

        if (this.IsSavedMPGame)
        {
            return false;
        }

        if (this.IsMultiplayer && !this.gameNetManager.IsServer())
        {
            return false;
        }

        if (this.Session != null && this.Session.LocalPlayerReady)
        {
            return false;
        }

        if (this.IsSelectedShipLocked())
        {
            return false;
        }

        if (this.IsGameReadyToLaunch())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The local player cannot change his selected hero if :
    /// - the ship changing animation is running
    /// - the game was created from a save file (we do not know who the player was)
    /// - he is the game creator (or the Solo player) and the selected ship is locked
    /// - this is a multiplayer game and the player is ready to start
    /// - all the safety conditions are met and the Start Game is called
    /// </summary>
    /// <returns></returns>
    private Boolean CanChangeHero()
    {
        // There is no host check, so clients pick their own hero. The locked-ship test applies
        // only to host or solo, since clients keep lockedShips empty.
        if (this.isRunningShipTransition)
        {
            return false;
        }

        if (this.IsSavedMPGame)
        {
            return false;
        }

        if (this.gameNetManager.IsServerOrSinglePlayer() && this.IsSelectedShipLocked())
        {
            return false;
        }

        if (this.Session != null && this.Session.LocalPlayerReady)
        {
            return false;
        }

        if (this.IsGameReadyToLaunch())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The local player cannot change his ready state if :
    /// - the ship changing animation is running
    /// - he is the game creator (or the Solo player), the selected ship is locked and the game is not loaded from a save
    /// - it is a multiplayer game with more than one player and the player quorum was not reached (X players are needed)
    /// - all the safety conditions are met and the Start Game is called
    /// </summary>
    /// <returns></returns>
    private Boolean CanChangeMPReadyState()
    {
        // A multiplayer session with a single member returns true before the quorum and launch
        // tests. Example: minimum 2 with one member allows toggling; two members with minimum 3 do
        // not.
        if (this.isRunningShipTransition)
        {
            return false;
        }

        // require an unlocked ship to start the game
        if (this.gameNetManager.IsServerOrSinglePlayer() && this.IsSelectedShipLocked() && this.mpSaveData == null)
        {
            return false;
        }

        if (this.gameNetManager.IsMultiplayerSession() && this.gameNetManager.GetPlayerCount() == 1)
        {
            return true;
        }

        // if we are in a multiplayer game and player count is not enough
        if (this.gameNetManager.IsMultiplayerSession() && this.gameNetManager.GetPlayerCount() < this.MPMinPlayerCount)
        {
            return false;
        }

        if (this.IsGameReadyToLaunch())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The local player cannot start a single player game if :
    /// - the ship changing animation is running
    /// - the selected ship is locked
    /// </summary>
    /// <returns></returns>
    private Boolean CanStartSoloGame()
    {
        // Used only for the solo start button's enabled state.
        if (this.isRunningShipTransition)
        {
            return false;
        }

        if (this.IsSelectedShipLocked())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The local player cannot change his current lobby if :
    /// - the ship changing animation is running
    /// - all the safety conditions are met and the Start Game is called
    /// </summary>
    /// <returns></returns>
    private Boolean CanQuitLobby()
    {
        // Quitting stays possible until launch conditions hold, except during a ship transition.
        if (this.isRunningShipTransition)
        {
            return false;
        }

        if (this.IsGameReadyToLaunch())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Return true if the current selected ship has not been unlocked
    /// </summary>
    /// <returns></returns>
    private Boolean IsSelectedShipLocked()
    {
        // No ship counts as unlocked. A ship outside availableShips counts as locked, for example
        // a name received from lobby data that the local filters removed; otherwise lockedShips
        // decides.
        if (this.selectedShipName == null)
        {
            return false;
        }

        if (!this.availableShips.Contains(this.selectedShipName))
        {
            return true;
        }

        return this.lockedShips.Contains(this.selectedShipName);
    }

    /// <summary>
    /// Copies the CanChange… results onto every control. It runs after ship transitions begin or
    /// end and after each processed lobby change.
    /// </summary>
    private void UpdateInteractivity()
    {
        //Play button
        startButton.AgeTransform.Visible = !IsMultiplayer;
        startButton.AgeTransform.Enable = !IsMultiplayer && !isShipLocked && CanStartSoloGame();

        //Ready button
        startReadyToggle.AgeTransform.Visible = IsMultiplayer;
        // Below quorum, the toggle stays enabled only while checked, so a ready player can still
        // back out. The tooltip shows the minimum, for example "$MinPlayersCount" becomes "2".
        if (IsMultiplayer && this.gameNetManager.GetPlayerCount() < this.MPMinPlayerCount)
        {
            startReadyToggle.AgeTransform.Enable = this.startReadyToggle.State;
            startReadyToggle.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%StartReadyToggle_NeedAtLeastNPlayers").Replace("$MinPlayersCount", this.MPMinPlayerCount.ToString());
        }
        else if (CanChangeMPReadyState())
        {
            startReadyToggle.AgeTransform.Enable = true;
            startReadyToggle.AgeTransform.AgeTooltip.Content = String.Empty;
        }
        else
        {
            startReadyToggle.AgeTransform.Enable = false;
            startReadyToggle.AgeTransform.AgeTooltip.Content = String.Empty;
        }

        //Quit button
        cancelButton.AgeTransform.Enable = CanQuitLobby();

        //Ship arrows
        foreach (AgeControlButton shipButton in this.shipSelectButtons)
        {
            // Ship arrows are hidden as well as disabled whenever the ship cannot change.
            shipButton.AgeTransform.Visible = CanChangeShip();
            shipButton.AgeTransform.Enable = CanChangeShip();
        }

        //Difficulty buttons
        foreach (GameDifficultyToggle toggle in this.gameDifficultyToggles)
        {
            toggle.Toggle.AgeTransform.Enable = CanChangeDifficulty();
        }

        //LobbyType buttons
        foreach (LobbyTypeToggle toggle in this.lobbyTypeToggles)
        {
            toggle.Toggle.AgeTransform.Enable = CanChangeLobbyType();
        }

        // heroes
        this.heroesTable.Enable = CanChangeHero();
    }
    #endregion

    #endregion
}
