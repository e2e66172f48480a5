/*
 * Builds a snapshot of one matchmaking lobby by reading its metadata keys and its owner through
 * the matchmaking service once, in the constructor. It then answers whether the local player may
 * join that lobby. Lobbies tied to a save game list the IDs of their original players, and that
 * list sets both the player cap and who may rejoin; other lobbies get their cap from the service.
 * IsJoinable checks version, then capacity, then save membership, then lobby type, and can show a
 * requester panel for most refusals.
 */
using System;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

public class LobbyDescription
{
	public int MaximumNumberOfPlayers { get; private set; }

	public int NumberOfLobbyMembers { get; private set; }

	public string Name { get; private set; }

	public ulong LobbyID { get; private set; }

	public ulong HostID { get; private set; }

	public string Version { get; private set; }

	public string Checksum { get; private set; }

	public string SaveKey { get; private set; }

	public ulong[] PlayerIDs { get; private set; }

	public LobbyType LobbyType { get; private set; }

	public LobbyDescription(IMatchMakingService matchMakingService, ulong lobbyID)
	{
        this.LobbyID = lobbyID;
        this.Name = matchMakingService.GetLobbyData(lobbyID, Session.LOBBYDATA_GAME_NAME);
        this.HostID = matchMakingService.GetLobbyOwnerId(lobbyID);

        this.SaveKey = matchMakingService.GetLobbyData(lobbyID, Session.LOBBYDATA_SAVE_KEY);
		// A non-empty save key marks a lobby resumed from a save. Only then is PlayerIDs filled;
		// otherwise it stays null, and IsJoinable reads it only in the save case.
		if (!string.IsNullOrEmpty(this.SaveKey))
		{
			string playerIDsData = matchMakingService.GetLobbyData(lobbyID, Session.LOBBYDATA_PLAYER_IDS);
			// Each separator-delimited token must parse as a ulong, or ulong.Parse throws out of
			// the constructor. Three tokens give three slots and a cap of three.
			string[] playerIDStrings = playerIDsData.Split(Session.LOBBYDATA_PLAYER_IDS_SEPARATOR);
			this.PlayerIDs = new ulong[playerIDStrings.Length];
			for (int i = 0; i < playerIDStrings.Length; i++)
			{
				this.PlayerIDs[i] = ulong.Parse(playerIDStrings[i]);
			}
			this.MaximumNumberOfPlayers = playerIDStrings.Length;
		}
		else
		{
			this.MaximumNumberOfPlayers = matchMakingService.GetLobbyMaxPlayerCount(lobbyID, SingletonManager.Get<GameNetworkManager>().GetMultiplayerMaxPlayerCount());
		}

		this.NumberOfLobbyMembers = matchMakingService.GetLobbyPresentMemberCount(lobbyID);
		string data = matchMakingService.GetLobbyData(lobbyID, Session.LOBBYDATA_LOBBY_TYPE);

		// A missing lobby-type entry is treated as Private.
		this.LobbyType = !string.IsNullOrEmpty(data) ? data.ToEnum<LobbyType>() : LobbyType.Private;
		this.Version = matchMakingService.GetLobbyData(lobbyID, Session.LOBBYDATA_APPLICATIONVERSION);
		this.Checksum = matchMakingService.GetLobbyData(lobbyID, Session.LOBBYDATA_APPLICATION_CHECKSUM);
	}

	public bool IsJoinable(bool checkLobbyType = true, bool reportErrors = false)
	{
		if (Version != Cyrotor.Unity.Framework.Application.Version.ToString())
		{
			Diagnostics.Log("#{0} lobby not joinable: invalid version ({1} != {2})", new object[] { LobbyID, Version, Cyrotor.Unity.Framework.Application.Version.ToString() });
			if(reportErrors)
			{
				SingletonManager.Get<RequesterPanel>().Display("%Error_LobbyJoinFail_InvalidVersion", null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
			}
			return false;
		}

		// A full lobby is refused silently, with no panel even when reportErrors is set.
		if (NumberOfLobbyMembers >= MaximumNumberOfPlayers)
		{
			return false;
		}

		ulong localPlayerID = SingletonManager.Get<GameNetworkManager>().GetLocalPlayerID();
		bool isLocalPlayerAMember = false;
		bool isSaveGame = !string.IsNullOrEmpty(SaveKey);
		// A save lobby is decided here by membership alone, so the lobby-type checks below are
		// never reached for it.
		if (isSaveGame)
		{
			for (int i = 0; i < PlayerIDs.Length; i++)
			{
				if (PlayerIDs[i] == localPlayerID)
				{
					isLocalPlayerAMember = true;
					break;
				}
			}

			if (!isLocalPlayerAMember)
			{
				if (reportErrors)
				{
                    SingletonManager.Get<RequesterPanel>().Display("%Error_LobbyJoinFail_SaveMPGame", null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
				}
				return false;
			}
			return true;
		}

		// Any lobby type not handled by the switch falls through to true.
		if (checkLobbyType)
		{
			switch(this.LobbyType)
			{
			case LobbyType.Private:
                if (reportErrors)
                {
                    SingletonManager.Get<RequesterPanel>().Display("%Error_LobbyJoinFail_PrivateGame", null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
                }
                return false;
			case LobbyType.Friends:
				// A friends-only lobby is joinable only when the platform reports its host as a
				// friend of the local user.
				SteamID steamID = new SteamID(this.HostID);
				EFriendRelationship friendRelationship = SteamAPI.SteamFriends.GetFriendRelationship(steamID);
				if (friendRelationship != EFriendRelationship.Friend)
				{
                    if (reportErrors)
                    {
                        SingletonManager.Get<RequesterPanel>().Display("%Error_LobbyJoinFail_FriendsOnlyGame", null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
                    }
					return false;
				}
				break;
			}
		}
		return true;
	}
}
