using Cyrotor;
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.XboxOne;
#if UNITY_XBOXONE
using Microsoft.Xbox;
using Microsoft.Xbox.Services.Achievements;
#endif //UNITY_XBOXONE
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementManagerDOTE : MonoBehaviour
{
    private NetworkAchievementManager networkAchievementManager;

    private LocalAchievementManagerDOTE localAchievementManager;

    private bool needsToCommitNetwork = false; // Set to true after setting the value of a network statistic

    private XboxOneManager xboxEventService = null;

    private AchievementName[] shipWinnerAchievements;
    private Component[] albumPictures;

    void Awake()
    {
    }

    void Start()
    {
        this.localAchievementManager = this.GetComponentInChildren<LocalAchievementManagerDOTE>();
        this.networkAchievementManager = this.GetComponentInChildren<NetworkAchievementManager>();

        this.needsToCommitNetwork = false;

        // Local achievements are never disabled
        Cyrotor.Diagnostics.Assert(this.localAchievementManager != null);
        this.localAchievementManager.OnAchievementAchieved += new LocalAchievementManager.AchievementAchievedHandler(CheckNewUnlocks);

        // Set up network achievements
        if (this.networkAchievementManager == null)
        {
			Cyrotor.Diagnostics.LogWarning("Network achievements disabled");
        }
        else
        {
            this.localAchievementManager.SetNetworkAchievementManager(this.networkAchievementManager);
            this.networkAchievementManager.OnStatisticSet += new EventHandler<EventArgs>(OnNetworkStatChanged);
        }

        if (networkAchievementManager != null && networkAchievementManager is SteamAchievementManager)
        {
            ((SteamAchievementManager)networkAchievementManager).OnLoadingFinished += AchievementManagerDOTE_OnSteamAchivementManagerLoadingFinished;
        }

        Room.OnHeroEnteredOrExitedExitRoom += Room_OnHeroEnteredOrExitedExitRoom;
    }

    public void Load()
    {
        this.localAchievementManager.Load();
    }

    void AchievementManagerDOTE_OnSteamAchivementManagerLoadingFinished()
    {
        Load();
    }

    #region Statistics

    public void IncrementStatistic(StatisticName stat, bool commit = false)
    {
        if (HashManager.IsHashDifferent == false)
        {
            if (localAchievementManager.HasStatistic(stat.ToString()))
            {
                localAchievementManager.IncrementStatistic(stat.ToString(), commit);
            }
            else if (networkAchievementManager != null)
            {
                networkAchievementManager.IncrementStatistic(stat.ToString(), commit);
            }
        }
    }

    public void AddToStatistic(StatisticName stat, float value, bool commit = false)
    {
        if (HashManager.IsHashDifferent == false)
        {
            if (localAchievementManager.HasStatistic(stat.ToString()))
            {
                localAchievementManager.AddToStatistic(stat.ToString(), value, commit);
            }
            else if (networkAchievementManager != null)
            {
                networkAchievementManager.AddToStatistic(stat.ToString(), value, commit);
            }
        }
    }

    public void SetStatisticValue(StatisticName stat, float value, bool commit = false)
    {
        if (HashManager.IsHashDifferent == false)
        {
            if (localAchievementManager.HasStatistic(stat.ToString()))
            {
                localAchievementManager.SetStatisticValue(stat.ToString(), value, commit);
            }
            else if (networkAchievementManager != null)
            {
                networkAchievementManager.SetStatisticValue(stat.ToString(), value, commit);
            }
        }
    }

    public float GetStatisticValue(StatisticName stat)
    {
        if (localAchievementManager.HasStatistic(stat.ToString()))
        {
            return localAchievementManager.GetStatisticValue(stat.ToString());
        }
        else if (networkAchievementManager != null)
        {
            return networkAchievementManager.GetStatisticValue(stat.ToString());
        }

        return 0f;
    }

    #endregion

    #region Achievements

    public bool GetAchievement(AchievementName achievement, bool reCheckAchievement = false)
    {
        if (HashManager.IsHashDifferent == false)
        {
            LocalAchievement local = localAchievementManager.GetLocalAchievementData(achievement.ToString());
            LocalAchievementStatistic stat = null;
            if (local != null)
                stat = localAchievementManager.GetStatistic(local.StatisticName);

            if (local != null && local.Network && stat != null && stat.Volatile)
            {
                if (networkAchievementManager != null)
                {
                    return networkAchievementManager.GetAchievement(achievement.ToString());
                }
                return false;
            }
            else if(localAchievementManager.HasAchievement(achievement.ToString()))
            {
                return localAchievementManager.GetAchievement(achievement.ToString());
            }
            else if (networkAchievementManager != null)
            {
                return networkAchievementManager.GetAchievement(achievement.ToString());
            }
        }
        return false;
    }

    public void SetAchievement(AchievementName achievement)
    {
        if (HashManager.IsHashDifferent == false)
        {
            if (localAchievementManager.HasAchievement(achievement.ToString())) //if local, save local
            {
                localAchievementManager.SetAchievement(achievement.ToString());
            }
            else  //if not local it means it's network, so save network
            {
                networkAchievementManager.SetAchievement(achievement.ToString());
            }
        }
    }

    #endregion

    // Saves statistics that were not marked with the commit flag
    public void Commit()
    {
        if (HashManager.IsHashDifferent == false)
        {
            localAchievementManager.Commit();

            if (networkAchievementManager != null)
            {
                networkAchievementManager.Commit();
                this.needsToCommitNetwork = false;
            }
        }
    }

    void CheckCommitNetworkUpdate()
    {
        if (needsToCommitNetwork)
        {
            Commit();
        }
    }

    void OnNetworkStatChanged(object sender, EventArgs e)
    {
        needsToCommitNetwork = true;
    }

    #region Debug

    public void PrintGlobalStats()
    {
        SteamAchievementManager steamAchievementManager = this.networkAchievementManager as SteamAchievementManager;
        if (steamAchievementManager != null)
        {
            StatisticName[] values = (StatisticName[])Enum.GetValues(typeof(StatisticName));
            Dictionary<StaticString, long> globalTempStats = new Dictionary<StaticString, long>();
            
            for (int i = 88; i < values.Length; i++)
            {
                long value = steamAchievementManager.GetNetworkGlobalStatisticInteger(values[i].ToString());
                if (value != 0)
                {
                    globalTempStats.Add(values[i].ToString(), value);
                }
            }

            Diagnostics.Log("Pulled " + globalTempStats.Count +" global stats from Steam");
            foreach (KeyValuePair<StaticString, long> entry in globalTempStats)
            {
                Diagnostics.Log(entry.Key + " = " + entry.Value);
            }
        }
        else
        {
            Diagnostics.LogError("Global stats are only available when using Steam");
        }
    }

    public void PrintLocalStatistics()
    {
        this.localAchievementManager.PrintAllStatistics();
    }

    public void PrintNetworkStatistics()
    {
        if (this.networkAchievementManager != null)
        {
            this.networkAchievementManager.PrintAllStatistics();
        }
    }

    public void PrintLocalAchievements()
    {
        this.localAchievementManager.PrintAllAchievements();
    }

    public void PrintNetworkAchievements()
    {
        if (this.networkAchievementManager != null)
        {
            this.networkAchievementManager.PrintAllAchievements();
        }
    }

    public void ResetLocalStatistics()
    {
        this.localAchievementManager.ResetAllStatistics();
    }

    public void ResetLocalAchievements()
    {
        this.localAchievementManager.ResetAllAchievements();
    }

    public void ResetNetworkStatistics()
    {
        if (this.networkAchievementManager != null)
        {
            this.networkAchievementManager.ResetAllStatistics();
        }
    }

    public void ResetAllStatistics()
    {
        this.ResetLocalStatistics();
        this.ResetNetworkStatistics();
    }

    // Reset non permanent statistic values
    public void ResetVolatileStats(bool commit = true)
    {
        localAchievementManager.ResetVolatileStats(commit);
    }

    public void AchievedEverything()
    {
        AchievementName[] achievements = (AchievementName[])Enum.GetValues(typeof(AchievementName));

        foreach(AchievementName each in achievements)
        {
            this.SetAchievement(each);
        }

        this.Commit();
    }

    public void CheckAchievement(AchievementName achievement)
    {
        this.localAchievementManager.CheckAchievement(this.localAchievementManager.GetAchievementData(achievement.ToString()));
    }

    #endregion

    public void CheckHeroUnlocks()
    {
        List<HeroGameStatsData> stats = UserProfile.Data.HeroesGameStats;
        HeroGameStatsData heroStats;

        for(int i =0; i < stats.Count; i++)
        {
            heroStats = stats[i];
            if (heroStats.Status == HeroStatus.Unlocked)
            {
                AchievementName achievement = (heroStats.ConfigName.ToString().ToUpper() + "_UNLOCKER").ToEnum<AchievementName>();
                StatisticName statistic = (heroStats.ConfigName.ToString().ToUpper() + "_UNLOCKS").ToEnum<StatisticName>();

                if (!GetAchievement(achievement))
                {                    
                    IncrementStatistic(statistic);
                }
            }
        }
    }

    private void CheckNewUnlocks(string newAchievementName)
    {
        Dungeon dungeon = SingletonManager.Get<Dungeon>(false);
        ShipUnlockData[] shipUnlocks = SingletonManager.Get<PrivateGameConfigManager>().ShipUnlocks;
        int NumberOfAchievementUnlocked;
        string NameOfAchievementLastUnlocked = null;
        // Ship unlock notification
        foreach (ShipUnlockData eachShip in shipUnlocks)
        {
            NumberOfAchievementUnlocked = 0;

            // Count how many of the ship's unlocking achievements are achieved.
            for (int iach = 0; iach < eachShip.UnlockingAchievement.Count; iach++)
            {
                if(GetAchievement(eachShip.UnlockingAchievement[iach]))
                {
                    NumberOfAchievementUnlocked++;

                    if (NumberOfAchievementUnlocked > 1)
                    {
                        // Break the loop to not waste time.
                        break;
                    }

                    NameOfAchievementLastUnlocked = eachShip.UnlockingAchievement[iach].ToString();
                }
            }

            // Only one achievement is unlocked and it corresponds to the new achievement, so show the notification.
            if (dungeon != null && NumberOfAchievementUnlocked == 1 && NameOfAchievementLastUnlocked == newAchievementName)
            {
                dungeon.EnqueueUnlockNotification(AgeLocalizer.Instance.LocalizeString("%Notification_ShipUnlocked").Replace("$ShipName", AgeLocalizer.Instance.LocalizeString("%ShipTitle_" + eachShip.ShipName)), NotificationType.MiscUnlock, null, "Unlock");
            }
        }

        // Album pictures unlock notification
        Album album = SingletonManager.Get<Album>(false);
        if(album != null)
        {
            if(albumPictures == null)
            {
                albumPictures = SingletonManager.Get<Album>(true).GetComponentsInChildren(typeof(PictureAchievementUnlock), true);
            }

            if(albumPictures != null)
            {
                bool unlockMade = false;
                foreach (PictureAchievementUnlock picture in albumPictures)
                {
                    if (dungeon != null && picture.UnlockingAchievement.ToString() == newAchievementName)                        
                    {
                        dungeon.EnqueueUnlockNotification(AgeLocalizer.Instance.LocalizeString("%Notification_AlbumPictureUnlocked"), NotificationType.AlbumPicture, OnPictureNotificationClick, "AlbumPicture", notificationInformation: ((PictureAchievementUnlock)picture).name);
                        unlockMade = true;
                    }
                }

                if (unlockMade)
                {
                    int unlockedAlbumPictureCount = album.GetUnlockedPictureCount();
                    SetStatisticValue(StatisticName.PICTURES_UNLOCKED, unlockedAlbumPictureCount);
                }
            }
            else
            {
                Diagnostics.LogError("Unable to retrieve album pictures!");
            }
        }
    }

    private void OnPictureNotificationClick()
    {
        NotificationPanel notificationPanel = SingletonManager.Get<NotificationPanel>();
        if (notificationPanel != null)
        {
            NotificationData data = notificationPanel.CurrentNotification;
            if (data != null && data.MessageType == NotificationType.AlbumPicture && !string.IsNullOrEmpty(data.NotificationInformation))
            {
                Album album = SingletonManager.Get<Album>();
                if (album != null)
                {
                    IGameControlService gameControl = Cyrotor.Unity.Framework.Services.GetService<IGameControlService>();
                    if (gameControl.CanPauseGame(null))
                        gameControl.SetGamePause(true, false);

                    album.OpenAndShow(data.NotificationInformation);
                }
            }
        }
    }

    private void Room_OnHeroEnteredOrExitedExitRoom(Hero hero, bool enter)
    {
        if (hero.HasCrystal)
        {
            if (enter)
                Invoke("TriggerLastStandAchievement", 60f);
            else
                CancelInvoke("TriggerLastStandAchievement");
        }
    }

    private void TriggerLastStandAchievement()
    {
        IncrementStatistic(StatisticName.LAST_STAND);
    }

    public void AddAlwaysReleventStatistic(StaticString statisticName)
    {
	    if(!this.localAchievementManager.AlwaysReleventStatistics.Contains(statisticName))
	    {
		    this.localAchievementManager.AlwaysReleventStatistics.Add(statisticName);
	    }
    }
}
