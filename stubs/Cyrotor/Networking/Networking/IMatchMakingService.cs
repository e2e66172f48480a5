// Replacement for the framework's match-making service contract (lobby list and lobby queries).
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Networking
{
	public interface IMatchMakingService : IService
	{
		event EventHandler<MatchMakingRequestLobbyListEventArgs> MatchMakingRequestLobbyList;

		bool RequestLobbyList(SteamMatchMaking.ELobbyDistanceFilter distanceFilter);

		ulong GetLobbyIDByIndex(int index);

		string GetLobbyData(ulong lobbyID, string key);

		int GetLobbyMaxPlayerCount(ulong lobbyID, int defaultCount);

		ulong GetLobbyOwnerId(ulong lobbyID);

		int GetLobbyPresentMemberCount(ulong lobbyID);

		void InviteToGame();
	}
}
