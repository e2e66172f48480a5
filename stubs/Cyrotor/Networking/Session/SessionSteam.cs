// Replacement for the framework's Steam session: the session's lobby (hosted or joined), its lobby and member data, its slots, its kicks and its chat.
using System;
using System.Collections.Generic;
using System.Globalization;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Session
{
	public abstract class SessionSteam : Session
	{
		private readonly List<ulong> slottedMembers = new List<ulong>();

		private bool joining;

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
			Diagnostics.Log("[Session] Created the lobby {0}.", this.SteamIDLobby);
			MatchMaking.LobbyDataUpdate += this.MatchMaking_LobbyDataUpdate;
			MatchMaking.LobbyChatMessage += this.MatchMaking_LobbyChatMessage;
			this.AssignSlots();
			this.PostStateChange(typeof(SessionState_Opened));
		}

		// Joins another host's lobby; the session opens once the host has given the local user a slot.
		public bool Join(SessionMode sessionMode, ulong lobbyID)
		{
			this.SessionMode = sessionMode;
			this.IsAborted = false;
			this.IsHosting = false;
			if (!MatchMaking.JoinLobby(new SteamID(lobbyID)))
			{
				return false;
			}
			this.SteamIDLobby = new SteamID(lobbyID);
			Diagnostics.Log("[Session] Joined the lobby {0} of {1}.", lobbyID, this.GetOwnerId());
			this.joining = true;
			MatchMaking.LobbyDataUpdate += this.MatchMaking_LobbyDataUpdate;
			MatchMaking.LobbyChatMessage += this.MatchMaking_LobbyChatMessage;
			this.MatchMaking_LobbyDataUpdate(lobbyID, lobbyID);
			return true;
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
			ulong[] members = this.GetActiveLobbyMembers();
			// A member gone frees its slot, and a kick from that slot is done with.
			foreach (ulong member in this.slottedMembers.ToArray())
			{
				if (Array.IndexOf(members, member) < 0)
				{
					string slotKey = string.Format(LOBBYDATA_SLOT_INDEX_BY_PLAYER_ID, member);
					this.slottedMembers.Remove(member);
					this.SetLobbyData(string.Format(LOBBYDATA_KICK_BY_SLOT_INDEX, this.GetLobbyDataString(slotKey)), string.Empty);
					this.SetLobbyData(slotKey, string.Empty);
				}
			}
			foreach (ulong member in members)
			{
				if (this.GetLobbyDataObject(string.Format(LOBBYDATA_SLOT_INDEX_BY_PLAYER_ID, member)) != null)
				{
					continue;
				}
				this.slottedMembers.Add(member);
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
			string slotIndex = this.GetLobbyDataString(string.Format(LOBBYDATA_SLOT_INDEX_BY_PLAYER_ID, this.UserID));
			if (!this.IsHosting && this.GetLobbyDataObject(string.Format(LOBBYDATA_KICK_BY_SLOT_INDEX, slotIndex)) != null)
			{
				// The host has kicked the local user: it leaves the lobby and the session is aborted.
				Diagnostics.Log("[Session] Kicked from the lobby {0} ({1}).", this.SteamIDLobby, this.GetLobbyDataString(string.Format(LOBBYDATA_KICK_BY_SLOT_INDEX, slotIndex)));
				this.IsAborted = true;
				this.Close();
				this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Aborted, this));
				return;
			}
			if (this.joining && !string.IsNullOrEmpty(slotIndex))
			{
				this.joining = false;
				this.PostStateChange(typeof(SessionState_Opened));
			}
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
