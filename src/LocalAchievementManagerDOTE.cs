/*
 * Keeps local achievement statistics in the user profile's LocalAchievementStats list, on top of
 * the base local manager. Loading copies stored values onto known statistics and deletes entries
 * with no matching statistic. Saving replaces or appends the profile entry, mirrors
 * network-flagged statistics to the network manager, and writes the profile to disk only when
 * committing. BindServices hooks Load to the user-storage loaded event, so values are reloaded
 * from whichever profile is current. Load then increments the unlock statistic of each hero listed
 * as initially unlocked.
 */
using Cyrotor;
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Session;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LocalAchievementManagerDOTE : LocalAchievementManager, ILocalAchievementDOTEService, ILocalAchievementService
{
    /// <summary>
    /// Volatile statistics go back to their base value and volatile achievements are cleared; each
    /// per-statistic save passes commit false, so the profile is written at most once, at the end.
    /// </summary>
    public void ResetVolatileStats(bool commit = true)
    {
        if (debug)
            Cyrotor.Diagnostics.Log("[Local Achievement] Reseting all volatile statistics");

        if (this.statistics != null)
        {
            foreach (LocalAchievementStatistic stat in this.statistics)
            {
                if (stat.Volatile)
                {
                    SetStatisticValue(stat.Name, stat.BaseValue, false);
                }
            }
        }

        if (this.achievements != null)
        {
            foreach (LocalAchievement achievement in this.achievements)
            {
                if (achievement.Volatile)
                {
                    achievement.Achieved = false;
                }
            }
        }

        if (commit)
            this.Commit();
    }

    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        DungeonsApplication.OnUserStorageDataLoaded += this.OnUserStorageDataLoaded;
    }

    public override void Load()
    {
        base.Load();

        GameConfig gameConfig = GameConfig.GetGameConfig();

        // Initial unlock for heroes
        foreach (string configName in gameConfig.InitUnlockedHeroes)
        {
            // A config name such as "abc" gives the statistic name "ABC_UNLOCKS".
            IncrementStatistic(configName.ToUpper() + "_UNLOCKS", false);
        }
    }

    protected override void LoadStatisticValues()
    {
        if (UserProfile.Data == null || UserProfile.Data.LocalAchievementStats == null)
        {
            Cyrotor.Diagnostics.LogError("Can't load achievement statistics because user profile hasn't been loaded");
            return;
        }

        // Loop over a copy because entries are removed from the profile list inside the loop,
        // which would break enumeration of that list.
        List<LocalStatData> stats = new List<LocalStatData>(UserProfile.Data.LocalAchievementStats);
        foreach (LocalStatData each in stats)
        {
            LocalAchievementStatistic stat = GetStatistic(each.Name);
            if (stat != null)
            {
                stat.SetValue(each.Value);
                if (debug)
                    Cyrotor.Diagnostics.Log("[Local Achievement] Loading statistic value from profile: " + each.Name + " = " + stat.Value);
            }
            else
            {
                UserProfile.Data.LocalAchievementStats.Remove(each);
                Cyrotor.Diagnostics.LogWarning("Deleting statistic " + each.Name + " from profile");
            }
        }
    }

    protected override void SaveStatistic(LocalAchievementStatistic stat, bool commit = false, bool forceValue = false)
    {
        if (UserProfile.Data == null || UserProfile.Data.LocalAchievementStats == null)
        {
            Cyrotor.Diagnostics.LogError("Can't save local achievement statistics because user profile hasn't been loaded");
            return;
        }

        LocalStatData statData = new LocalStatData();
        statData.Name = stat.Name;
        statData.Value = stat.Value;

        bool statFound = false;
        for (int i = 0; i < UserProfile.Data.LocalAchievementStats.Count; i++)
        {
            if (UserProfile.Data.LocalAchievementStats[i].Name == stat.Name)
            {
                // Best-only statistics keep a higher stored value unless forceValue is set: stored
                // 10 and new 8 keeps 10 and sends nothing to the network, but still counts as
                // found, so no duplicate is appended.
                if (!stat.BestOnly || (stat.Value > UserProfile.Data.LocalAchievementStats[i].Value || forceValue))
                {
                    UserProfile.Data.LocalAchievementStats[i] = statData;

                    if (stat.Network && networkAchievementManager != null && !networkAchievementManager.IsDisabled)
                        networkAchievementManager.SetStatisticValue(stat.Name, stat.Value, commit);
                }

                statFound = true;
                break;
            }
        }

        // A statistic absent from the profile is appended even when it is best-only.
        if (statFound == false)
        {
            UserProfile.Data.LocalAchievementStats.Add(statData);

            if (stat.Network && networkAchievementManager != null && !networkAchievementManager.IsDisabled)
                networkAchievementManager.SetStatisticValue(stat.Name, stat.Value, commit);
        }

        if (commit)
            SaveStatisticsToDisk();
    }

    protected override void SaveStatisticsToDisk()
    {
        UserProfile.SaveToFile();
    }

    public LocalAchievement GetAchievementData(StaticString achievementName)
    {
        // Linear search returning the first achievement with a matching name, or null when none
        // matches.
        for (int achievementIndex = 0; achievementIndex < achievements.Count; ++achievementIndex)
        {
            if (achievements[achievementIndex].Name == achievementName)
            {
                return  achievements[achievementIndex];
            }
        }
        return null;
    }

    private void OnUserStorageDataLoaded()
    {
        Load();
    }
}
