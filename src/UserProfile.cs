/*
 * Keeps one static in-memory profile for the current application user and persists it to a file in
 * the user directory. Reading or writing Data loads the profile lazily and reloads it when
 * Application.UserUniqueID changes. Load falls back to a fresh profile when the user is unsigned,
 * the file is missing or it fails to read. It then brings hero stats in line with the hero
 * database and game config, and saves. GetSelectableHeroes filters that data for hero choice, and
 * AddHighScore records finished runs in capped score lists and uploads the score to a Steam
 * leaderboard.
 */
using Cyrotor;
using Cyrotor.Interop;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class UserProfile
{
	private static readonly string FileName = "UserProfile.pfl";

	private static readonly short OLD_MinSerial = 15;

	public static readonly short MinSerial = 15;

	/// <summary>
	/// Cap on entries kept in each of the solo and multiplayer high score lists.
	/// </summary>
	private static readonly int HighScoreMaxCount = 10;

	/// <summary>
	/// Cached profile; isLoaded and currentUserID record which user it was loaded for, so
	/// AssertIsLoaded can reload it when the user changes.
	/// </summary>
	private static UserProfileData data;

	private static bool isLoaded;

	private static ulong currentUserID;

	/// <summary>
	/// Set by AddHighScore when a run enters a list; nothing in this class resets it.
	/// </summary>
	public static bool CurrentGameIsNewHighscore
	{
		get;
		set;
	}

	public static UserProfileData Data
	{
		get
		{
			AssertIsLoaded();
			return data;
		}
		set
		{
			AssertIsLoaded();
			data = value;
		}
	}

	/// <summary>
	/// Selects heroes whose hidden flag equals hiddenHeroesOnly, so false returns only visible
	/// heroes, not all of them. For each hero the matching stats entry is found by name. Community
	/// event heroes pass only while their event is active or once they are unlocked, heroes missing
	/// from the profile are logged and skipped, and DLC availability is checked last. Results
	/// follow the hero database order.
	/// </summary>
	public static HeroGameStatsData[] GetSelectableHeroes(bool hiddenHeroesOnly = false)
	{
		DLCController dlcController = SingletonManager.Get<DLCController>(true);
		HeroConfig[] heroConfigs = Databases.GetDatabase<HeroConfig>(false).GetValues();
		List<HeroGameStatsData> selectableHeroes = new List<HeroGameStatsData>();
		for (int i = 0; i < heroConfigs.Length; i++)
		{
			HeroConfig heroConfig = heroConfigs[i];
			if (hiddenHeroesOnly == heroConfig.IsHidden())
			{
				HeroGameStatsData heroGameStatsData = default(HeroGameStatsData);
				for (int j = 0; j < Data.HeroesGameStats.Count; j++)
				{
					if (Data.HeroesGameStats[j].ConfigName == heroConfig.Name)
					{
						heroGameStatsData = Data.HeroesGameStats[j];
						break;
					}
				}
				if (!heroConfig.IsCommunityEventHero() || heroConfig.IsCommunityEventActive() || heroGameStatsData.Status == HeroStatus.Unlocked)
				{
					// An entry with no name means the loop above found no stats for this hero and
					// left the default value.
					if (string.IsNullOrEmpty((string)heroGameStatsData.ConfigName))
					{
						Diagnostics.LogError("UserProfile.GetAvailableHeroes: unable to find {0} hero in user profile stats!", new object[]
						{
							heroConfig.Name
						});
					}
					else if (dlcController.IsObjectAvailable(DLCObjectType.Hero, heroConfig.Name))
					{
						selectableHeroes.Add(heroGameStatsData);
					}
				}
			}
		}
		return selectableHeroes.ToArray();
	}

	/// <summary>
	/// Does nothing at all when HashManager reports a differing hash. Reads the data field directly
	/// rather than Data, so the profile must already be loaded.
	/// </summary>
	public static void AddHighScore(bool victory, bool solo)
	{
		if (!HashManager.IsHashDifferent)
		{
			Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
			int score = GenericUtilities.RoundHalfAwayFromZeroToInt(dungeon.GetScore());
			List<HighscoreData> highscores = (!solo) ? data.HighscoresMP : data.HighscoresSP;
			// A run qualifies while the list holds fewer than HighScoreMaxCount entries, or when
			// it strictly beats the lowest stored score: with a full list whose lowest is 500, a
			// score of 500 is rejected and 501 is accepted.
			if (highscores.Count < HighScoreMaxCount || highscores.OrderBy((HighscoreData h) => h.Score).ToArray()[0].Score < score)
			{
				HighscoreData highscore = new HighscoreData
				{
					Victory = victory,
					Floor = dungeon.Level,
					Score = score,
					ShipName = dungeon.ShipConfig.Name,
					Difficulty = dungeon.Difficulty
				};
				// Collects up to four hero names: local active heroes first, remote ones only in
				// multiplayer, then dead heroes from the last added backwards. Duplicates are
				// skipped only for dead heroes.
				List<StaticString> heroesUsed = new List<StaticString>();
				for (int i = 0; i < Hero.LocalPlayerActiveRecruitedHeroes.Count && heroesUsed.Count < 4; i++)
				{
					heroesUsed.Add(Hero.LocalPlayerActiveRecruitedHeroes[i].Config.Name);
				}
				if (!solo)
				{
					for (int j = 0; j < Hero.RemotePlayersActiveRecruitedHeroes.Count && heroesUsed.Count < 4; j++)
					{
						heroesUsed.Add(Hero.RemotePlayersActiveRecruitedHeroes[j].Config.Name);
					}
				}
				for (int index = Hero.DeadHeroes.Count - 1; index >= 0 && heroesUsed.Count < 4; index--)
				{
					if (!heroesUsed.Contains(Hero.DeadHeroes[index].Config.Name))
					{
						heroesUsed.Add(Hero.DeadHeroes[index].Config.Name);
					}
				}
				highscore.HeroesUsed = heroesUsed.ToArray();
				highscore.Time = GenericUtilities.GetSystemTimestamp();
				SingletonManager.Get<HighscoresPanel>(true).LatestHighscoreTime = highscore.Time;
				highscores.Add(highscore);
				Diagnostics.Log("New high score: " + score);
				// The list is sorted in descending order only when it overflows, then trimmed to
				// HighScoreMaxCount, which drops the lowest score; a list below the cap keeps its
				// insertion order.
				if (highscores.Count > HighScoreMaxCount)
				{
					highscores.Sort((HighscoreData x, HighscoreData y) => y.Score.CompareTo(x.Score));
					highscores.RemoveRange(HighScoreMaxCount, highscores.Count - HighScoreMaxCount);
				}
				dungeon.EnqueueNotification("%Notification_NewHighScore", null, null, false, null);
				CurrentGameIsNewHighscore = true;
			}
			// The leaderboard upload runs for every call that passed the hash check, whether or
			// not the score entered the local list; any exception is logged and does not escape
			// AddHighScore.
			try
			{
				Diagnostics.Log("score={0}", new object[]
				{
					score
				});
				ulong leaderboardID = SteamAPI.SteamUserStats.FindLeaderboard("BEST_SCORE");
				Diagnostics.Log("leaderboard={0}", new object[]
				{
					leaderboardID
				});
				int scoreDetails = 0;
				ulong uploadCall = SteamAPI.SteamUserStats.UploadLeaderboardScore(leaderboardID, ELeaderboardUploadScoreMethod.None, score, ref scoreDetails, 0);
				Diagnostics.Log("upload={0}", new object[]
				{
					uploadCall
				});
			}
			catch (Exception ex)
			{
				Diagnostics.LogError("Exception raised during steam leaderboard score upload: {0}\n{1}", new object[]
				{
					ex.Message,
					ex.StackTrace
				});
			}
		}
	}

	public static string GetFilePath()
	{
		return System.IO.Path.Combine(global::Cyrotor.Unity.Framework.Application.UserDirectory, UserProfile.FileName);
	}

	public static bool UserProfileFileExists()
	{
		return System.IO.File.Exists(GetFilePath());
	}

	/// <summary>
	/// Calls Load when nothing is loaded yet or when the application's user ID differs from the one
	/// last loaded for, then records that ID.
	/// </summary>
	private static void AssertIsLoaded()
	{
		if (!isLoaded || currentUserID != global::Cyrotor.Unity.Framework.Application.UserUniqueID)
		{
			Load();
			isLoaded = true;
			currentUserID = global::Cyrotor.Unity.Framework.Application.UserUniqueID;
		}
	}

	/// <summary>
	/// Chooses between a fresh profile and the file contents, repairs hero stats, and writes the
	/// file back. An unsigned user (UserUniqueID equal to ulong.MaxValue) and a missing file both
	/// get a default profile. An unreadable file also does, and shows a reset notice when the
	/// requester panel exists.
	/// </summary>
	public static void Load()
	{
		Diagnostics.Log("Loading user profile from file for #{0} user", new object[]
		{
			global::Cyrotor.Unity.Framework.Application.UserUniqueID
		});
		bool createDefault = false;
		bool needsSave = false;
		if (global::Cyrotor.Unity.Framework.Application.UserUniqueID == 18446744073709551615UL)
		{
			Diagnostics.LogWarning("Creating default profile for unsigned user", new object[0]);
			createDefault = true;
		}
		else if (!UserProfile.UserProfileFileExists())
		{
			Diagnostics.LogWarning("Creating default profile for new user {0}", new object[]
			{
				global::Cyrotor.Unity.Framework.Application.UserUniqueID
			});
			createDefault = true;
		}
		else
		{
			bool isOldSerial;
			if (!DataFileManager.TryGetDataFromFile<UserProfileData>(UserProfile.GetFilePath(), UserProfile.MinSerial, UserProfile.OLD_MinSerial, out data, out isOldSerial))
			{
				Diagnostics.LogWarning("Invalid profile: reseting to default profile for user {0}", new object[]
				{
					global::Cyrotor.Unity.Framework.Application.UserUniqueID
				});
				createDefault = true;
				RequesterPanel requesterPanel = SingletonManager.Get<RequesterPanel>(true);
				if (requesterPanel != null)
				{
					requesterPanel.Display("%UserProfileResetMessage", null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
				}
			}
		}
		if (createDefault)
		{
			data = new UserProfileData();
		}
		// Set unconditionally, so every Load ends with SaveToFile even when nothing changed.
		needsSave = true;
		HeroConfig[] heroConfigs = Databases.GetDatabase<HeroConfig>(false).GetValues();
		// Every hero in the database gets an entry; a missing one is added with only its name set
		// and its other fields at their defaults.
		foreach (HeroConfig heroConfig in heroConfigs)
		{
			int index = data.HeroesGameStats.FindIndex((HeroGameStatsData h) => h.ConfigName == heroConfig.Name);
			if (index < 0)
			{
				Diagnostics.Log("{0} not found in profile: adding it as Unknown", new object[]
				{
					heroConfig.Name
				});
				HeroGameStatsData heroStats = default(HeroGameStatsData);
				heroStats.ConfigName = heroConfig.Name;
				data.HeroesGameStats.Add(heroStats);
				needsSave = true;
			}
		}
		GameConfig gameConfig = GameConfig.GetGameConfig();
		// Heroes listed as initially unlocked are forced to Unlocked: the entry is copied out,
		// changed and stored back at its index. A listed name with no entry is logged as an error
		// and skipped.
		foreach (string heroName in gameConfig.InitUnlockedHeroes)
		{
			int index = data.HeroesGameStats.FindIndex((HeroGameStatsData h) => h.ConfigName == (StaticString)heroName);
			if (index >= 0)
			{
				HeroGameStatsData heroGameStatsData = data.HeroesGameStats[index];
				if (heroGameStatsData.Status != HeroStatus.Unlocked)
				{
					Diagnostics.Log("Forcing " + heroName + "'s status to Unlocked!", new object[0]);
					heroGameStatsData.Status = HeroStatus.Unlocked;
					data.HeroesGameStats[index] = heroGameStatsData;
					needsSave = true;
				}
			}
			else
			{
				Diagnostics.LogError(heroName + " not found in game stats!", new object[0]);
			}
		}
		if (needsSave)
		{
			UserProfile.SaveToFile();
		}
	}

	/// <summary>
	/// Writes the cached data field as it stands, without loading first.
	/// </summary>
	public static void SaveToFile()
	{
		Diagnostics.Log("Saving user profile to file", new object[0]);
		DataFileManager.WriteDataToFile<UserProfileData>(GetFilePath(), data, true);
	}
}
