/*
 * Runs the main menu panel. On show it restarts the menu music, builds the DLC icon table, sets
 * the continue and multiplayer buttons, and checks for a signed-in user when the Xbox control
 * service exists and for a connected gamepad when pad controls are active. Button handlers open
 * other singleton panels or start games through IGameControlService. A new game runs as a chain:
 * first intro movie, then the game selection panel, then the second movie, then
 * StartNewSinglePlayerGame. OnShow subscribes to the user-storage-loaded event and OnHide removes
 * that subscription, so storage loads refresh the buttons only while the panel is shown.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.XboxOne;
using ConsoleUtils;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameUI.Scripts;

public class MainMenuPanel : GuiPanel
{
    [SerializeField]
    private AgePrimitiveLabel versionLabel;

    [SerializeField]
    private AgeControlButton continueButton;

    [SerializeField]
    private AgeControlButton multiplayerButton;

    [SerializeField]
    private AgePrimitiveImage G2GLogoNormal;

    [SerializeField]
    private AgePrimitiveImage G2GLogoHover;

    [SerializeField]
    private AgePrimitiveImage cyrotorLogoNormal;

    [SerializeField]
    private AgePrimitiveImage cyrotorLogoHover;

    [SerializeField]
    private string intro1MoviePath;

    [SerializeField]
    private string intro2MoviePath;

    [SerializeField]
    private AgeTransform dlcIconsTable;

    [SerializeField]
    private Transform dlcIconPfb;

    [SerializeField]
    private AgeTransform mainMenu;

    [SerializeField]
    private XboxMainMenuPanel mainMenuPanelXbox;

    private IXboxEventService xboxEventService;

    private INetworkingService networkingService;

    private IInputService inputService;

    /// <summary>
    /// True from the moment an intro movie is started until that movie's completion callback runs,
    /// so other code can tell the menu is hidden behind a movie rather than closed.
    /// </summary>
    public bool IsPlayingIntroMovie
    {
        get;
        private set;
    }

    public MainMenuPanel()
    {
    }

    /// <summary>
    /// The base show finishes before any of the menu state below is set up.
    /// </summary>
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // The music service may be absent, and then the menu stays silent instead of failing.
        IAudioLayeredMusicService layeredMusicService = Services.GetService<IAudioLayeredMusicService>();
        if (layeredMusicService != null)
        {
            layeredMusicService.StopAllMusics();
            layeredMusicService.PlayLayeredMusic((StaticString)"MusicMenu", (StaticString)"MusicMenu", 10);
        }
        DLCController dlcController = SingletonManager.Get<DLCController>(true);
        // Only the checked DLCs whose MainMenuIcon flag is set get an icon, and an empty result
        // leaves the icon table with zero slots.
        this.SetDLCIcons(Enumerable.ToArray<DLC>(Enumerable.Where<DLC>(dlcController.GetCheckedDLCs(), (DLC dlc) => dlc.MainMenuIcon)));
        this.RefreshContent();
        // The Xbox game control service exists only on that platform. There, the Xbox-specific
        // menu panel is kept hidden, and a one-button requester asks for sign-in when no user is
        // signed in.
        if (Services.GetService<IXboxGameControlService>() != null)
        {
            this.mainMenuPanelXbox.Display(false);
            if (!Users.UsersManager.IsSomeoneSignedIn)
                SingletonManager.Get<RequesterPanel>(true).Display("%XboxMenuNeedSignIn", this.OnSignInConfirm, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle");
        }
        // Lets a late storage load re-run RefreshContent, so the continue button follows the save
        // state that has just become available.
        DungeonsApplication.OnUserStorageDataLoaded += new DungeonsApplication.UserStorageDataLoadedHandler(this.OnUserStorageDataLoaded);
        this.inputService = Services.GetService<IInputService>();
        // A null array, an empty array, or one holding only empty names all count as no gamepad.
        // The Yes/No requester offers to drop pad controls, pad mode is turned off meanwhile, and
        // a polling coroutine closes the requester if a controller shows up.
        if (this.inputService != null && this.inputService.CurrentControlScheme == ControlScheme.Pad)
        {
            string[] joystickNames = Input.GetJoystickNames();
            if (joystickNames == null || (int)joystickNames.Length == 0 || !Enumerable.Any<string>(joystickNames, (string name) => !string.IsNullOrEmpty(name)))
            {
                SingletonManager.Get<RequesterPanel>(true).Display("%NoGamepadDetected", new RequesterPanel.ResultEventHandler(this.OnNoControllerConfirmed), RequesterPanel.ButtonsMode.YesNo, "%RequesterPanelTitle", -1f, false);
                base.StartCoroutine(this.HideRequesterPanelOnControllersDetected());
                this.inputService.SetPadMode(false);
            }
        }
    }

    /// <summary>
    /// Polls the joystick list once per frame. The first non-empty name takes the same path as
    /// answering No, which hides the requester and turns pad mode back on, and then the coroutine
    /// ends. Finding such a name is its only exit.
    /// </summary>
    private IEnumerator HideRequesterPanelOnControllersDetected()
    {
        while (true)
        {
            string[] joystickNames = Input.GetJoystickNames();
            if (joystickNames != null)
            {
                int joystickIndex = 0;
                while (joystickIndex < (int)joystickNames.Length)
                {
                    if (string.IsNullOrEmpty(joystickNames[joystickIndex]))
                    {
                        joystickIndex++;
                    }
                    else
                    {
                        this.OnNoControllerConfirmed(RequesterPanel.Result.No);
                        yield break;
                    }
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Yes stores false at the controller registry path and then shows an OK-only requester whose
    /// handler quits, so the change takes effect on the next launch. Any other result, including
    /// the call from the polling coroutine, hides the requester and restores pad mode.
    /// </summary>
    private void OnNoControllerConfirmed(RequesterPanel.Result result)
    {
        if (result == RequesterPanel.Result.Yes)
        {
            Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(InputManager.EnableXBoxControllerRegistryPath, false);
            SingletonManager.Get<RequesterPanel>(true).Display("%ControlSchemeChangedRestart", new RequesterPanel.ResultEventHandler(this.OnRestartConfirmed), RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
            return;
        }
        SingletonManager.Get<RequesterPanel>(true).Hide(false);
        this.inputService.SetPadMode(true);
    }

    /// <summary>
    /// The requester has only an OK button, so the application quits whatever result arrives.
    /// </summary>
    private void OnRestartConfirmed(RequesterPanel.Result result)
    {
        UnityEngine.Application.Quit();
    }

    /// <summary>
    /// Stops the menu music after the base hide. Removing a new delegate works because C# delegates
    /// built from the same instance and method compare equal.
    /// </summary>
    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
        IAudioLayeredMusicService layeredMusicService = Services.GetService<IAudioLayeredMusicService>();
        if (layeredMusicService != null)
        {
            layeredMusicService.StopAllMusics();
        }
        DungeonsApplication.OnUserStorageDataLoaded -= new DungeonsApplication.UserStorageDataLoadedHandler(this.OnUserStorageDataLoaded);
        yield break;
    }

    /// <summary>
    /// The null checks let layouts without these buttons refresh normally. The tooltip key is built
    /// from the enabled state: an enabled continue button gets "%ContinueOKTooltip", a disabled one
    /// gets "%ContinueKOTooltip".
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();
        if (this.continueButton != null)
        {
            this.continueButton.AgeTransform.Enable = GameSave.HasSinglePlayerSaveFile();
            this.continueButton.GetComponent<AgeTooltip>().Content = string.Concat("%Continue", (this.continueButton.AgeTransform.Enable ? "OK" : "KO"), "Tooltip");
        }
        if (this.multiplayerButton != null)
        {
            INetworkingService service = Services.GetService<INetworkingService>();
            this.multiplayerButton.AgeTransform.Enable = service.IsMultiplayerAvailable;
        }
    }

    /// <summary>
    /// Public so other code can raise the same quit prompt. Only a Yes answer quits, through
    /// OnQuitConfirmResult.
    /// </summary>
    public void DisplayGameQuitDialogue()
    {
        SingletonManager.Get<RequesterPanel>(true).Display("%QuitGameConfirm", new RequesterPanel.ResultEventHandler(this.OnQuitConfirmResult), RequesterPanel.ButtonsMode.YesNo, "%RequesterPanelTitle", -1f, true);
    }

    /// <summary>
    /// ReserveChildren sizes the table to dlcs.Length slots from the icon prefab.
    /// RefreshChildrenIList then calls RefreshDLCIcon once per DLC with its slot, so slot i shows
    /// dlcs[i].
    /// </summary>
    public void SetDLCIcons(DLC[] dlcs)
    {
        this.dlcIconsTable.ReserveChildren((int)dlcs.Length, this.dlcIconPfb, "Item");
        this.dlcIconsTable.RefreshChildrenIList<DLC>(dlcs, new AgeTransform.RefreshTableItem<DLC>(this.RefreshDLCIcon), true, false);
    }

    private void RefreshDLCIcon(AgeTransform portraitSlot, DLC dlc, int index)
    {
        portraitSlot.GetComponent<DLCIcon>().Init(dlc);
    }

    /// <summary>
    /// Fills the version label once at load. The localized format's $Application and $Version
    /// placeholders are replaced with color-tagged text. Version 1.2.3, for example, becomes
    /// "1.2.3" inside the color markup.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.versionLabel.Text = AgeLocalizer.Instance.LocalizeString("%GameMenuVersionFormat");
        AgePrimitiveLabel agePrimitiveLabel = this.versionLabel;
        string versionText = agePrimitiveLabel.Text.Replace("$Application", string.Concat("#4D4D4D#", Cyrotor.Unity.Framework.Application.Name));
        VersionInfo version = Cyrotor.Unity.Framework.Application.Version;
        agePrimitiveLabel.Text = versionText.Replace("$Version", string.Concat("#REVERT##4D4D4D#", version.Major, ".", version.Minor, ".", version.Revision, "#REVERT#"));
        // Each of the four logo images loads its texture through its own DynamicTextureLoader.
        this.G2GLogoNormal.GetComponent<DynamicTextureLoader>().Load(null, false);
        this.G2GLogoHover.GetComponent<DynamicTextureLoader>().Load(null, false);
        this.cyrotorLogoNormal.GetComponent<DynamicTextureLoader>().Load(null, false);
        this.cyrotorLogoHover.GetComponent<DynamicTextureLoader>().Load(null, false);
        yield break;
    }

    /// <summary>
    /// Puts the hover logo back to its normal image before handing the link to the operating system
    /// shell.
    /// </summary>
    private void OpenForumURL()
    {
        this.OnG2GMouseLeave();
        System.Diagnostics.Process.Start("http://forums.gamestudio.example/forumdisplay.php?29-Dungeon-of-the-Endless");
    }

    private void OpenWebsiteURL()
    {
        this.OnCyrotorMouseLeave();
        System.Diagnostics.Process.Start("http://www.gamestudio.example/");
    }

    /// <summary>
    /// Switches input to game mode, hides the menu and disables the menu camera. Both leaving
    /// paths, loading a save and the second intro movie, call this first.
    /// </summary>
    private void PrepareToLeaveMainMenu()
    {
        Services.GetService<IInputService>().SetInputMode(InputMode.Game);
        this.Hide(false);
        ((UnityEngine.Behaviour)SingletonManager.Get<MainMenuCamera>(true).GetComponent<Camera>()).enabled = false;
    }

    public void StartNewGame()
    {
        Services.GetService<IGameControlService>().StartNewSinglePlayerGame();
    }

    /// <summary>
    /// The new game starts only inside the movie's completion callback, so StartNewGame never runs
    /// while the second intro is still playing.
    /// </summary>
    public void LaunchNewGameSequence()
    {
        this.PrepareToLeaveMainMenu();
        this.Hide(false);
        this.IsPlayingIntroMovie = true;
        this.PlayVideo((StaticString)this.intro2MoviePath, () => {
            this.IsPlayingIntroMovie = false;
            this.StartNewGame();
        });
    }

    private void OnMultiplayerButtonClick(GameObject gameObject)
    {
        SingletonManager.Get<SessionListPanel>(true).Show(new object[0]);
    }

    private void OnLoadMPSaveButtonClick(GameObject gameObject)
    {
        SingletonManager.Get<MPSaveListPanel>(true).Show(new object[0]);
    }

    private void OnMultiplayerCreateButtonClick(GameObject gameObject)
    {
        Services.GetService<IGameControlService>().StartNewMultiplayerGame();
        SingletonManager.Get<SessionListPanel>(true).Hide(false);
    }

    /// <summary>
    /// With no single-player save, game selection opens directly. Otherwise a Yes/No requester is
    /// shown first, and only Yes continues.
    /// </summary>
    private void OnNewGameButtonClick(GameObject gameObject)
    {
        if (!GameSave.HasSinglePlayerSaveFile())
        {
            this.DisplayGameSelectionInterface();
            return;
        }
        SingletonManager.Get<RequesterPanel>(true).Display("%NewGameWhileSavedGameConfirm", new RequesterPanel.ResultEventHandler(this.OnNewGameConfirm), RequesterPanel.ButtonsMode.YesNo, "%RequesterPanelTitle", -1f, true);
    }

    private void OnNewGameConfirm(RequesterPanel.Result result)
    {
        if (result == RequesterPanel.Result.Yes)
        {
            this.DisplayGameSelectionInterface();
        }
    }

    /// <summary>
    /// Plays the first intro movie and opens the game selection panel only when it completes.
    /// Confirming a selection leads to LaunchNewGameSequence and the second movie.
    /// </summary>
    private void DisplayGameSelectionInterface()
    {
        this.Hide(false);
        this.IsPlayingIntroMovie = true;
        this.PlayVideo((StaticString)this.intro1MoviePath, () => {
            this.IsPlayingIntroMovie = false;
            SingletonManager.Get<GameSelectionPanel>(true).Display(false, null, -1, new GameSelectionPanel.GameSelectionFinishedHandler(this.OnGameSelectionPanelDisplayConfirm));
        });
    }

    private void PlayVideo(StaticString videoPath, MoviePanel.OnVideoCompleteDlg onCompleteDelegate)
    {
        MoviePanel moviePanel = null;
        moviePanel = SingletonManager.Get<MoviePanel>(true);
        moviePanel.StartVideo((string)videoPath, onCompleteDelegate);
    }

    /// <summary>
    /// Does nothing when the movie panel is not visible. Otherwise it ends playback through the
    /// panel's own completion handler.
    /// </summary>
    public void StopVideo()
    {
        MoviePanel moviePanel = null;
        moviePanel = SingletonManager.Get<MoviePanel>(true);
        if (!moviePanel.IsVisible)
        {
            return;
        }
        moviePanel.OnMoviePlaybackComplete();
    }

    private void OnGameSelectionPanelDisplayConfirm(bool selectionConfirmed)
    {
        if (selectionConfirmed)
        {
            this.LaunchNewGameSequence();
        }
    }

    /// <summary>
    /// An autosave flagged as in-game with no user save means the last session ended mid-game
    /// without a manual save. The message has one OK button, and any result then loads the save.
    /// </summary>
    private void OnContinueButtonClick(GameObject gameObject)
    {
        SaveInfo autoSaveInfo = GameSave.GetSPAutoSaveInfo();
        if (autoSaveInfo != null && autoSaveInfo.IsInGame && GameSave.HasSPAutoSaveFile() && !GameSave.HasSPUserSaveFile())
        {
            SingletonManager.Get<RequesterPanel>(true).Display("%ContinueCrashedGameMessage", (RequesterPanel.Result result) => this.LoadSPSave(), RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
            return;
        }
        this.LoadSPSave();
    }

    /// <summary>
    /// GetBestSPSaveData writes the chosen save key into saveKey. If the key stays null, no game is
    /// started.
    /// </summary>
    private void LoadSPSave()
    {
        this.PrepareToLeaveMainMenu();
        string saveKey = null;
        GameSave.GetBestSPSaveData(ref saveKey, true);
        if (saveKey != null)
        {
            Services.GetService<IGameControlService>().StartSavedSinglePlayerGame(saveKey);
        }
    }

    private void OnOptionsButtonClick(GameObject gameObject)
    {
        SingletonManager.Get<OptionsPanel>(true).Show(new object[0]);
    }

    private void OnJournalButtonClick(GameObject gameObject)
    {
        SingletonManager.Get<JournalPanel>(true).Show(new object[0]);
    }

    public void OnControlsButtonClick(GameObject gameObject)
    {
        SingletonManager.Get<ShortcutsPanel>(true).Show(new object[0]);
    }

    private void OnCreditsButtonClick(GameObject gameObject)
    {
        SingletonManager.Get<CreditsPanel>(true).Show(new object[0]);
    }

    /// <summary>
    /// Focuses the album singleton, passing true and 0.
    /// </summary>
    private void OnAlbumButtonClick(GameObject gameObject)
    {
        SingletonManager.Get<Album>(true).Focus(true, 0);
    }

    private void OnQuitButtonClick(GameObject gameObject)
    {
        this.DisplayGameQuitDialogue();
    }

    private void OnQuitConfirmResult(RequesterPanel.Result result)
    {
        if (result == RequesterPanel.Result.Yes)
        {
            UnityEngine.Application.Quit();
        }
    }

    /// <summary>
    /// Requests sign-in for user index 0 whatever the requester result.
    /// </summary>
    private void OnSignInConfirm(RequesterPanel.Result result)
    {
        Services.GetService<IXboxGameControlService>().RequestSignIn(0u);
    }

    /// <summary>
    /// Hover swaps the two stacked logo images by alpha: the normal image goes to 0 and the hover
    /// image to 1. Mouse-leave reverses this.
    /// </summary>
    private void OnG2GMouseEnter()
    {
        this.G2GLogoNormal.AgeTransform.Alpha = 0f;
        this.G2GLogoHover.AgeTransform.Alpha = 1f;
    }

    private void OnG2GMouseLeave()
    {
        this.G2GLogoNormal.AgeTransform.Alpha = 1f;
        this.G2GLogoHover.AgeTransform.Alpha = 0f;
    }

    private void OnCyrotorMouseEnter()
    {
        this.cyrotorLogoNormal.AgeTransform.Alpha = 0f;
        this.cyrotorLogoHover.AgeTransform.Alpha = 1f;
    }

    private void OnCyrotorMouseLeave()
    {
        this.cyrotorLogoNormal.AgeTransform.Alpha = 1f;
        this.cyrotorLogoHover.AgeTransform.Alpha = 0f;
    }

    /// <summary>
    /// The multiplayer button is enabled only while the reported online state is Online.
    /// </summary>
    private void NetworkingService_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
    {
        this.multiplayerButton.AgeTransform.Enable = e.OnlineState == XboxOneOnlineState.Online;
    }

    /// <summary>
    /// Re-runs RefreshContent so the continue button and its tooltip follow the newly loaded
    /// storage.
    /// </summary>
    private void OnUserStorageDataLoaded()
    {
        this.RefreshContent();
    }
}
