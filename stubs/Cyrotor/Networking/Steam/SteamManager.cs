// Stand-in for Steam: the platform manager; it starts Steam, signs in the local user of this user folder and runs the callbacks each frame.
using System;
using System.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Platform;

namespace Cyrotor.Unity.Steam
{
	public class SteamManager : Manager, IPlatformService, IServerService, ISteamClientService
	{
		public event EventHandler<EventArgs> OnCurrentUserChanged;

		public event EventHandler<UserChangedEventArgs> OnUserChanged;

		public event EventHandler<UserChangedEventArgs> OnUserSignedOut;

		public event EventHandler<UserChangedEventArgs> OnUserSignOutStarted;

		public event EventHandler<SignInCompleteEventArgs> OnUserSignInMenuClosed;

		public event EventHandler<SteamGameLobbyJoinRequestedEventArgs> SteamGameLobbyJoinRequested;

		public event EventHandler<SteamServersConnectedEventArgs> ServerSteamServersConnected;

		public event EventHandler<SteamServerConnectFailureEventArgs> ServerSteamServerConnectFailure;

		public event EventHandler<SteamServersDisconnectedEventArgs> ServerSteamServersDisconnected;

		public event EventHandler<P2PSessionRequestEventArgs> ServerP2PSessionRequest;

		public event EventHandler<P2PSessionConnectFailEventArgs> ServerP2PSessionConnectFail;

		public event EventHandler<ValidateAuthTicketResponseEventArgs> ValidateAuthTicketResponse;

		public event EventHandler<PersonaStateChangedEventArgs> ClientPersonaStateChanged;

		public event EventHandler<SteamServerConnectFailureEventArgs> ClientSteamServerConnectFailure;

		public bool IsPlatformSpecificRunning
		{
			get
			{
				return SteamAPI.SteamUtils != null;
			}
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			SteamAPI.Init();
			SteamAPI.CallbackReceived += this.SteamAPI_CallbackReceived;
			Services.AddService<IPlatformService>(this);
			Services.AddService<IServerService>(this);
			Services.AddService<ISteamClientService>(this);
			Diagnostics.Log("[Steam] Signed in as '{0}' ({1}).", SteamAPI.SteamFriends.GetFriendPersonaName(SteamAPI.SteamUser.SteamID), SteamAPI.SteamUser.SteamID);
		}

		private void Update()
		{
			SteamAPI.RunCallbacks();
		}

		private void OnDestroy()
		{
			SteamAPI.CallbackReceived -= this.SteamAPI_CallbackReceived;
		}

		private void SteamAPI_CallbackReceived(EventArgs callback)
		{
			if (callback is SteamServersConnectedEventArgs && this.ServerSteamServersConnected != null)
			{
				this.ServerSteamServersConnected(this, (SteamServersConnectedEventArgs)callback);
			}
			else if (callback is ValidateAuthTicketResponseEventArgs && this.ValidateAuthTicketResponse != null)
			{
				this.ValidateAuthTicketResponse(this, (ValidateAuthTicketResponseEventArgs)callback);
			}
		}
	}
}
