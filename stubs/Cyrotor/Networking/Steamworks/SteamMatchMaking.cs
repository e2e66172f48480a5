// Stand-in for Steam: lobbies kept in the shared folder, a folder a lobby holding the owner's lobby data and, for each member, its member data and its chat lines; the local user's changes reach its session at once, the others' when the lobby is polled, its lobby data (its owner included) no sooner than the P2P packets its writer sent before it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Cyrotor.Interop.Steamworks
{
	public class SteamMatchMaking
	{
		private static readonly Random random = new Random();

		private readonly Dictionary<ulong, Lobby> lobbies = new Dictionary<ulong, Lobby>();
		private readonly List<ulong> lobbyList = new List<ulong>();
		private readonly Dictionary<ulong, string> memberNames = new Dictionary<ulong, string>();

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
			Lobby lobby = new Lobby(109775240917155840UL + (ulong)random.Next(1, int.MaxValue));
			lobby.Owner = SteamUser.LocalSteamID;
			lobby.Type = lobbyType;
			lobby.MaxMembers = maxMembers;
			this.Enter(lobby);
			lobby.WriteData();
			return new SteamID(lobby.ID);
		}

		public bool JoinLobby(SteamID steamIDLobby)
		{
			Lobby lobby = Lobby.Read((ulong)steamIDLobby, null, this.memberNames);
			if (lobby == null || (!lobby.Members.Contains(SteamUser.LocalSteamID) && lobby.Members.Count >= lobby.MaxMembers))
			{
				return false;
			}
			this.Enter(lobby);
			this.OnLobbyDataUpdate(lobby.ID, lobby.ID);
			return true;
		}

		public void LeaveLobby(SteamID steamIDLobby)
		{
			Lobby lobby = this.Find(steamIDLobby);
			if (lobby == null || !lobby.Joined)
			{
				return;
			}
			lobby = Lobby.Read(lobby.ID, lobby, this.memberNames) ?? lobby;
			this.lobbies[lobby.ID] = lobby;
			lobby.Joined = false;
			lobby.Members.Remove(SteamUser.LocalSteamID);
			lobby.MemberData.Remove(SteamUser.LocalSteamID);
			File.Delete(lobby.MemberFile(SteamUser.LocalSteamID));
			File.Delete(lobby.ChatFile(SteamUser.LocalSteamID));
			if (lobby.Members.Count == 0)
			{
				this.lobbies.Remove(lobby.ID);
				try
				{
					Directory.Delete(lobby.Folder, true);
				}
				catch (IOException)
				{
					// Someone is joining it: the lobby stays theirs.
				}
				return;
			}
			if (lobby.Owner == SteamUser.LocalSteamID)
			{
				lobby.Owner = lobby.Members[0];
				lobby.WriteData();
			}
			this.OnLobbyDataUpdate(lobby.ID, lobby.ID);
		}

		public int RequestLobbyList()
		{
			this.lobbyList.Clear();
			string folder = Path.Combine(SteamAPI.Folder, "lobbies");
			foreach (string path in Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0])
			{
				ulong lobbyID;
				Lobby lobby = ulong.TryParse(Path.GetFileName(path), out lobbyID) ? Lobby.Read(lobbyID, null, this.memberNames) : null;
				if (lobby == null || this.lobbies.ContainsKey(lobbyID) && this.lobbies[lobbyID].Joined)
				{
					continue;
				}
				this.lobbies[lobbyID] = lobby;
				if (lobby.Type == ELobbyType.k_ELobbyTypePublic && lobby.Members.Count > 0 && lobby.Members.Count < lobby.MaxMembers)
				{
					this.lobbyList.Add(lobbyID);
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
				lobby.WriteData();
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
			lobby.MemberData[SteamUser.LocalSteamID][key] = value;
			lobby.WriteMember();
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
			File.AppendAllText(lobby.ChatFile(SteamUser.LocalSteamID), Uri.EscapeDataString(message) + "\n");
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
				lobby.WriteData();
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
				lobby.WriteData();
			}
		}

		// The persona name of a member of a lobby seen by this user.
		internal string GetMemberName(ulong steamID)
		{
			string name;
			return this.memberNames.TryGetValue(steamID, out name) ? name : "[unknown]";
		}

		// Reads the lobbies the local user is in again and reports what the other members changed or said since.
		internal void Poll()
		{
			foreach (Lobby previous in new List<Lobby>(this.lobbies.Values))
			{
				Lobby lobby = previous.Joined ? Lobby.Read(previous.ID, previous, this.memberNames) : null;
				if (lobby == null || lobby.Due > UnityEngine.Time.frameCount)
				{
					continue;
				}
				this.lobbies[lobby.ID] = lobby;
				if (lobby.Text != previous.Text || string.Join(" ", lobby.Members) != string.Join(" ", previous.Members))
				{
					this.OnLobbyDataUpdate(lobby.ID, lobby.ID);
				}
				foreach (ulong member in lobby.Members)
				{
					string text;
					if (member != SteamUser.LocalSteamID && (!previous.MemberTexts.TryGetValue(member, out text) || text != lobby.MemberTexts[member]))
					{
						this.OnLobbyDataUpdate(lobby.ID, member);
					}
				}
				foreach (ulong member in lobby.Members)
				{
					foreach (string message in member != SteamUser.LocalSteamID ? lobby.ReadChat(member) : new List<string>())
					{
						if (this.LobbyChatMessage != null)
						{
							this.LobbyChatMessage(lobby.ID, member, message);
						}
					}
				}
			}
		}

		private void Enter(Lobby lobby)
		{
			this.lobbies[lobby.ID] = lobby;
			lobby.Joined = true;
			lobby.JoinedAt = DateTime.UtcNow.Ticks;
			if (!lobby.Members.Contains(SteamUser.LocalSteamID))
			{
				lobby.Members.Add(SteamUser.LocalSteamID);
			}
			lobby.MemberData[SteamUser.LocalSteamID] = new Dictionary<string, string>();
			lobby.WriteMember();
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

		// A lobby as last read or written. Its file: "owner type maxMembers gameServer writer frame", then a "key value" line for each lobby data; a member's file: "joinedAt processID name", then its member data. Names, keys and values are escaped.
		private class Lobby
		{
			public readonly ulong ID;
			public readonly List<ulong> Members = new List<ulong>();
			public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
			public readonly Dictionary<ulong, Dictionary<string, string>> MemberData = new Dictionary<ulong, Dictionary<string, string>>();
			public readonly Dictionary<ulong, string> MemberTexts = new Dictionary<ulong, string>();
			public readonly Dictionary<ulong, long> ChatRead = new Dictionary<ulong, long>();
			public ulong Owner;
			public ELobbyType Type;
			public int MaxMembers;
			public ulong GameServer;
			public string Text;
			public bool Joined;
			public long JoinedAt;
			// The frame from which the other members see it: as many frames after its writer's P2P packets as it was written after them.
			public int Due;

			public Lobby(ulong id)
			{
				this.ID = id;
			}

			public string Folder
			{
				get
				{
					return Path.Combine(SteamAPI.Folder, "lobbies", this.ID.ToString());
				}
			}

			// The lobby in the folder, its members those whose process still runs (a lobby owned by a member gone passes to the next); null if it is no more. Chat lines already there are not read again.
			public static Lobby Read(ulong lobbyID, Lobby previous, Dictionary<ulong, string> names)
			{
				Lobby lobby = new Lobby(lobbyID);
				lobby.Text = SteamAPI.ReadFile(Path.Combine(lobby.Folder, "lobby"));
				if (lobby.Text == null)
				{
					return null;
				}
				string[] header = Lobby.Parse(lobby.Text, lobby.Data);
				lobby.Owner = ulong.Parse(header[0]);
				lobby.Type = (ELobbyType)int.Parse(header[1]);
				lobby.MaxMembers = int.Parse(header[2]);
				lobby.GameServer = ulong.Parse(header[3]);
				int lag;
				lobby.Due = SteamAPI.Lags.TryGetValue((uint)ulong.Parse(header[4]), out lag) ? int.Parse(header[5]) + lag : 0;
				SortedList<long, ulong> members = new SortedList<long, ulong>();
				string[] paths;
				try
				{
					paths = Directory.GetFiles(lobby.Folder, "member-*");
				}
				catch (DirectoryNotFoundException)
				{
					return null;
				}
				foreach (string path in paths)
				{
					ulong member;
					string text = ulong.TryParse(Path.GetFileName(path).Substring(7), out member) ? SteamAPI.ReadFile(path) : null;
					Dictionary<string, string> data = new Dictionary<string, string>();
					string[] memberHeader = (text != null) ? Lobby.Parse(text, data) : null;
					if (memberHeader == null || !SteamAPI.IsRunning(int.Parse(memberHeader[1])))
					{
						continue;
					}
					members[long.Parse(memberHeader[0])] = member;
					names[member] = Uri.UnescapeDataString(memberHeader[2]);
					lobby.MemberData[member] = data;
					lobby.MemberTexts[member] = text;
					long read;
					lobby.ChatRead[member] = (previous != null && previous.ChatRead.TryGetValue(member, out read)) ? read : ((previous != null || !File.Exists(lobby.ChatFile(member))) ? 0L : new FileInfo(lobby.ChatFile(member)).Length);
				}
				lobby.Members.AddRange(members.Values);
				if (!lobby.Members.Contains(lobby.Owner) && lobby.Members.Count > 0)
				{
					lobby.Owner = lobby.Members[0];
				}
				if (previous != null)
				{
					lobby.Joined = previous.Joined;
					lobby.JoinedAt = previous.JoinedAt;
				}
				return lobby;
			}

			public string MemberFile(ulong member)
			{
				return Path.Combine(this.Folder, "member-" + member);
			}

			public string ChatFile(ulong member)
			{
				return Path.Combine(this.Folder, "chat-" + member);
			}

			public void WriteData()
			{
				this.Text = Lobby.Format(string.Format("{0} {1} {2} {3} {4} {5}", this.Owner, (int)this.Type, this.MaxMembers, this.GameServer, SteamUser.LocalSteamID, UnityEngine.Time.frameCount), this.Data);
				SteamAPI.WriteFile(Path.Combine(this.Folder, "lobby"), this.Text);
			}

			public void WriteMember()
			{
				string header = string.Format("{0} {1} {2}", this.JoinedAt, Environment.ProcessId, Uri.EscapeDataString(SteamFriends.LocalPersonaName));
				this.MemberTexts[SteamUser.LocalSteamID] = Lobby.Format(header, this.MemberData[SteamUser.LocalSteamID]);
				SteamAPI.WriteFile(this.MemberFile(SteamUser.LocalSteamID), this.MemberTexts[SteamUser.LocalSteamID]);
			}

			// The whole lines the member added to its chat file since the last read.
			public List<string> ReadChat(ulong member)
			{
				List<string> messages = new List<string>();
				if (!File.Exists(this.ChatFile(member)))
				{
					return messages;
				}
				byte[] bytes = File.ReadAllBytes(this.ChatFile(member));
				long read = (this.ChatRead[member] <= bytes.Length) ? this.ChatRead[member] : 0L;
				int end = Array.LastIndexOf(bytes, (byte)'\n');
				if (end >= read)
				{
					foreach (string line in Encoding.ASCII.GetString(bytes, (int)read, end - (int)read).Split('\n'))
					{
						messages.Add(Uri.UnescapeDataString(line));
					}
					this.ChatRead[member] = end + 1;
				}
				return messages;
			}

			private static string Format(string header, Dictionary<string, string> data)
			{
				StringBuilder text = new StringBuilder(header).Append('\n');
				foreach (KeyValuePair<string, string> pair in data)
				{
					text.Append(Uri.EscapeDataString(pair.Key)).Append(' ').Append(Uri.EscapeDataString(pair.Value)).Append('\n');
				}
				return text.ToString();
			}

			private static string[] Parse(string text, Dictionary<string, string> data)
			{
				string[] lines = text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
				for (int index = 1; index < lines.Length; index++)
				{
					string[] pair = lines[index].Split(' ');
					data[Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair[1]);
				}
				return lines[0].Split(' ');
			}
		}
	}
}
