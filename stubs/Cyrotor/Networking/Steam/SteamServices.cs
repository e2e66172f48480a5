// Stand-in for Steam: the framework's Steam service contracts and the platform event arguments.
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Steam
{
	public interface IServerService : IService
	{
		event EventHandler<SteamServersConnectedEventArgs> ServerSteamServersConnected;

		event EventHandler<SteamServerConnectFailureEventArgs> ServerSteamServerConnectFailure;

		event EventHandler<SteamServersDisconnectedEventArgs> ServerSteamServersDisconnected;

		event EventHandler<P2PSessionRequestEventArgs> ServerP2PSessionRequest;

		event EventHandler<P2PSessionConnectFailEventArgs> ServerP2PSessionConnectFail;

		event EventHandler<ValidateAuthTicketResponseEventArgs> ValidateAuthTicketResponse;
	}

	public interface ISteamClientService : IService
	{
		event EventHandler<PersonaStateChangedEventArgs> ClientPersonaStateChanged;

		event EventHandler<SteamServerConnectFailureEventArgs> ClientSteamServerConnectFailure;
	}

	public interface ISteamMatchMakingService : IService
	{
		SteamMatchMaking SteamMatchMaking { get; }
	}

	public class SteamGameLobbyJoinRequestedEventArgs : EventArgs
	{
		public SteamGameLobbyJoinRequestedEventArgs(GameLobbyJoinRequested_t message)
		{
			this.Message = message;
		}

		public GameLobbyJoinRequested_t Message { get; private set; }
	}

	public class SteamGameOverlayActivatedEventArgs : EventArgs
	{
	}

	public class SteamGameRichPresenceJoinRequestedEventArgs : EventArgs
	{
	}

	public class SteamShutdownRequestedEventArgs : EventArgs
	{
	}

	public class SteamShutdownEventArgs : EventArgs
	{
	}
}
