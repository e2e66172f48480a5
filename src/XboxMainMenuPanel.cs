/*
 * Xbox front menu that sits before the main menu and tracks who is signed in. Display caches the
 * platform, input, Xbox user and control services and several singletons, then refreshes and shows
 * the panel. Show and Hide use those cached references, so Display has to run first. Show hooks
 * the platform and user sign-in events unless this is the first prompt, and pops MessageOnShow in
 * a requester if one is set. The handlers end the first prompt, refresh the labels, and show or
 * hide the main menu as users sign in, change or sign out.
 */
using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Platform;

using Cyrotor.Unity.Networking;
using Cyrotor.Unity.XboxOne;

[AddComponentMenu("DOTE/GUI/Panel/XboxMainMenuPanel")]
public class XboxMainMenuPanel : GuiPanel
{    
    #region serialized attributes

    public AgePrimitiveLabel preMenuLabel;
    public AgePrimitiveLabel menuLabel;
    public AgePrimitiveLabel currentUserLabel;
    public MainMenuPanel mainMenuPanel;
    public StaticString MessageOnShow;

    #endregion

    #region Private fields

    /// <summary>
    /// True while the pre-menu label should show. Display sets it, forcing it on during the first
    /// prompt. DisplayUnsigned clears it, and so does a sign-in by a signed-in or unknown user.
    /// </summary>
    private bool isBeforeMenu;

    private IInputService inputService;
    private IPlatformService platformService;
    private SelectableManager selectableManager;
    private IXboxGameControlService xboxGameControlService;
    private INetworkingService networkingService;
    private IXboxUserService xboxUserService;
    private RequesterPanel requesterPanel;
    private Album album;

    /// <summary>
    /// Set on Show when there is no message to confirm. Otherwise the requester callback sets it
    /// later. Cleared on Hide.
    /// </summary>
    private bool isActive = false;

    #endregion

    #region getter and setter

    /// <summary>
    /// Cleared by a completed sign-in, by a user sign-in and by an added user.
    /// </summary>
    public bool AuthorizeUnsignedUser
    {
        get;
        private set;
    }

    #endregion

    #region public fields
    /// <summary>
    /// While true, Display forces the pre-menu state, Show skips hooking events, and RefreshContent
    /// treats nobody as signed in. EndOfFirstPrompt clears it, and the start of a sign-out sets it
    /// again.
    /// </summary>
    public bool IsFirstPrompt = true; //we only get entry there from the main menu (not from the inter-menus).
    #endregion

    //============================================================

    protected override void Awake()
    {
        base.Awake();

        // ConnectionStateChanged is Xbox One specific.
        networkingService = Cyrotor.Unity.Framework.Services.GetService<INetworkingService>();
        // Subscribed once for the panel's lifetime, separately from the events hooked on each
        // Show.
        networkingService.ConnectionStateChanged += this.NetworkingService_ConnectionStateChanged;
    }


    public void Display(bool preMenu = true)
    {
        this.isBeforeMenu = preMenu || this.IsFirstPrompt;

        if (this.platformService == null)
        {
            this.platformService = Cyrotor.Unity.Framework.Services.GetService<IPlatformService>();
        }

        if (this.inputService == null)
        {
            this.inputService = Cyrotor.Unity.Framework.Services.GetService<IInputService>();
        }

        if (this.requesterPanel == null)
        {
            this.requesterPanel = SingletonManager.Get<RequesterPanel>(true);
        }

        if (this.selectableManager == null)
        {
            this.selectableManager = SingletonManager.Get<SelectableManager>(true);
        }

        if (this.xboxGameControlService == null)
        {
            this.xboxGameControlService = Cyrotor.Unity.Framework.Services.GetService<IXboxGameControlService>();
        }

        if (this.xboxUserService == null)
        {
            this.xboxUserService = Cyrotor.Unity.Framework.Services.GetService<IXboxUserService>();
        }

        if (this.album == null)
        {
            this.album = SingletonManager.Get<Album>(true);
        }

        this.RefreshContent();
        this.Show();
    }

    #region IPanel

    public override void Show(params object[] parameters)
    {
        base.Show(parameters);

        this.isActive = string.IsNullOrEmpty(this.MessageOnShow);

        if (!this.IsFirstPrompt)
        {
            this.HookEvents();
        }

        // A pending message is shown once in an OK requester and then cleared, so later shows skip
        // it; OnMessageOnShowConfirmed sets isActive when the player confirms.
        if (!this.isActive)
        {
            this.isActive = false;

            this.requesterPanel.Display(this.MessageOnShow, this.OnMessageOnShowConfirmed, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle");
            this.MessageOnShow = StaticString.Empty;

            this.xboxGameControlService.UserChangePolicy = global::UserChangePolicy.Normal;
        }
    }

    public override void Hide(bool instant = false)
    {
        base.Hide(instant);

        this.UnhookEvents();
        this.isActive = false;
    }

    #endregion

    private void UnhookEvents()
    {
        this.platformService.OnUserSignInMenuClosed -= this.XboxUserService_UserSignInComplete;
        this.platformService.OnUserChanged -= this.XboxUserService_OnUserChanged;
        this.platformService.OnCurrentUserChanged -= this.XboxUserService_OnCurrentUserChanged;
        this.platformService.OnUserSignOutStarted -= this.PlatformManager_OnUserSignedOutStarted;
        Users.UsersManager.OnUserSignIn -= UsersManager_OnUserSignIn;
    }

	#region IGuiPanel

	public override void RefreshContent()
	{
        // Avoid auto selecting a user before the dialog panel to select an user is displayed.
        bool isSomeOneSignedIn = !this.IsFirstPrompt && this.xboxUserService.CurrentUser != null && Users.UsersManager.IsSomeoneSignedIn; //if we don't check this flag we get a infinite loop on the main menu button after selecting a new profile (see bug DT12449 for more details)
        
        #region Standard Code

        base.RefreshContent();

        #endregion

        // The pre-menu label shows before the menu or when no one counts as signed in, and the
        // menu label shows otherwise. Its text asks to press start only during the first prompt
        // with at least one user signed in, and asks to sign in otherwise.
        this.preMenuLabel.AgeTransform.Visible = this.isBeforeMenu || !isSomeOneSignedIn;
        this.preMenuLabel.Text = this.IsFirstPrompt && Users.UsersManager.Users.Count > 0 && Users.UsersManager.IsSomeoneSignedIn ? "%XboxMenuStart" : "%XboxMenuNeedSignIn";
        
        this.menuLabel.AgeTransform.Visible = !this.preMenuLabel.AgeTransform.Visible;
        

        this.menuLabel.Text = "%XboxMenuSwitchProfile";
        
        if (isSomeOneSignedIn)
        {
            this.currentUserLabel.AgeTransform.Visible = true;

            // Do not actively work without testing in the inter-scene like Profile Tool and the Inter menu
            StaticString gamertag = XboxMainMenuPanel.GetXboxCurrentUserString(this.currentUserLabel.Font);
            // An empty gamertag leaves the previous label text in place.
            if (!string.IsNullOrEmpty(gamertag))
            {
                this.currentUserLabel.Text = gamertag;            
            }
        }
        else
        {
            this.currentUserLabel.AgeTransform.Visible = false;
        }
    }
							     	
    /// <summary>
    /// Fills the localized %XboxCurrentUser format with the gamertag, or returns empty when there
    /// is no gamertag. The service is looked up when none is passed in.
    /// </summary>
    public static StaticString GetXboxCurrentUserString(AgeFont ageFont = null, IXboxUserService xboxUserService = null)
    {
        var xboxService = xboxUserService ?? Cyrotor.Unity.Framework.Services.GetService<IXboxUserService>();
        StaticString gamertag = xboxService.CurrentUserGamertag;
        if (!string.IsNullOrEmpty(gamertag))
        {
            return string.Format(AgeLocalizer.Instance.LocalizeString("%XboxCurrentUser"), gamertag);
        }

        return StaticString.Empty;
    }

    #endregion
    /// <summary>
    /// Comparer that puts signed-in users first, then users with more paired controllers, then
    /// higher index, by negating the ascending comparison. For example, two signed-in users with 1
    /// and 2 controllers sort the second first.
    /// </summary>
    private int UserSorter(Users.User user1, Users.User user2)
    {
        int res = user1.IsSignedIn.CompareTo(user2.IsSignedIn);

        if (res == 0)
        {
            res = user1.pairedControllerIds.Count.CompareTo(user2.pairedControllerIds.Count);

            if (res == 0)
            {
                res = user1.Index.CompareTo(user2.Index);
            }
        }

        return -res;
    }

    private void UsersManager_OnUserSignIn(int id)
    {
        this.AuthorizeUnsignedUser = false;
        
        Users.User user = Users.UsersManager.FindUserById(id);
        
        // An id of -1 leaves isBeforeMenu unchanged. Otherwise the pre-menu state ends unless the
        // user is found and not signed in.
        if (id != -1)
        {
            if (user == null || user.IsSignedIn)
            {
                this.isBeforeMenu = false;
            }
        }

        // Nothing changes on screen while the game selection panel is visible. Otherwise the first
        // prompt is ended and the main menu is shown.
        if (!SingletonManager.Get<GameSelectionPanel>(true).IsVisible)
        {
            if (this.IsFirstPrompt)
            {
                this.EndOfFirstPrompt();
            }

            this.mainMenuPanel.Show();
        }

        
    }

    private void XboxUserService_UserSignInComplete(object sender, SignInCompleteEventArgs e)
    {
        // Only a positive result type counts as a completed sign-in.
        if (e.ResultType > 0)
        {
            // Refresh the profile panel
            this.AuthorizeUnsignedUser = false;
            if (this.IsFirstPrompt)
            {
                this.EndOfFirstPrompt();
            }
         
            this.RefreshContent();
        }
    }

    public void EndOfFirstPrompt()
    {
        this.IsFirstPrompt = false;
        this.xboxGameControlService.UserChangePolicy = UserChangePolicy.Normal;//We always specify this value, because it can have been changed the by tutorial_menu and we don't want to force a startup to stay
        this.mainMenuPanel.Show();
    }

    private void XboxUserService_OnUserChanged(object sender, UserChangedEventArgs e)
    {
        // Xbox User was signed in before this panel is added to the stack.
        if (e.WasAdded)
        {
            this.AuthorizeUnsignedUser = false;
        }
        else if (!Users.UsersManager.IsSomeoneSignedIn)
        {
            // I should close any display panel and direct you to the Main Menu
            this.mainMenuPanel.Show();
        }
    }


    private void HookEvents()
    {
        // Unhooking first keeps repeated Show calls from subscribing the same handlers twice.
        this.UnhookEvents();

        this.platformService.OnUserSignInMenuClosed += this.XboxUserService_UserSignInComplete;
        this.platformService.OnUserChanged += this.XboxUserService_OnUserChanged;
        this.platformService.OnCurrentUserChanged += this.XboxUserService_OnCurrentUserChanged;
        this.platformService.OnUserSignOutStarted += this.PlatformManager_OnUserSignedOutStarted;
        Users.UsersManager.OnUserSignIn += UsersManager_OnUserSignIn;
    }

    /// <summary>
    /// Leaves the pre-menu state, hides the main menu instantly and refreshes the labels, without
    /// showing this panel.
    /// </summary>
    public void DisplayUnsigned()
    {
        this.isBeforeMenu = false;
        this.mainMenuPanel.Hide(true);
        this.RefreshContent();
    }
    
    private void OnMessageOnShowConfirmed(RequesterPanel.Result result)
    {
        this.isActive = true;
    }

    private void XboxUserService_OnCurrentUserChanged(object sender, EventArgs e)
    {
        this.RefreshContent();
    }

    private void PlatformManager_OnUserSignedOutStarted(object sender, UserChangedEventArgs e)
    {
        // The start of a sign-out restarts the first prompt: this panel is shown if hidden and the
        // main menu is closed.
        this.IsFirstPrompt = true;
        if (!this.IsVisible)
            this.Show();

        this.RefreshContent();

        // close mainMenu if visible
        this.mainMenuPanel.Hide(instant: false);
    }

    private void NetworkingService_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
    {
        if (this.xboxUserService == null)
        {
            this.xboxUserService = Cyrotor.Unity.Framework.Services.GetService<IXboxUserService>();
        }

        // When the console reports a Live sign-in while the gamertag is still empty, the current
        // user is written back to itself through the service's setter.
        if (e.OnlineState == ConsoleUtils.XboxOneOnlineState.SignedInLive && string.IsNullOrEmpty(this.xboxUserService.CurrentUserGamertag))
        {
            this.xboxUserService.CurrentUser = this.xboxUserService.CurrentUser;
        }
    }
}
