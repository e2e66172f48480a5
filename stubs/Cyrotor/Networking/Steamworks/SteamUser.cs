// Stand-in for Steam: the one local user, its persona, its DLC (never owned), its stats and leaderboards in memory.
using System.Collections.Generic;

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
		public const ulong LocalSteamID = 76561197960265729UL;

		public SteamUser()
		{
			this.SteamID = new SteamID(LocalSteamID);
		}

		public SteamID SteamID { get; private set; }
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
			return ((ulong)steamID == SteamUser.LocalSteamID) ? LocalPersonaName : "[unknown]";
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
