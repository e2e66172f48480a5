// Stand-in for Steam: lobbies kept in memory in the process; data changes and chat reach the members at once.
using System;
using System.Collections.Generic;

namespace Cyrotor.Interop.Steamworks
{
	public class SteamMatchMaking
	{
		private static ulong nextLobbyID = 109775240917155841UL;

		private readonly Dictionary<ulong, Lobby> lobbies = new Dictionary<ulong, Lobby>();
		private readonly List<ulong> lobbyList = new List<ulong>();

		public enum ELobbyType
		{
			k_ELobbyTypePrivate,
			k_ELobbyTypePublic
		}

		public enum ELobbyDistanceFilter
		{
			Default,
			Worldwide
		}

		internal event Action<ulong, ulong> LobbyDataUpdate;

		internal event Action<ulong, ulong, string> LobbyChatMessage;

		public SteamID CreateLobby(ELobbyType lobbyType, int maxMembers)
		{
			Lobby lobby = new Lobby();
			lobby.Owner = SteamUser.LocalSteamID;
			lobby.Type = lobbyType;
			lobby.MaxMembers = maxMembers;
			lobby.Members.Add(SteamUser.LocalSteamID);
			ulong lobbyID = nextLobbyID++;
			this.lobbies.Add(lobbyID, lobby);
			return new SteamID(lobbyID);
		}

		public bool JoinLobby(SteamID steamIDLobby)
		{
			Lobby lobby = this.Find(steamIDLobby);
			if (lobby == null || lobby.Members.Count >= lobby.MaxMembers)
			{
				return false;
			}
			if (!lobby.Members.Contains(SteamUser.LocalSteamID))
			{
				lobby.Members.Add(SteamUser.LocalSteamID);
				this.OnLobbyDataUpdate((ulong)steamIDLobby, (ulong)steamIDLobby);
			}
			return true;
		}

		public void LeaveLobby(SteamID steamIDLobby)
		{
			Lobby lobby = this.Find(steamIDLobby);
			if (lobby == null || !lobby.Members.Remove(SteamUser.LocalSteamID))
			{
				return;
			}
			lobby.MemberData.Remove(SteamUser.LocalSteamID);
			if (lobby.Members.Count == 0)
			{
				this.lobbies.Remove((ulong)steamIDLobby);
				return;
			}
			lobby.Owner = lobby.Members[0];
			this.OnLobbyDataUpdate((ulong)steamIDLobby, (ulong)steamIDLobby);
		}

		public int RequestLobbyList()
		{
			this.lobbyList.Clear();
			foreach (KeyValuePair<ulong, Lobby> pair in this.lobbies)
			{
				if (pair.Value.Type == ELobbyType.k_ELobbyTypePublic && pair.Value.Members.Count < pair.Value.MaxMembers)
				{
					this.lobbyList.Add(pair.Key);
				}
			}
			return this.lobbyList.Count;
		}

		public SteamID GetLobbyByIndex(int index)
		{
			return new SteamID((index >= 0 && index < this.lobbyList.Count) ? this.lobbyList[index] : 0UL);
		}

		public string GetLobbyData(SteamID steamIDLobby, string key)
		{
			Lobby lobby = this.Find(steamIDLobby);
			string value;
			return (lobby != null && lobby.Data.TryGetValue(key, out value)) ? value : string.Empty;
		}

		public void SetLobbyData(SteamID steamIDLobby, string key, string value)
		{
			Lobby lobby = this.Find(steamIDLobby);
			if (lobby != null && lobby.Owner == SteamUser.LocalSteamID)
			{
				lobby.Data[key] = value;
				this.OnLobbyDataUpdate((ulong)steamIDLobby, (ulong)steamIDLobby);
			}
		}

		public string GetLobbyMemberData(SteamID steamIDLobby, SteamID steamIDUser, string key)
		{
			Lobby lobby = this.Find(steamIDLobby);
			Dictionary<string, string> data;
			string value;
			if (lobby != null && lobby.MemberData.TryGetValue((ulong)steamIDUser, out data) && data.TryGetValue(key, out value))
			{
				return value;
			}
			return string.Empty;
		}

		public void SetLobbyMemberData(SteamID steamIDLobby, string key, string value)
		{
			Lobby lobby = this.Find(steamIDLobby);
			if (lobby == null || !lobby.Members.Contains(SteamUser.LocalSteamID))
			{
				return;
			}
			Dictionary<string, string> data;
			if (!lobby.MemberData.TryGetValue(SteamUser.LocalSteamID, out data))
			{
				data = new Dictionary<string, string>();
				lobby.MemberData.Add(SteamUser.LocalSteamID, data);
			}
			data[key] = value;
			this.OnLobbyDataUpdate((ulong)steamIDLobby, SteamUser.LocalSteamID);
		}

		public SteamID GetLobbyOwner(SteamID steamIDLobby)
		{
			Lobby lobby = this.Find(steamIDLobby);
			return new SteamID((lobby != null) ? lobby.Owner : 0UL);
		}

		public int GetNumLobbyMembers(SteamID steamIDLobby)
		{
			Lobby lobby = this.Find(steamIDLobby);
			return (lobby != null) ? lobby.Members.Count : 0;
		}

		public SteamID GetLobbyMemberByIndex(SteamID steamIDLobby, int index)
		{
			return new SteamID(this.Find(steamIDLobby).Members[index]);
		}

		public int GetLobbyMemberLimit(SteamID steamIDLobby)
		{
			Lobby lobby = this.Find(steamIDLobby);
			return (lobby != null) ? lobby.MaxMembers : 0;
		}

		public bool SendLobbyChatMsg(SteamID steamIDLobby, string message)
		{
			Lobby lobby = this.Find(steamIDLobby);
			if (lobby == null || !lobby.Members.Contains(SteamUser.LocalSteamID))
			{
				return false;
			}
			if (this.LobbyChatMessage != null)
			{
				this.LobbyChatMessage((ulong)steamIDLobby, SteamUser.LocalSteamID, message);
			}
			return true;
		}

		public void SetLobbyGameServer(SteamID steamIDLobby, uint gameServerIP, ushort gameServerPort, SteamID steamIDGameServer)
		{
			Lobby lobby = this.Find(steamIDLobby);
			if (lobby != null && lobby.Owner == SteamUser.LocalSteamID)
			{
				lobby.GameServer = (ulong)steamIDGameServer;
				this.OnLobbyDataUpdate((ulong)steamIDLobby, (ulong)steamIDLobby);
			}
		}

		public SteamID GetLobbyGameServer(SteamID steamIDLobby)
		{
			Lobby lobby = this.Find(steamIDLobby);
			return new SteamID((lobby != null) ? lobby.GameServer : 0UL);
		}

		public void SetLobbyType(SteamID steamIDLobby, ELobbyType lobbyType)
		{
			Lobby lobby = this.Find(steamIDLobby);
			if (lobby != null && lobby.Owner == SteamUser.LocalSteamID)
			{
				lobby.Type = lobbyType;
			}
		}

		private Lobby Find(SteamID steamIDLobby)
		{
			Lobby lobby;
			return (steamIDLobby != null && this.lobbies.TryGetValue((ulong)steamIDLobby, out lobby)) ? lobby : null;
		}

		private void OnLobbyDataUpdate(ulong lobbyID, ulong memberID)
		{
			if (this.LobbyDataUpdate != null)
			{
				this.LobbyDataUpdate(lobbyID, memberID);
			}
		}

		private class Lobby
		{
			public readonly List<ulong> Members = new List<ulong>();
			public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
			public readonly Dictionary<ulong, Dictionary<string, string>> MemberData = new Dictionary<ulong, Dictionary<string, string>>();
			public ulong Owner;
			public ELobbyType Type;
			public int MaxMembers;
			public ulong GameServer;
		}
	}
}
