// Stand-in for Steam: the match-making manager; it lists the lobbies of the shared folder and answers lobby queries.
using System;
using System.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;

namespace Cyrotor.Unity.Steam
{
	public class SteamMatchMakingManager : Manager, IMatchMakingService, ISteamMatchMakingService
	{
		public event EventHandler<MatchMakingRequestLobbyListEventArgs> MatchMakingRequestLobbyList;

		public SteamMatchMaking SteamMatchMaking
		{
			get
			{
				return SteamAPI.SteamMatchMaking;
			}
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			SteamAPI.CallbackReceived += this.SteamAPI_CallbackReceived;
			Services.AddService<IMatchMakingService>(this);
			Services.AddService<ISteamMatchMakingService>(this);
		}

		public bool RequestLobbyList(SteamMatchMaking.ELobbyDistanceFilter distanceFilter)
		{
			if (SteamAPI.SteamUtils == null)
			{
				return false;
			}
			SteamAPI.PostCallback(new MatchMakingRequestLobbyListEventArgs(this.SteamMatchMaking.RequestLobbyList()));
			return true;
		}

		public ulong GetLobbyIDByIndex(int index)
		{
			return (ulong)this.SteamMatchMaking.GetLobbyByIndex(index);
		}

		public string GetLobbyData(ulong lobbyID, string key)
		{
			return this.SteamMatchMaking.GetLobbyData(new SteamID(lobbyID), key);
		}

		public int GetLobbyMaxPlayerCount(ulong lobbyID, int defaultCount)
		{
			int limit = this.SteamMatchMaking.GetLobbyMemberLimit(new SteamID(lobbyID));
			return (limit > 0) ? limit : defaultCount;
		}

		public ulong GetLobbyOwnerId(ulong lobbyID)
		{
			return (ulong)this.SteamMatchMaking.GetLobbyOwner(new SteamID(lobbyID));
		}

		public int GetLobbyPresentMemberCount(ulong lobbyID)
		{
			return this.SteamMatchMaking.GetNumLobbyMembers(new SteamID(lobbyID));
		}

		public void InviteToGame()
		{
			Diagnostics.Log("[Steam] No friend of '{0}' to invite.", SteamAPI.SteamFriends.GetFriendPersonaName(SteamAPI.SteamUser.SteamID));
		}

		private void OnDestroy()
		{
			SteamAPI.CallbackReceived -= this.SteamAPI_CallbackReceived;
		}

		private void SteamAPI_CallbackReceived(EventArgs callback)
		{
			if (callback is MatchMakingRequestLobbyListEventArgs && this.MatchMakingRequestLobbyList != null)
			{
				this.MatchMakingRequestLobbyList(this, (MatchMakingRequestLobbyListEventArgs)callback);
			}
		}
	}
}
