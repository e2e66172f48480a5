// Stand-in for Steam: the game server of this process, with an id of its user's; it logs on at once and accepts the auth ticket that names its sender.
using System;
using System.Collections.Generic;

namespace Cyrotor.Interop.Steamworks
{
	public enum EServerMode
	{
		eServerModeAuthenticationAndSecure
	}

	public enum EBeginAuthSessionResult
	{
		k_EBeginAuthSessionResultOK,
		k_EBeginAuthSessionResultInvalidTicket,
		k_EBeginAuthSessionResultDuplicateRequest,
		k_EBeginAuthSessionResultInvalidVersion,
		k_EBeginAuthSessionResultGameMismatch,
		k_EBeginAuthSessionResultExpiredTicket
	}

	public enum EAuthSessionResponse
	{
		k_EAuthSessionResponseOK,
		k_EAuthSessionResponseUserNotConnectedToSteam,
		k_EAuthSessionResponseNoLicenseOrExpired,
		k_EAuthSessionResponseVACBanned,
		k_EAuthSessionResponseLoggedInElseWhere,
		k_EAuthSessionResponseVACCheckTimedOut,
		k_EAuthSessionResponseAuthTicketCanceled,
		k_EAuthSessionResponseAuthTicketInvalidAlreadyUsed,
		k_EAuthSessionResponseAuthTicketInvalid
	}

	public class SteamGameServer
	{
		public static readonly ulong LocalGameServerSteamID = 90071992547409920UL + SteamUser.AccountID;

		private readonly HashSet<ulong> authSessions = new HashSet<ulong>();

		private SteamGameServer()
		{
			this.SteamID = new SteamID(LocalGameServerSteamID);
		}

		public SteamID SteamID { get; private set; }

		public string Product { get; private set; }

		public string ModDir { get; private set; }

		public bool Heartbeats { get; private set; }

		public bool LoggedOn { get; private set; }

		public static bool Init(uint ip, ushort steamPort, ushort gamePort, ushort queryPort, EServerMode serverMode, string version)
		{
			if (SteamAPI.SteamUtils == null)
			{
				return false;
			}
			SteamAPI.SteamGameServer = new SteamGameServer();
			SteamAPI.ClearInbox(LocalGameServerSteamID);
			return true;
		}

		public static void Shutdown()
		{
			SteamAPI.SteamGameServer = null;
		}

		public void SetProduct(string product)
		{
			this.Product = product;
		}

		public void SetModDir(string modDir)
		{
			this.ModDir = modDir;
		}

		public void EnableHeartbeats(bool active)
		{
			this.Heartbeats = active;
		}

		public void LogOnAnonymous()
		{
			this.LoggedOn = true;
			SteamAPI.PostCallback(new SteamServersConnectedEventArgs());
		}

		public void LogOff()
		{
			this.LoggedOn = false;
		}

		public EBeginAuthSessionResult BeginAuthSession(ref byte[] ticket, int ticketLength, ulong steamID)
		{
			if (ticket == null || ticketLength != sizeof(ulong) || BitConverter.ToUInt64(ticket, 0) != steamID)
			{
				return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
			}
			if (!this.authSessions.Add(steamID))
			{
				return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
			}
			ValidateAuthTicketResponse_t response = new ValidateAuthTicketResponse_t();
			response.m_SteamID = steamID;
			response.m_eAuthSessionResponse = EAuthSessionResponse.k_EAuthSessionResponseOK;
			SteamAPI.PostCallback(new ValidateAuthTicketResponseEventArgs(response));
			return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
		}

		public void EndAuthSession(ulong steamID)
		{
			this.authSessions.Remove(steamID);
		}
	}

	public class SteamGameServerNetworking
	{
		public bool AcceptP2PSessionWithUser(SteamID steamIDRemote)
		{
			return steamIDRemote.IsValid;
		}
	}

	public class SteamNetworking
	{
		public enum EP2PSend
		{
			k_EP2PSendReliable
		}
	}
}
