// Stand-in for Steam: the local user, whose id comes from its user folder, its persona and the other players' names, its auth tickets, its DLC (never owned), its stats and leaderboards in memory.
using System;
using System.Collections.Generic;
using System.IO;

namespace Cyrotor.Interop.Steamworks
{
	public enum EFriendRelationship
	{
		None,
		Friend
	}

	public enum ELeaderboardUploadScoreMethod
	{
		None
	}

	public class SteamUser
	{
		// Each user folder is a Steam account of its own: its account number is taken from the folder's full path (FNV-1a).
		internal static readonly uint AccountID = SteamUser.Hash(Path.GetFullPath(Cyrotor.Unity.Framework.Application.UserDirectory));

		public static readonly ulong LocalSteamID = 76561197960265728UL + AccountID;

		// Until Steam is initialised the local user has no Steam ID: the invalid one the game takes for the local player then.
		public SteamID SteamID
		{
			get
			{
				return new SteamID(SteamAPI.SteamUtils != null ? LocalSteamID : ulong.MaxValue);
			}
		}

		// The ticket names the user it was issued to; the game server checks it against the sender.
		public byte[] GetAuthSessionTicket()
		{
			return BitConverter.GetBytes(LocalSteamID);
		}

		private static uint Hash(string text)
		{
			uint hash = 2166136261U;
			foreach (char character in text)
			{
				hash = (hash ^ character) * 16777619U;
			}
			return hash;
		}
	}

	public class SteamFriends
	{
		public const string LocalPersonaName = "Player";

		private readonly Dictionary<string, string> richPresence = new Dictionary<string, string>();

		public EFriendRelationship GetFriendRelationship(SteamID steamID)
		{
			return EFriendRelationship.None;
		}

		public string GetFriendPersonaName(SteamID steamID)
		{
			return ((ulong)steamID == SteamUser.LocalSteamID) ? LocalPersonaName : SteamAPI.SteamMatchMaking.GetMemberName((ulong)steamID);
		}

		public void SetRichPresence(string key, string value)
		{
			this.richPresence[key] = value;
		}
	}

	public class SteamApps
	{
		public bool BIsSubscribedApp(uint appID)
		{
			return false;
		}

		public bool BIsDlcInstalled(uint appID)
		{
			return false;
		}
	}

	public class SteamUserStats
	{
		private readonly List<string> leaderboards = new List<string>();
		private readonly Dictionary<ulong, int> bestScores = new Dictionary<ulong, int>();
		private ulong lastCall;

		public ulong FindLeaderboard(string name)
		{
			if (!this.leaderboards.Contains(name))
			{
				this.leaderboards.Add(name);
			}
			return (ulong)(this.leaderboards.IndexOf(name) + 1);
		}

		public ulong UploadLeaderboardScore(ulong leaderboard, ELeaderboardUploadScoreMethod method, int score, ref int scoreDetails, int scoreDetailsCount)
		{
			int best;
			if (!this.bestScores.TryGetValue(leaderboard, out best) || score > best)
			{
				this.bestScores[leaderboard] = score;
			}
			return ++this.lastCall;
		}
	}
}
