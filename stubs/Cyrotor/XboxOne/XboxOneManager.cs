// Replacement for the framework's Xbox One manager, a plain console stand-in: the platform and user service of the console's users (the pad's user signed in when the game asks), the pad's presence, the suspend and resume the console reports, the rich presence; no Xbox Live lobby.
using System;
using System.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Platform;
using Cyrotor.Unity.Steam;
using Multiplayer;
using UnityEngine;
using Users;

namespace Cyrotor.Unity.XboxOne
{
	public class XboxOneManager : Manager, IPlatformService, IXboxUserService, IXboxEventService, IMatchMakingService, ISteamClientService
	{
		private User currentUser;

		private bool isAnyGamepadDetected;

		public event EventHandler<EventArgs> OnCurrentUserChanged;

		public event EventHandler<UserChangedEventArgs> OnUserChanged;

		public event EventHandler<UserChangedEventArgs> OnUserSignedOut;

		public event EventHandler<UserChangedEventArgs> OnUserSignOutStarted;

		public event EventHandler<SignInCompleteEventArgs> OnUserSignInMenuClosed;

		public event EventHandler<SteamGameLobbyJoinRequestedEventArgs> SteamGameLobbyJoinRequested;

		public event EventHandler<GamepadsChangedEventArgs> OnGamepadsChanged;

		public event EventHandler<EventArgs> OnXboxUserProfileLoaded;

		public event EventHandler<MatchMakingRequestLobbyListEventArgs> MatchMakingRequestLobbyList;

		public event EventHandler<PersonaStateChangedEventArgs> ClientPersonaStateChanged;

		public event EventHandler<SteamServerConnectFailureEventArgs> ClientSteamServerConnectFailure;

		public bool IsPlatformSpecificRunning
		{
			get { return true; }
		}

		// Setting the current user keeps the one before as the previous user and tells who listens.
		public User CurrentUser
		{
			get
			{
				return this.currentUser;
			}
			set
			{
				if (this.currentUser != null && this.currentUser != value)
				{
					this.PreviousUser = this.currentUser;
				}
				this.currentUser = value;
				if (value != null && value.IsSignedIn)
				{
					this.LastValidSignedUserId = value.Id;
				}
				if (this.OnCurrentUserChanged != null)
				{
					this.OnCurrentUserChanged(this, EventArgs.Empty);
				}
			}
		}

		public string CurrentUserGamertag
		{
			get { return (this.currentUser != null && this.currentUser.IsSignedIn) ? this.currentUser.GameDisplayName : string.Empty; }
		}

		public bool IsSigningOut { get; set; }

		public int LastValidSignedUserId { get; private set; } = -1;

		public User PreviousUser { get; private set; }

		public uint SigningJoystickId { get; set; }

		public static string FormatGamertag(string gamertag, object font)
		{
			return gamertag;
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			UsersManager.OnUserSignIn += this.UsersManager_OnUserSignIn;
			UsersManager.OnSignInComplete += this.UsersManager_OnSignInComplete;
			this.isAnyGamepadDetected = XboxOneManager.IsAnyGamepadConnected();
			Services.AddService<IPlatformService>(this);
			Services.AddService<IXboxUserService>(this);
			Services.AddService<IXboxEventService>(this);
			Services.AddService<IMatchMakingService>(this);
			Services.AddService<ISteamClientService>(this);
			Diagnostics.Log("[Xbox] The console runs; {0} user(s), a pad {1}.", UsersManager.Users.Count, this.isAnyGamepadDetected ? "connected" : "missing");
		}

		private void Update()
		{
			this.CheckControllerStatuses();
		}

		// The pads are checked each frame: a pad lost or found is told to who listens.
		public void CheckControllerStatuses()
		{
			bool detected = XboxOneManager.IsAnyGamepadConnected();
			if (detected != this.isAnyGamepadDetected)
			{
				this.isAnyGamepadDetected = detected;
				Diagnostics.Log("[Xbox] Pad {0}.", detected ? "found" : "lost");
				if (this.OnGamepadsChanged != null)
				{
					this.OnGamepadsChanged(this, new GamepadsChangedEventArgs(detected));
				}
			}
		}

		// The console suspends the game: the managers are told (OnSuspending).
		public void Suspend()
		{
			Diagnostics.Log("[Xbox] Suspending.");
			foreach (Manager manager in base.transform.parent.GetComponentsInChildren<Manager>())
			{
				manager.SendMessage("OnSuspending", SendMessageOptions.DontRequireReceiver);
			}
		}

		// The console resumes the game: what changed meanwhile is checked again.
		public void Resume()
		{
			Diagnostics.Log("[Xbox] Resuming.");
			this.CheckControllerStatuses();
		}

		public void SetPresenceString(string presenceId, object presenceParameters)
		{
			Diagnostics.Log("[Xbox] Rich presence of '{0}': {1}.", this.CurrentUserGamertag, presenceId);
		}

		public ulong GetLobbyByMultiplayerSessionReference(ServicesMultiplayerSessionReference sessionReference)
		{
			return 0UL;
		}

		// No Xbox Live multiplayer runs on this console: no lobby to list.
		public bool RequestLobbyList(SteamMatchMaking.ELobbyDistanceFilter distanceFilter)
		{
			return false;
		}

		public ulong GetLobbyIDByIndex(int index)
		{
			return 0UL;
		}

		public string GetLobbyData(ulong lobbyID, string key)
		{
			return string.Empty;
		}

		public int GetLobbyMaxPlayerCount(ulong lobbyID, int defaultCount)
		{
			return defaultCount;
		}

		public ulong GetLobbyOwnerId(ulong lobbyID)
		{
			return 0UL;
		}

		public int GetLobbyPresentMemberCount(ulong lobbyID)
		{
			return 0;
		}

		public void InviteToGame()
		{
			Diagnostics.Log("[Xbox] No friend of '{0}' to invite.", this.CurrentUserGamertag);
		}

		private static bool IsAnyGamepadConnected()
		{
			return Array.Exists(Input.GetJoystickNames(), name => !string.IsNullOrEmpty(name));
		}

		private void OnDestroy()
		{
			UsersManager.OnUserSignIn -= this.UsersManager_OnUserSignIn;
			UsersManager.OnSignInComplete -= this.UsersManager_OnSignInComplete;
		}

		// A user signed in on the pad becomes the current user, and its profile is loaded.
		private void UsersManager_OnUserSignIn(int id)
		{
			User user = UsersManager.FindUserById(id);
			if (user.pairedControllerIds.Contains(UsersManager.PadControllerId) && this.currentUser != user)
			{
				this.CurrentUser = user;
				Diagnostics.Log("[Xbox] '{0}' is the pad's user.", user.GameDisplayName);
				if (this.OnUserChanged != null)
				{
					this.OnUserChanged(this, new UserChangedEventArgs((uint)id, true));
				}
				if (this.OnXboxUserProfileLoaded != null)
				{
					this.OnXboxUserProfileLoaded(this, EventArgs.Empty);
				}
			}
		}

		// The account picker closed on a user: the same one as before or another.
		private void UsersManager_OnSignInComplete(int resultType, int userId)
		{
			bool sameUser = this.PreviousUser != null && this.PreviousUser.Id == userId;
			this.UsersManager_OnUserSignIn(userId);
			if (this.OnUserSignInMenuClosed != null)
			{
				this.OnUserSignInMenuClosed(this, new SignInCompleteEventArgs(resultType, userId, sameUser));
			}
		}
	}
}
