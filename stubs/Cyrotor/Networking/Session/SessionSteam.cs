// Replacement for the framework's Steam session: the session's lobby, its lobby and member data, its slots and its chat.
using System;
using System.Globalization;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Session
{
	public abstract class SessionSteam : Session
	{
		protected SessionSteam()
		{
			this.UserID = (ulong)SteamAPI.SteamUser.SteamID;
		}

		public event EventHandler<LobbyDataChangeEventArgs> LobbyDataChange;

		public event EventHandler<LobbyMemberDataChangeEventArgs> LobbyMemberDataChange;

		public event EventHandler<LobbyChatMessageEventArgs> LobbyChatMessage;

		public SteamID SteamIDLobby { get; private set; }

		private static SteamMatchMaking MatchMaking
		{
			get
			{
				return SteamAPI.SteamMatchMaking;
			}
		}

		public override void Open(SessionMode sessionMode, int maxPlayerCount)
		{
			this.SessionMode = sessionMode;
			this.IsAborted = false;
			this.IsHosting = true;
			this.SteamIDLobby = MatchMaking.CreateLobby((sessionMode == SessionMode.Single) ? SteamMatchMaking.ELobbyType.k_ELobbyTypePrivate : SteamMatchMaking.ELobbyType.k_ELobbyTypePublic, maxPlayerCount);
			MatchMaking.LobbyDataUpdate += this.MatchMaking_LobbyDataUpdate;
			MatchMaking.LobbyChatMessage += this.MatchMaking_LobbyChatMessage;
			this.AssignSlots();
			this.PostStateChange(typeof(SessionState_Opened));
		}

		public override ulong[] GetActiveLobbyMembers()
		{
			ulong[] members = new ulong[MatchMaking.GetNumLobbyMembers(this.SteamIDLobby)];
			for (int index = 0; index < members.Length; index++)
			{
				members[index] = (ulong)MatchMaking.GetLobbyMemberByIndex(this.SteamIDLobby, index);
			}
			return members;
		}

		public override string GetPlayerIdFromSlotIndex(int slotIndex)
		{
			foreach (ulong member in this.GetActiveLobbyMembers())
			{
				if (this.GetLobbyDataString(string.Format(LOBBYDATA_SLOT_INDEX_BY_PLAYER_ID, member)) == slotIndex.ToString())
				{
					return member.ToString();
				}
			}
			return null;
		}

		public object GetLobbyDataObject(string key)
		{
			string value = this.GetLobbyDataString(key);
			return string.IsNullOrEmpty(value) ? null : value;
		}

		public string GetLobbyDataString(string key)
		{
			return MatchMaking.GetLobbyData(this.SteamIDLobby, key);
		}

		public void SetLobbyData(string key, string value)
		{
			MatchMaking.SetLobbyData(this.SteamIDLobby, key, value);
		}

		public T GetLobbyMemberData<T>(ulong playerId, string key)
		{
			string value = MatchMaking.GetLobbyMemberData(this.SteamIDLobby, new SteamID(playerId), key);
			if (string.IsNullOrEmpty(value))
			{
				return default(T);
			}
			if (typeof(T).IsEnum)
			{
				return (T)Enum.Parse(typeof(T), value);
			}
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		public void SetLobbyMemberData(string key, object value)
		{
			MatchMaking.SetLobbyMemberData(this.SteamIDLobby, key, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		public ulong GetOwnerId()
		{
			return (ulong)MatchMaking.GetLobbyOwner(this.SteamIDLobby);
		}

		public string GetPlayerName(ulong playerId)
		{
			return SteamAPI.SteamFriends.GetFriendPersonaName(new SteamID(playerId));
		}

		public bool IsServerIdValid()
		{
			return this.ServerId != null && this.ServerId.IsValid;
		}

		public void SendLobbyChatMessage(string message)
		{
			MatchMaking.SendLobbyChatMsg(this.SteamIDLobby, message);
		}

		public void SendLocalChatMessage(string message)
		{
			this.OnLobbyChatMessage(new LobbyChatMessageEventArgs(message, null));
		}

		protected internal override void Close()
		{
			MatchMaking.LobbyDataUpdate -= this.MatchMaking_LobbyDataUpdate;
			MatchMaking.LobbyChatMessage -= this.MatchMaking_LobbyChatMessage;
			MatchMaking.LeaveLobby(this.SteamIDLobby);
			base.Close();
		}

		private void AssignSlots()
		{
			if (!this.IsHosting)
			{
				return;
			}
			foreach (ulong member in this.GetActiveLobbyMembers())
			{
				if (this.GetLobbyDataObject(string.Format(LOBBYDATA_SLOT_INDEX_BY_PLAYER_ID, member)) != null)
				{
					continue;
				}
				int slotIndex = 0;
				while (this.GetPlayerIdFromSlotIndex(slotIndex) != null)
				{
					slotIndex++;
				}
				this.SetLobbyData(string.Format(LOBBYDATA_SLOT_INDEX_BY_PLAYER_ID, member), slotIndex.ToString());
			}
		}

		private void OnLobbyChatMessage(LobbyChatMessageEventArgs e)
		{
			if (this.LobbyChatMessage != null)
			{
				this.LobbyChatMessage(this, e);
			}
		}

		private void MatchMaking_LobbyDataUpdate(ulong lobbyID, ulong memberID)
		{
			if (this.SteamIDLobby == null || lobbyID != (ulong)this.SteamIDLobby)
			{
				return;
			}
			if (memberID != lobbyID)
			{
				if (this.LobbyMemberDataChange != null)
				{
					this.LobbyMemberDataChange(this, new LobbyMemberDataChangeEventArgs(memberID));
				}
				this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.LobbyMemberDataChange, this));
				return;
			}
			this.ServerId = MatchMaking.GetLobbyGameServer(this.SteamIDLobby);
			this.AssignSlots();
			if (this.LobbyDataChange != null)
			{
				this.LobbyDataChange(this, new LobbyDataChangeEventArgs());
			}
		}

		private void MatchMaking_LobbyChatMessage(ulong lobbyID, ulong userID, string message)
		{
			if (this.SteamIDLobby != null && lobbyID == (ulong)this.SteamIDLobby)
			{
				this.OnLobbyChatMessage(new LobbyChatMessageEventArgs(message, new SteamID(userID)));
			}
		}
	}
}
