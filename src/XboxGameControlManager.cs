/*
 * Coordinates Xbox user sign-in, sign-out and account changes with the game. Platform events
 * funnel into OnUserChanged, which updates the main menu, ends a signing procedure, or pauses the
 * game and asks the player before returning to the main menu. Procedure state is held in shared
 * fields that EndSigningProcedure resets to idle. It also leaves multiplayer when the online state
 * changes to anything but Local, and prepares for application suspension by closing a running
 * session. Events are subscribed in BindServices only after every dependency is bound.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Platform;
using Cyrotor.Unity.Session;
using ConsoleUtils;
using UnityEngine;
using Users;
using Cyrotor.Unity.XboxOne;
using GameUI.Scripts;

public class XboxGameControlManager : global::Cyrotor.Unity.Framework.Manager, global::IXboxGameControlService, global::Cyrotor.Unity.Framework.IService
{
    private global::Cyrotor.Unity.XboxOne.IXboxUserService xboxUserService;
    private global::IGameControlService gameControlService;
    private global::Cyrotor.Unity.Networking.INetworkingService networkingService;
    private global::Cyrotor.Unity.Platform.IPlatformService platformManager;
    private global::IInputService inputService;
    private global::Cyrotor.Unity.Session.ISessionService sessionService;
    private global::GameLoadingScreen loadingScreen;
    private global::XboxMainMenuPanel xboxMainMenuPanel;
    /// <summary>
    /// Set when a platform sign-out starts and cleared by OnGoBackToMainMenuConfirm and
    /// EndSigningProcedure; it decides whether declining the change prompt requests sign-in again
    /// or leaves to the menu.
    /// </summary>
    private bool isDuringSignOut;
    /// <summary>
    /// Id of the user whose return ends a procedure without a prompt, or -1 for none. It is set
    /// when the player declines a change, and cleared when a sign-out starts and in
    /// EndSigningProcedure.
    /// </summary>
    private int previousUserId = -1;
    /// <summary>
    /// Id of the user who held the game when a signing procedure began; -1 means no procedure is
    /// running, and 0 means nobody was signed in.
    /// </summary>
    private int userIdBeforeSigningProcedure = -1;
    /// <summary>
    /// False only when a procedure began with nobody signed in, which EndSigningProcedure and
    /// OnUserChanged use to recognise a first sign-in.
    /// </summary>
    private bool isSignedBeforeSigningProcedure = true;
	
    /// <summary>
    /// Ignore makes user changes that are not sign-outs skip the prompt path, and Silent hides the
    /// back-to-menu message unless it is forced. The policy starts as Ignore in Awake and is set to
    /// Normal by EndSigningProcedure.
    /// </summary>
    public global::UserChangePolicy UserChangePolicy {get;set;}

    /// <summary>
    /// Real time when suspension began, used only to log how long getting ready took.
    /// </summary>
    private float suspendTime;
    /// <summary>
    /// Guards AmReadyToSuspendNow so readiness is reached once per suspension, whichever of the
    /// timer or the session stop arrives first.
    /// </summary>
    private bool alreadyReadyToSuspend;

    protected override void Awake()
    {
        base.Awake();
        this.UserChangePolicy = global::UserChangePolicy.Ignore;
    }
	
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        
		// binding dependencies
        base.SetLastError(0, "Waiting for service dependencies...");
        // Dependencies are awaited one at a time; the event subscriptions below use
        // platformManager and networkingService, so they must come after binding.
        yield return base.BindService<global::Cyrotor.Unity.XboxOne.IXboxUserService>(delegate(global::Cyrotor.Unity.XboxOne.IXboxUserService service)
		{
			this.xboxUserService = service;
		});
		yield return base.BindService<global::Cyrotor.Unity.Networking.INetworkingService>(delegate(global::Cyrotor.Unity.Networking.INetworkingService service)
		{
			this.networkingService = service;
		});
		yield return base.BindService<global::IGameControlService>(delegate(global::IGameControlService service)
		{
			this.gameControlService = service;
		});
		yield return base.BindService<global::Cyrotor.Unity.Platform.IPlatformService>(delegate(global::Cyrotor.Unity.Platform.IPlatformService service)
		{
			this.platformManager = service;
		});
        yield return base.BindService<global::Cyrotor.Unity.Session.ISessionService>(delegate(global::Cyrotor.Unity.Session.ISessionService service)
		{
			this.sessionService = service;
		});
        yield return base.BindService<global::IInputService>(delegate(global::IInputService service)
		{
			this.inputService = service;
		});
		
		// binding events
        global::Users.UsersManager.OnSignInComplete += this.UsersManager_OnSignInComplete;
		this.platformManager.OnUserSignOutStarted += this.XboxUserService_OnUserSignOutStarted;
		this.platformManager.OnUserSignInMenuClosed += this.XboxUserService_OnUserSignInMenuClosed;
		this.platformManager.OnUserChanged += this.XboxUserService_OnUserChanged;
		
		// connections state events
		this.networkingService.ConnectionStateChanged += this.NetworkingService_ConnectionStateChanged;
		
		// Registering last means other code can find this service only after its dependencies and
		// event hooks are in place.
		global::Cyrotor.Unity.Framework.Services.AddService<global::IXboxGameControlService>(this);
    }

	/// <summary>
	/// Any online state other than Local, while the session list is visible or a multiplayer
	/// session is running, forces a return to the main menu. The connection-lost message is forced
	/// even under the Silent policy, and the signing procedure is left untouched.
	/// </summary>
	void NetworkingService_ConnectionStateChanged(object sender, global::Cyrotor.Unity.Networking.ConnectionStateChangedEventArgs e)
	{
		// link state
        if (e.OnlineState != ConsoleUtils.XboxOneOnlineState.Local)
		{
            bool multyplayerMenu = SingletonManager.Get<SessionListPanel>(true).IsVisible;
            bool multyplayerSession = SingletonManager.Get<GameNetworkManager>(true).IsMultiplayerSession();
            if (multyplayerMenu || multyplayerSession)
            {
                // force go back to main menu, because we loose link we can't stay in the multiplayer menu or etc
				this.XboxGoBackToMainMenu("%XboxConnectionLost", true, true);
            }
 		}
	}
	
	/// <summary>
	/// Handles the answer to the user-change prompt. Declining outside a sign-out remembers the old
	/// user (previous user, else the last valid signed user id) and requests sign-in again, so that
	/// user signing back in matches previousUserId and ends the procedure quietly. Any other
	/// answer, or declining during a sign-out, returns to the main menu.
	/// </summary>
	private void OnGoBackToMainMenuConfirm(RequesterPanel.Result result)
	{
		// don't leave the game
		if (result == RequesterPanel.Result.No)
		{
			if (!this.isDuringSignOut)
            {
                this.previousUserId = ((this.xboxUserService.PreviousUser != null) ? this.xboxUserService.PreviousUser.Id : this.xboxUserService.LastValidSignedUserId);
                this.RequestSignIn(0u);
            }
            else
            {
                this.XboxGoBackToMainMenu(null, false, false);
            }
		}
		else
		{
            this.XboxGoBackToMainMenu(null, false, false);
		}
        // Cleared after every branch, including the sign-in request path, which does not reset it
        // itself.
        this.isDuringSignOut = false;
	}
	
	/// <summary>
	/// Starts an account pick. A policy other than Ignore becomes Silent so the resulting change
	/// shows no menu message, the current user is cleared, and interactivity stays locked for
	/// authentication until UsersManager reports sign-in complete.
	/// </summary>
	public void RequestSignIn(uint joystickId = 0)
	{
		if (this.UserChangePolicy != UserChangePolicy.Ignore)
		{
			this.UserChangePolicy = UserChangePolicy.Silent;
		}

        this.xboxUserService.SigningJoystickId = joystickId;
        this.xboxUserService.CurrentUser = null;
        this.inputService.LockInteractivity(InteractivityLockReason.Authentication);
        UsersManager.RequestSignIn(AccountPickerOptions.Default, ulong.MaxValue);
	}

	/// <summary>
	/// Unlocks whatever the result type, balancing the lock taken in RequestSignIn.
	/// </summary>
	private void UsersManager_OnSignInComplete(int resultType, int userId)
	{
		this.inputService.UnlockInteractivity(InteractivityLockReason.Authentication);
	}

    /// <summary>
    /// Clears previousUserId so the sign-out cannot match a returning user, marks the sign-out, and
    /// routes it through OnUserChanged with userSignedOut true.
    /// </summary>
    private void XboxUserService_OnUserSignOutStarted(object sender, Cyrotor.Unity.Platform.UserChangedEventArgs e)
    {
		this.previousUserId = -1;
        this.isDuringSignOut = true;

		this.OnUserChanged((int) e.IDUser, true);
    }

    /// <summary>
    /// Only additions are forwarded here; removal events are ignored.
    /// </summary>
    private void XboxUserService_OnUserChanged(object sender, Cyrotor.Unity.Platform.UserChangedEventArgs e)
    {
		if (e.WasAdded)
		{
			// has signed in
			this.OnUserChanged((int) e.IDUser, false);
		}
    }

	/// <summary>
	/// Handles the account picker closing. A valid id that is not the same user, and differs from
	/// the user at the start of the procedure, counts as a user change. If the picker returned -1
	/// with nobody signed in while the Xbox main menu shows, the menu shows the unsigned state on
	/// its first prompt, restores the previous user, or finishes a sign-out, and returns. Otherwise
	/// a result that is not the same user, outside a sign-out, ends the procedure.
	/// </summary>
	private void XboxUserService_OnUserSignInMenuClosed(object sender, Cyrotor.Unity.Platform.SignInCompleteEventArgs e)
	{
		if (((e.UserId >= 0) && !e.SameUser) &&
            (this.userIdBeforeSigningProcedure == -1 || e.UserId != this.userIdBeforeSigningProcedure))
		{
			this.OnUserChanged(e.UserId, false);
		}
		else
		{
			if (
				(e.UserId == -1) 
				&& (
					(this.xboxUserService.CurrentUser == null)
					|| (this.xboxUserService.CurrentUser.IsSignedIn == false)
				)
			)
			{
                global::XboxMainMenuPanel xboxMainMenu = SingletonManager.Get<global::XboxMainMenuPanel>(true);
                if (xboxMainMenu.IsVisible)
                {
                    if (xboxMainMenu.IsFirstPrompt)
                    {
                        this.UserChangePolicy = global::UserChangePolicy.Normal;
                        xboxMainMenu.DisplayUnsigned();
                    }
                    else
                    {
                        if (!this.xboxUserService.IsSigningOut)
                        {
                            this.xboxUserService.CurrentUser = this.xboxUserService.PreviousUser;
                        }
                        else
                        {
                            this.xboxUserService.IsSigningOut = false;
                            SingletonManager.Get<global::MainMenuPanel>(true).Hide(true);
                        }
                    }
                    return;
                }
			}
			if (!this.isDuringSignOut && !e.SameUser)
			{
				this.EndSigningProcedure();
			}
		}
	}

	/// <summary>
	/// Yes shows the unsigned main menu under the Normal policy. Any other answer sets Ignore and
	/// reopens the account picker, and RequestSignIn leaves Ignore unchanged.
	/// </summary>
	private void OnMenuNotSignedConfirmed(RequesterPanel.Result result)
	{
		if (result == RequesterPanel.Result.Yes)
		{
            this.UserChangePolicy = global::UserChangePolicy.Normal;
            SingletonManager.Get<global::XboxMainMenuPanel>(true).DisplayUnsigned();
		}
		else
		{
            this.UserChangePolicy = global::UserChangePolicy.Ignore;
            RequestSignIn();
		}
	}
	
	/// <summary>
	/// Central reaction to a user change. While the Xbox main menu is visible, an id of -1, a
	/// sign-out or a found but signed-out user leaves the menu unsigned, and anything else opens
	/// the main menu. The menus are then reset and the method returns, unless a real user arrived
	/// while a previous user exists. Outside that case, changes are acted on only when the policy
	/// is not Ignore, or when it is a sign-out.
	/// </summary>
	private void OnUserChanged(int newUserId, bool userSignedOut)
    {
		// during selection
		if (SingletonManager.Get<XboxMainMenuPanel>(true).IsVisible)
		{
			global::Users.User user = global::Users.UsersManager.FindUserById(newUserId);
			// sign out > stay on main menu
			// link has been lost > stay on main menu
			bool stayUnsigned = (newUserId == -1) || userSignedOut || (user != null && user.IsSignedIn == false);
			if (stayUnsigned)
			{
                this.UserChangePolicy = UserChangePolicy.Normal;
				SingletonManager.Get<XboxMainMenuPanel>(true).DisplayUnsigned();
			}
			else
			{
				SingletonManager.Get<MainMenuPanel>(true).Show();
			}
			
			// reinit
			if (stayUnsigned || (this.xboxUserService.PreviousUser == null))
			{
				SingletonManager.Get<Album>(true).Focus(false, 0);
				SingletonManager.Get<CreditsPanel>(true).Hide(false);
				SingletonManager.Get<SessionListPanel>(true).Hide(false);
				SingletonManager.Get<MPSaveListPanel>(true).Hide(false);
				SingletonManager.Get<JournalPanel>(true).Hide(false);
				return;
			}
		}
		
		if ((this.UserChangePolicy != UserChangePolicy.Ignore) || userSignedOut)
		{
		    // The flag is cleared first and set again below only if the game is actually paused
		    // for the prompt.
		    this.gameControlService.ForbidGamePause = false;
		    
			// The procedure ends without a prompt when the remembered user signs back in, or on a
			// sign-out when nobody was signed in at the start; in that second case a return to the
			// main menu is forbidden.
			if ((this.previousUserId == newUserId)
                || (userSignedOut && !this.isSignedBeforeSigningProcedure)
            )
			{
                this.EndSigningProcedure(userSignedOut && !this.isSignedBeforeSigningProcedure);
			}
			else 
			{
			    // A prompt happens only for a sign-out or while someone is signed in.
			    if (userSignedOut || UsersManager.IsSomeoneSignedIn)
			    {
                    string message;
                    // A sign-out passes a localization key as is, while change messages are
                    // localized here, with $User replaced by the current gamertag when one is
                    // known.
                    if (userSignedOut)
                    {
                        message = "%XboxUserSignedOutConfirm";
                    }
                    else if (!string.IsNullOrEmpty(this.xboxUserService.CurrentUserGamertag))
                    {
                        message = AgeLocalizer.Instance.LocalizeString("%XboxUserChangeConfirm").Replace("$User", this.xboxUserService.CurrentUserGamertag);
                    }
                    else
                    {
                        message = AgeLocalizer.Instance.LocalizeString("%XboxUnknownUserChangeConfirm");
                    }
			    
                    // The game is paused and ForbidGamePause set only if pausing is possible now;
                    // EndSigningProcedure clears the flag again.
                    if (this.gameControlService.CanPauseGame(null, false))
                    {
                        this.gameControlService.SetGamePause(true, false);
                        this.gameControlService.ForbidGamePause = true;
                    }
			    
			        // Records the starting state only once per procedure, while the id is -1. A
			        // sign-out records the current user; a sign-in records the previous user, or 0
			        // with isSigned false when there was none. A sign-out with no current user
			        // records nothing.
			        if (this.userIdBeforeSigningProcedure == -1)
			        {
        		        if (userSignedOut && this.xboxUserService.CurrentUser != null)
                        {
                            this.userIdBeforeSigningProcedure = this.xboxUserService.CurrentUser.Id;
                            this.isSignedBeforeSigningProcedure = true;
                        }
                        else if (!userSignedOut)
                        {
                            if (this.xboxUserService.PreviousUser != null)
                            {
                                this.userIdBeforeSigningProcedure = this.xboxUserService.PreviousUser.Id;
                                this.isSignedBeforeSigningProcedure = true;
                            }
                            else
                            {
                                this.userIdBeforeSigningProcedure = 0;
                                this.isSignedBeforeSigningProcedure = false;
                            }
                        }
			        }
        		
                    // A sign-out goes straight back to the main menu with its message and
                    // killAutoSave false, and marks the next menu prompt as the first. A sign-in
                    // instead asks the player, continuing in OnGoBackToMainMenuConfirm.
                    if (userSignedOut)
                    {
                        SingletonManager.Get<XboxMainMenuPanel>(true).IsFirstPrompt = true;
                        this.XboxGoBackToMainMenu(message, false, false, false);
                    }
                    else
                    {
		                SingletonManager.Get<RequesterPanel>(true).Display(message, new RequesterPanel.ResultEventHandler(this.OnGoBackToMainMenuConfirm), RequesterPanel.ButtonsMode.OK, "%XboxUserChangeConfirmTitle");
                    }
			    }
			    // nobody is really signed in, so it's just a context cleanup
			    else
			    {
					// With nobody signed in, the context is cleaned up as if the player had
					// accepted.
					this.OnGoBackToMainMenuConfirm(RequesterPanel.Result.Yes);
			    }
			}
		}
	}
	
	/// <summary>
	/// Returns to the main menu, first ending any signing procedure with forbidGoingBack true,
	/// since this call goes back anyway, unless told to skip it. The message appears when forced,
	/// or when present and the policy is not Silent: it is stored for the Xbox main menu while a
	/// Dungeon singleton exists, and shown at once in a requester otherwise.
	/// </summary>
	public void XboxGoBackToMainMenu(StaticString message, bool ignoreSigningProcedure = false, bool forceMessage = false, bool killAutoSave = true)
	{
	    if (!ignoreSigningProcedure)
	    {
	        this.EndSigningProcedure(true);
	    }

        this.gameControlService.GoBackToMainMenu(killAutoSave);
		// Because EndSigningProcedure sets the policy to Normal, the Silent check only has an
		// effect when ignoreSigningProcedure is true.
		if (forceMessage || (this.UserChangePolicy != UserChangePolicy.Silent && !string.IsNullOrEmpty(message)))
		{
		    if (SingletonManager.Get<Dungeon>(false) != null)
		    {
				SingletonManager.Get<XboxMainMenuPanel>(true).MessageOnShow = message;
			}
			else
			{
		    	SingletonManager.Get<RequesterPanel>(true).Display(message, null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle");
			}
		}
	}
	
    /// <summary>
    /// Decides whether the procedure changed who is playing, then resets all procedure state to
    /// idle and hides any requester. A return is needed when nobody was signed in at the start and
    /// a signed-in user now exists, or when a known user (id above 0) started it and the current
    /// user is missing or different.
    /// </summary>
    private void EndSigningProcedure(bool forbidGoingBack = false)
    {
        // The && terms bind before ||, so the two cases are tested independently. Example: the
        // procedure started with user 5 and the current user is now 9, so the second case is true.
        bool goBackToMainMenu = 
            !this.isSignedBeforeSigningProcedure 
            && (this.xboxUserService.CurrentUser != null && this.xboxUserService.CurrentUser.IsSignedIn == true)
            || (this.userIdBeforeSigningProcedure > 0 && (this.xboxUserService.CurrentUser == null || this.xboxUserService.CurrentUser.Id != this.userIdBeforeSigningProcedure));
        
        this.gameControlService.ForbidGamePause = false;
        this.isDuringSignOut = false;
        this.previousUserId = -1;
        this.userIdBeforeSigningProcedure = -1;
        this.isSignedBeforeSigningProcedure = true;
        this.UserChangePolicy = UserChangePolicy.Normal;
        
        SingletonManager.Get<RequesterPanel>(true).Hide(false);

        if (goBackToMainMenu && forbidGoingBack == false)
        {
            // Clears any pending menu message so this return shows nothing, and the autosave is
            // killed.
            SingletonManager.Get<XboxMainMenuPanel>(true).MessageOnShow = null;
            this.gameControlService.GoBackToMainMenu(true);
		}
    }
    
    #region Suspending / Resuming application events
    /// <summary>
    /// Prepares for suspension by recording the time. If a session is running, it makes a
    /// non-private lobby private, waits for the session to stop, returns to the main menu and
    /// starts a 0.9 second fallback timer. With no session, it becomes ready at once.
    /// </summary>
    private void OnSuspending()
    {
        Diagnostics.LogWarning("XBoxGameControlManager.OnSuspending");
        
        this.suspendTime = UnityEngine.Time.realtimeSinceStartup;
        this.alreadyReadyToSuspend = false;

        if ((this.sessionService != null) && (this.sessionService.Session != null) && (this.sessionService.Session.SessionMode != SessionMode.None))
        {
            Diagnostics.Log("XBoxGameControlManager.OnSuspending: MP session running > back to main menu > close session > then ready");
            
            // The session is cast to SessionSteam; an empty or missing lobby type is left as it
            // is.
            string lobbyType = ((global::Cyrotor.Unity.Session.SessionSteam)this.sessionService.Session).GetLobbyDataString(Session.LOBBYDATA_LOBBY_TYPE);
            if (!string.IsNullOrEmpty(lobbyType))
            {
                LobbyType lType = lobbyType.ToEnum<LobbyType>();
                if (lType != LobbyType.Private)
                {
                    ((global::Cyrotor.Unity.Session.SessionSteam)this.sessionService.Session).SetLobbyData(Session.LOBBYDATA_LOBBY_TYPE, LobbyType.Private.ToString());
                }
            }

            // Subscribed before returning to the main menu, so a Stopped change raised during that
            // return is caught.
            this.sessionService.SessionChange += this.OnSuspending_SessionChange;

            this.XboxGoBackToMainMenu("%XboxSuspendedWhileMP", false, false, true);

            // Whichever arrives first, the timer or the Stopped event, marks readiness; the guard
            // in AmReadyToSuspendNow turns the other into a no-op.
            base.Invoke("AmReadyToSuspendNow", 0.9f);
            return;            
        }

        Diagnostics.LogWarning("XBoxGameControlManager.OnSuspending > AmReadyToSuspendNow");
        this.AmReadyToSuspendNow();
    }
    
    /// <summary>
    /// Only Stopped matters; the handler unsubscribes so that later session changes cannot mark
    /// readiness again.
    /// </summary>
    private void OnSuspending_SessionChange(object sender, global::Cyrotor.Unity.Session.SessionChangeEventArgs e)
    {
        Diagnostics.Log("XBoxGameControlManager.OnSuspending_SessionChange: {0}", e.Action.ToString());
        switch (e.Action)
        {
            case global::Cyrotor.Unity.Session.SessionChangeAction.Stopped: 
                Diagnostics.LogWarning("XBoxGameControlManager.OnSuspending_SessionChange: session {0} > AmReadyToSuspendNow", e.Action.ToString());
                this.sessionService.SessionChange -= this.OnSuspending_SessionChange;
                this.AmReadyToSuspendNow();
                break;
                
            default:
                break;
        }
    }

    private void OnSuspending_XboxSessionClosed()
    {
        Diagnostics.LogWarning("XBoxGameControlManager.OnSuspending_XboxSessionClosed > AmReadyToSuspendNow");
        this.AmReadyToSuspendNow();
    }

    /// <summary>
    /// The first call per suspension logs the elapsed real time, cancels the pending timer and sets
    /// the flag; later calls only log. OnSuspending resets the flag for each new suspension.
    /// </summary>
    private void AmReadyToSuspendNow()
    {
        if (this.alreadyReadyToSuspend)
        {
            Diagnostics.Log("XBoxGameControlManager.AmReadyToSuspendNow > already ready!");
            return;
        }

        Diagnostics.LogWarning("XBoxGameControlManager.AmReadyToSuspendNow > ready in {0} sec.!", UnityEngine.Time.realtimeSinceStartup - this.suspendTime); 
        
        this.CancelInvoke("AmReadyToSuspendNow");
        this.alreadyReadyToSuspend = true;
    }
    #endregion
}
