// Stand-in for Steam: the callback payloads and the event arguments that carry them.
using System;

namespace Cyrotor.Interop.Steamworks
{
	public enum EResult
	{
	}

	public struct P2PSessionRequest_t
	{
		public SteamID m_steamIDRemote;
	}

	public struct P2PSessionConnectFail_t
	{
		public ulong m_steamIDRemote;
		public byte m_eP2PSessionError;
	}

	public struct PersonaStateChange_t
	{
		public int m_nChangeFlags;
	}

	public struct SteamServerConnectFailure_t
	{
		public EResult m_eResult;
	}

	public struct SteamServersDisconnected_t
	{
		public EResult m_eResult;
	}

	public struct ValidateAuthTicketResponse_t
	{
		public ulong m_SteamID;
		public EAuthSessionResponse m_eAuthSessionResponse;
	}

	public struct GameLobbyJoinRequested_t
	{
		public SteamID m_steamIDLobby;
		public SteamID m_steamIDFriend;
	}

	public class SteamServersConnectedEventArgs : EventArgs
	{
	}

	public class SteamServersDisconnectedEventArgs : EventArgs
	{
		public SteamServersDisconnectedEventArgs(SteamServersDisconnected_t message)
		{
			this.Message = message;
		}

		public SteamServersDisconnected_t Message { get; private set; }
	}

	public class SteamServerConnectFailureEventArgs : EventArgs
	{
		public SteamServerConnectFailureEventArgs(SteamServerConnectFailure_t message)
		{
			this.Message = message;
		}

		public SteamServerConnectFailure_t Message { get; private set; }
	}

	public class P2PSessionRequestEventArgs : EventArgs
	{
		public P2PSessionRequestEventArgs(P2PSessionRequest_t message)
		{
			this.Message = message;
		}

		public P2PSessionRequest_t Message { get; private set; }
	}

	public class P2PSessionConnectFailEventArgs : EventArgs
	{
		public P2PSessionConnectFailEventArgs(P2PSessionConnectFail_t message)
		{
			this.Message = message;
		}

		public P2PSessionConnectFail_t Message { get; private set; }
	}

	public class PersonaStateChangedEventArgs : EventArgs
	{
		public PersonaStateChangedEventArgs(PersonaStateChange_t message)
		{
			this.Message = message;
		}

		public PersonaStateChange_t Message { get; private set; }
	}

	public class ValidateAuthTicketResponseEventArgs : EventArgs
	{
		public ValidateAuthTicketResponseEventArgs(ValidateAuthTicketResponse_t message)
		{
			this.Message = message;
		}

		public ValidateAuthTicketResponse_t Message { get; private set; }
	}

	public class MatchMakingRequestLobbyListEventArgs : EventArgs
	{
		public MatchMakingRequestLobbyListEventArgs(int lobbyCount)
		{
			this.LobbyCount = lobbyCount;
		}

		public int LobbyCount { get; private set; }
	}

	public class LobbyDataChangeEventArgs : EventArgs
	{
	}

	public class LobbyMemberDataChangeEventArgs : EventArgs
	{
		public LobbyMemberDataChangeEventArgs(ulong memberID)
		{
			this.MemberID = memberID;
		}

		public ulong MemberID { get; private set; }
	}
}
