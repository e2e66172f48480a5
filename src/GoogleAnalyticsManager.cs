/*
 * Reports gameplay events to Google Universal Analytics as event hits, each grouped under a
 * category string. Every public send method first checks that the analytics singleton exists and
 * that IsAnalyticsEnabled passes. It then begins and sends a pageview hit, followed by a series of
 * SendEventHit calls, and catches and logs any exception so that an analytics failure does not
 * reach the caller. RegisterBuiltModule counts module builds in a shared dictionary;
 * SendEndLevelMetrics reports those counts and clears them, and SendGameMetrics also clears them.
 * Two flags record whether the unlock and misc reports went out, and only SendMiscAnalytics uses
 * its flag to skip a repeat.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsManager : Analytics
{
	/// <summary>
	/// When true, IsAnalyticsEnabled returns false in the DEV and QA environments, so those builds
	/// send nothing.
	/// </summary>
	public bool OnlyInPublicEnv;

	/// <summary>
	/// Build counts per module name since the last clear. RegisterBuiltModule fills it,
	/// SendEndLevelMetrics reports and empties it, and SendGameMetrics empties it. It stays null if
	/// Awake throws before creating it.
	/// </summary>
	private Dictionary<StaticString, int> modulesBuiltThisFloor;

	public GoogleAnalyticsManager()
	{
	}

	/// <summary>
	/// Set once SendUnlockAnalytics has sent its events. Nothing here reads it, so calling that
	/// method again sends the report again.
	/// </summary>
	public bool SentUnlockAnalytics { get; private set; }

	/// <summary>
	/// SendMiscAnalytics skips its work once this is true, so the misc report goes out at most once
	/// per instance.
	/// </summary>
	public bool SentMiscAnalytics { get; private set; }

	protected override void Awake()
	{
		try
		{
			base.Awake();
			// The version reported to the library joins the environment name and the application
			// version with a space. For example, environment DEV gives "DEV " followed by the
			// version text.
			GoogleUniversalAnalytics.Instance.setApplicationVersion(string.Format("{0} {1}", DungeonsApplication.Environment.ToString(), Cyrotor.Unity.Framework.Application.Version.ToString()));
			base.appVersion = Cyrotor.Unity.Framework.Application.Version.ToString();
			// The dictionary is created only after the library calls above succeed. If one of them
			// throws, it stays null, which is why RegisterBuiltModule checks it.
			this.modulesBuiltThisFloor = new Dictionary<StaticString, int>();
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// Reads the next dungeon's generation parameters (ship, difficulty, selected heroes) and the
	/// current active heroes. It also clears the module counts, so any builds not yet reported are
	/// dropped when this runs.
	/// </summary>
	public void SendGameMetrics(string category)
	{
		try
		{
			if (GoogleUniversalAnalytics.Instance != null && this.IsAnalyticsEnabled())
			{
				GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.PAGEVIEW);
				GoogleUniversalAnalytics.Instance.sendHit();
				GoogleUniversalAnalytics.Instance.SendEventHit(category, "Ship", Dungeon.NextDungeonGenerationParams.ShipName, -1);
				// The difficulty is sent twice in one event: as the label, and cast to an integer
				// as the event value.
				GoogleUniversalAnalytics.Instance.SendEventHit(category, "Difficulty", Dungeon.NextDungeonGenerationParams.GameDifficulty, (int)Dungeon.NextDungeonGenerationParams.GameDifficulty);
				GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
				// A missing network manager counts as singleplayer. The player count is only sent
				// in multiplayer, which also ensures gameNetworkManager is non-null where it is
				// used.
				bool isMultiplayer = gameNetworkManager != null && gameNetworkManager.IsMultiplayerSession();
				GoogleUniversalAnalytics.Instance.SendEventHit(category, "Type", (!isMultiplayer) ? "Singleplayer" : "Multiplayer", -1);
				if (isMultiplayer)
				{
					GoogleUniversalAnalytics.Instance.SendEventHit(category, "Player Count", gameNetworkManager.GetPlayerCount(), -1);
				}
				if (Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes != null)
				{
					// Caps the loop at the smaller of the array length and the configured initial
					// hero count. For example, 4 selected heroes with a configured count of 2
					// reports only the first two.
					int selectedHeroCount = Mathf.Min(Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes.Length, (int)GameConfig.GetGameConfig().PlayerInitHeroCount.GetValue(null));
					for (int i = 0; i < selectedHeroCount; i++)
					{
						GoogleUniversalAnalytics.Instance.SendEventHit(category, "Hero selected", Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes[i], -1);
					}
				}
				foreach (Hero hero in Hero.LocalPlayerActiveRecruitedHeroes)
				{
					GoogleUniversalAnalytics.Instance.SendEventHit(category, "Hero active", hero.Config.Name, -1);
				}
				this.modulesBuiltThisFloor.Clear();
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
		}
	}

	public void SendNewUserMetrics(bool newUser)
	{
		try
		{
			if (GoogleUniversalAnalytics.Instance != null && this.IsAnalyticsEnabled())
			{
				GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.PAGEVIEW);
				GoogleUniversalAnalytics.Instance.sendHit();
				GoogleUniversalAnalytics.Instance.SendEventHit("New Game", "First game ever", newUser, -1);
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// Returns true only when the library instance exists, the library is not disabled, and either
	/// OnlyInPublicEnv is false or the environment is neither DEV nor QA. For example,
	/// OnlyInPublicEnv set to true in QA gives false. Any exception also gives false.
	/// </summary>
	private bool IsAnalyticsEnabled()
	{
		bool result;
		try
		{
			result = (GoogleUniversalAnalytics.Instance != null && !GoogleUniversalAnalytics.Instance.analyticsDisabled && (!this.OnlyInPublicEnv || (DungeonsApplication.Environment != BuildEnvironment.DEV && DungeonsApplication.Environment != BuildEnvironment.QA)));
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Sends the SendGameMetrics events under the same category first, which also clears the module
	/// counts. It then opens a second pageview for the end-of-run statistics.
	/// </summary>
	public void SendGameOverMetrics(string category)
	{
		try
		{
			if (GoogleUniversalAnalytics.Instance != null && this.IsAnalyticsEnabled())
			{
				this.SendGameMetrics(category);
				Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
				GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.PAGEVIEW);
				GoogleUniversalAnalytics.Instance.sendHit();
				GoogleUniversalAnalytics.Instance.SendEventHit(category, "Score", GenericUtilities.RoundHalfAwayFromZeroToInt(dungeon.GetScore()), -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(category, "Active Hero Count", Hero.LocalPlayerActiveRecruitedHeroes.Count, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(category, "Dead Hero Count", Hero.DeadHeroes.Count, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(category, "Floor", dungeon.Level, -1);
				// Sends true when the dungeon's crystal state is Unplugged, otherwise false.
				GoogleUniversalAnalytics.Instance.SendEventHit(category, "Crystal Phase", dungeon.CurrentCrystalState == CrystalState.Unplugged, -1);
				// The maximum level is only reported when at least one hero is active. Because the
				// search starts at 0, levels of 3, 5 and 2 report 5, while levels that are all 0
				// or below report 0.
				if (Hero.LocalPlayerActiveRecruitedHeroes.Count > 0)
				{
					int maxHeroLevel = 0;
					for (int i = 0; i < Hero.LocalPlayerActiveRecruitedHeroes.Count; i++)
					{
						if (Hero.LocalPlayerActiveRecruitedHeroes[i].Level > maxHeroLevel)
						{
							maxHeroLevel = Hero.LocalPlayerActiveRecruitedHeroes[i].Level;
						}
					}
					GoogleUniversalAnalytics.Instance.SendEventHit(category, "Max Active Hero Level", maxHeroLevel, -1);
				}
				if (dungeon != null)
				{
					// If the stocks are floating-point, Convert.ToInt32 rounds to the nearest
					// integer with ties to even. For example, 2.5 becomes 2 and 3.5 becomes 4.
					GoogleUniversalAnalytics.Instance.SendEventHit(category, "Food", Convert.ToInt32(Player.LocalPlayer.FoodStock), -1);
					GoogleUniversalAnalytics.Instance.SendEventHit(category, "Industry", Convert.ToInt32(Player.LocalPlayer.IndustryStock), -1);
					GoogleUniversalAnalytics.Instance.SendEventHit(category, "Science", Convert.ToInt32(Player.LocalPlayer.ScienceStock), -1);
					// The game time statistic is sent as the float label, with no event value.
					float gameDuration = dungeon.Statistics.GetStat(DungeonStatistics.Stat_GameTime);
					GoogleUniversalAnalytics.Instance.SendEventHit(category, "Duration", gameDuration, -1);
				}
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// Sends one event for each filled equipment slot of each active hero, skipping empty slots. It
	/// then sends the count of active heroes not in the exit room at exit time, and one event per
	/// built module. Finally it clears the counts so the next floor starts from zero.
	/// </summary>
	public void SendEndLevelMetrics()
	{
		try
		{
			if (GoogleUniversalAnalytics.Instance != null && this.IsAnalyticsEnabled())
			{
				GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.PAGEVIEW);
				string eventCategory = "End Level";
				GoogleUniversalAnalytics.Instance.sendHit();
				foreach (Hero hero in Hero.LocalPlayerActiveRecruitedHeroes)
				{
					foreach (EquipmentSlot equipmentSlot in hero.EquipmentSlots)
					{
						if (equipmentSlot.EquippedItem != null)
						{
							GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Equipped Item", equipmentSlot.EquippedItem.ItemConfig.Name, -1);
						}
					}
				}
				int abandonedHeroCount = 0;
				for (int i = 0; i < Hero.LocalPlayerActiveRecruitedHeroes.Count; i++)
				{
					if (!Hero.LocalPlayerActiveRecruitedHeroes[i].WasInExitRoomAtExitTime)
					{
						abandonedHeroCount++;
					}
				}
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Abandonned Heroes", abandonedHeroCount, -1);
				foreach (KeyValuePair<StaticString, int> keyValuePair in this.modulesBuiltThisFloor)
				{
					// The module name is the label and its build count is the value. For example,
					// building the same module three times on a floor produces one event with
					// value 3.
					GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Modules Built", keyValuePair.Key, keyValuePair.Value);
				}
				this.modulesBuiltThisFloor.Clear();
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// This is the only report that sets a screen name on its pageview before sending it. The floor
	/// the hero was recruited on is read from the hero itself.
	/// </summary>
	public void SendHeroDeathAnalytics(Hero hero)
	{
		try
		{
			if (GoogleUniversalAnalytics.Instance != null && this.IsAnalyticsEnabled())
			{
				GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.PAGEVIEW);
				GoogleUniversalAnalytics.Instance.addScreenName("Main Game Screen");
				string eventCategory = "Hero Death";
				GoogleUniversalAnalytics.Instance.sendHit();
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Name", hero.Config.Name, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Level", hero.Level, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Floor Recruited", hero.FloorRecruited, -1);
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// Sends the same five events as SendBuiltModuleAnalytics, only under a different category. The
	/// ship comes from the next generation parameters, and the floor comes from the current Dungeon
	/// singleton.
	/// </summary>
	public void SendResearchedBPAnalytics(BluePrintConfig bpConfig)
	{
		try
		{
			if (GoogleUniversalAnalytics.Instance != null && this.IsAnalyticsEnabled())
			{
				GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.PAGEVIEW);
				string eventCategory = "Researched BP";
				GoogleUniversalAnalytics.Instance.sendHit();
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "BP Name", bpConfig.Name, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Module Name", bpConfig.ModuleName, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Module Level", bpConfig.ModuleLevel, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Ship Number", Dungeon.NextDungeonGenerationParams.ShipName, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Floor Number", SingletonManager.Get<Dungeon>(true).Level, -1);
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// This only sends events and does not touch modulesBuiltThisFloor; the per-floor counting is
	/// done by RegisterBuiltModule.
	/// </summary>
	public void SendBuiltModuleAnalytics(BluePrintConfig bpConfig)
	{
		try
		{
			if (GoogleUniversalAnalytics.Instance != null && this.IsAnalyticsEnabled())
			{
				GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.PAGEVIEW);
				string eventCategory = "Built Module";
				GoogleUniversalAnalytics.Instance.sendHit();
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "BP Name", bpConfig.Name, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Module Name", bpConfig.ModuleName, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Module Level", bpConfig.ModuleLevel, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Ship Number", Dungeon.NextDungeonGenerationParams.ShipName, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Floor Number", SingletonManager.Get<Dungeon>(true).Level, -1);
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// The ship and hero counts come from the caller, while the picture and backstory counts are
	/// read here. The flag is set only after every event is sent, so if one call throws, the flag
	/// stays false.
	/// </summary>
	public void SendUnlockAnalytics(int shipCount, int heroCount)
	{
		try
		{
			if (GoogleUniversalAnalytics.Instance != null && this.IsAnalyticsEnabled())
			{
				GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.PAGEVIEW);
				string eventCategory = "Unlocks";
				GoogleUniversalAnalytics.Instance.sendHit();
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Ships", shipCount, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Heroes", heroCount, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Pictures", SingletonManager.Get<Album>(true).GetUnlockedPictureCount(), -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Backstories", UserProfile.Data.BackstoriesUnlocked.Count, -1);
				this.SentUnlockAnalytics = true;
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
		}
	}

	public void SendMiscAnalytics()
	{
		try
		{
			if (!this.SentMiscAnalytics && GoogleUniversalAnalytics.Instance != null && this.IsAnalyticsEnabled())
			{
				GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.PAGEVIEW);
				string eventCategory = "Misc.";
				GoogleUniversalAnalytics.Instance.sendHit();
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Master Volume", (int)Services.GetService<IAudioVolumeService>().GetMasterVolume(), -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Hash Match", !HashManager.IsHashDifferent, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Language", Services.GetService<ILocalizationService>().CurrentLanguage, -1);
				// Each of these two events reports whether Steam says the DLC with the given app
				// id is installed.
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Founder Pack DotE", SteamAPI.SteamApps.BIsDlcInstalled(268080U), -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Founder Pack Legend", SteamAPI.SteamApps.BIsDlcInstalled(297652U), -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Big Screen UI", Services.GetService<IGuiSettingsService>().HighDefinitionUI, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Environment", DungeonsApplication.Environment, -1);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "Version", Cyrotor.Unity.Framework.Application.Version.ToString(), -1);
				// The flag is set before the first-time registry step. An exception there still
				// stops the report from being sent again.
				this.SentMiscAnalytics = true;
				// The registry value defaults to true when absent. The first report sends true and
				// then stores false, so later sessions report false.
				bool firstTimePlaying = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>("Metrics/FirstTimePlaying", true);
				GoogleUniversalAnalytics.Instance.SendEventHit(eventCategory, "First Time Playing", firstTimePlaying, -1);
				if (firstTimePlaying)
				{
					Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>("Metrics/FirstTimePlaying", false);
				}
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// Adds one to the count for the module, starting at 1 on its first build; two calls for the
	/// same name leave 2. Builds made while analytics is disabled are not counted, so they never
	/// appear in the end-level report.
	/// </summary>
	public void RegisterBuiltModule(StaticString moduleName)
	{
		try
		{
			if (GoogleUniversalAnalytics.Instance != null && this.IsAnalyticsEnabled() && this.modulesBuiltThisFloor != null)
			{
				if (this.modulesBuiltThisFloor.ContainsKey(moduleName))
				{
					this.modulesBuiltThisFloor[moduleName] = this.modulesBuiltThisFloor[moduleName] + 1;
				}
				else
				{
					this.modulesBuiltThisFloor.Add(moduleName, 1);
				}
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Error in Google Analytics: " + ex.Message, new object[0]);
		}
	}
}
