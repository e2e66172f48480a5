/*
 * Tracks local achievement statistics and achievements loaded from databases. An achievement
 * unlocks when its statistic reaches the trigger value, or when all its listed sub-achievements
 * are achieved. Load must run before statistics change: it builds the statistics, lets the
 * subclass fill stored values and loads achievements. It then builds two maps, one from statistic
 * name to the plain achievements watching it, one from sub-achievement name to the parents listing
 * it. Statistic changes save through the subclass and then check linked achievements; an unlock
 * marks the achievement, rechecks its parents and forwards network achievements to the network
 * manager.
 */
using Cyrotor;
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;




    public abstract class LocalAchievementManager : Manager, ILocalAchievementService, IService, IAchievementService
    {
        public delegate void AchievementAchievedHandler(string achievementName);

        [SerializeField]
        protected bool debug = false;

        protected NetworkAchievementManager networkAchievementManager;

        protected List<LocalAchievementStatistic> statistics = new List<LocalAchievementStatistic>();

        protected List<LocalAchievement> achievements = new List<LocalAchievement>();

        /// <summary>
        /// Built in Load: maps a statistic name to the achievements without sub-achievements that
        /// use it. CheckLinkedAchievement removes entries once they unlock, so later changes skip
        /// them.
        /// </summary>
        private Dictionary<StaticString, List<LocalAchievement>> statAchievementDependencies;

        /// <summary>
        /// Built in Load: maps a sub-achievement name to the parent achievements listing it, each
        /// parent once. CheckLinkedSubAchievement removes parents once they are achieved.
        /// </summary>
        private Dictionary<StaticString, List<LocalAchievement>> subAchievementDependencies;

        public List<StaticString> AlwaysReleventStatistics = new List<StaticString>();

        /// <summary>
        /// Raised with the achievement name for unlocks found by CheckLinkedAchievement and
        /// CheckLinkedSubAchievement. It is not raised for the achievement that SetAchievement or
        /// LoadAchievements unlocks itself.
        /// </summary>
        public event AchievementAchievedHandler OnAchievementAchieved;

        protected LocalAchievementManager()
        {
        }

        protected abstract void LoadStatisticValues();

        /// <summary>
        /// Subclasses persist one statistic; commit and forceValue are passed through. Among the
        /// callers here, only ResetAllStatistics passes forceValue true.
        /// </summary>
        protected abstract void SaveStatistic(LocalAchievementStatistic stat, bool commit = false, bool forceValue = false);

        protected abstract void SaveStatisticsToDisk();

        /// <summary>
        /// Registers this instance as the ILocalAchievementService once the base binding has
        /// finished.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddService<ILocalAchievementService>(this);
        }

        public virtual void Load()
        {
            LocalAchievementStatisticDefinition[] statsDefinitions = Databases.GetDatabase<LocalAchievementStatisticDefinition>(false).GetValues();

            // Each statistic is created from its definition with the constructor's default value
            // of 0, and LoadStatisticValues then lets the subclass overwrite the values.
            this.statistics = new List<LocalAchievementStatistic>(statsDefinitions.Length);

            foreach (LocalAchievementStatisticDefinition statDefinition in statsDefinitions)
            {
                this.statistics.Add(new LocalAchievementStatistic(statDefinition));
            }

            foreach (LocalAchievementStatistic def in statistics)
            {
                if (debug)
                    Diagnostics.Log("[Local Achievement] Loaded statistic: Name= " + def.Name + ", Type= " + def.Type + ", IntValue= " + def.IntValue + ", FloatValue= " + def.FloatValue);
            }

            // Stored values must be in place before LoadAchievements, because its checks compare
            // statistics against trigger values.
            LoadStatisticValues();

            LoadAchievements();

            // Rebuilt on each Load. An achievement with sub-achievements is left out even if it
            // names this statistic, because CheckAchievement writes that statistic from the
            // sub-achievement count instead.
            statAchievementDependencies = new Dictionary<StaticString, List<LocalAchievement>>();
            foreach (LocalAchievementStatistic stat in statistics)
            {
                statAchievementDependencies.Add(stat.Name, new List<LocalAchievement>());

                for (int i = 0; i < achievements.Count; i++)
                {
                    if (achievements[i].StatisticName == stat.Name.ToString() && achievements[i].SubAchievements == null)
                    {
                        statAchievementDependencies[stat.Name].Add(achievements[i]);
                    }
                }

                if (debug && statAchievementDependencies[stat.Name].Count == 0 && stat.Network == false)
                {
                    Diagnostics.LogWarning("Statistic " + stat.Name + " is never used for any achivement");
                }
            }

            // Fill data structures for sub achievement
            subAchievementDependencies = new Dictionary<StaticString, List<LocalAchievement>>();
            foreach (LocalAchievement localAchievement in achievements)
            { 
                string[] subAchievements = localAchievement.SubAchievements;

                if (subAchievements != null)
                {
                    foreach (string subAchievement in subAchievements)
                    {
                        List<LocalAchievement> parents;
                        if (subAchievementDependencies.TryGetValue(subAchievement, out parents) == false)
                        {
                            parents = new List<LocalAchievement>();
                            subAchievementDependencies.Add(subAchievement, parents);
                        }

                        // The Contains check keeps a parent listed once even if its
                        // sub-achievement list repeats a name.
                        if (parents.Contains(localAchievement) == false)
                        {
                            parents.Add(localAchievement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tracks the network achievement manager.
        /// </summary>
        /// <param name="networkAchievementManager">The network achievement manager.</param>
        public void SetNetworkAchievementManager(NetworkAchievementManager networkAchievementManager)
        {
            this.networkAchievementManager = networkAchievementManager;
        }

        /// <summary>
        /// Sets, saves, then checks linked achievements. An unknown name only logs an error through
        /// GetStatistic, and a subclass can block the update through IsStatStillUsefull.
        /// </summary>
        public void SetStatisticValue(StaticString statisticName, float value, bool commit = false)
        {
            LocalAchievementStatistic stat = GetStatistic(statisticName);
            if (stat != null && IsStatStillUsefull(statisticName))
            {
                stat.SetValue(value);
                this.SaveStatistic(stat, commit);
                this.CheckLinkedAchievement(stat);
                if (debug)
                    Diagnostics.Log("[Local Achievement] Set stat: " + statisticName + " to: " + value);
            }
        }

        /// <summary>
        /// Same save-then-check sequence as SetStatisticValue, but adds value to the current value.
        /// </summary>
        public void AddToStatistic(StaticString statisticName, float value, bool commit = false)
        {
            LocalAchievementStatistic stat = GetStatistic(statisticName);

            if (stat != null && IsStatStillUsefull(statisticName))
            {
                stat.AddToStat(value);
                SaveStatistic(stat, commit);
                CheckLinkedAchievement(stat);

                if (debug)
                    Diagnostics.Log("[Achievement] Added " + value + " to stat: " + statisticName);
            }
        }

        public void IncrementStatistic(StaticString statisticName, bool commit = false)
        {
            LocalAchievementStatistic stat = GetStatistic(statisticName);

            if (stat != null && IsStatStillUsefull(statisticName))
            {
                stat.Increment();
                SaveStatistic(stat, commit);
                CheckLinkedAchievement(stat);

                if (debug)
                    Diagnostics.Log("[Achievement] Incremented stat: " + statisticName);
            }
        }

        /// <summary>
        /// Linear search by name. It logs an error and returns null when the name is absent, which
        /// the setters here treat as doing nothing.
        /// </summary>
        public LocalAchievementStatistic GetStatistic(StaticString statName)
        {
            for (int i = 0; i < statistics.Count; i++)
            {
                if (statistics[i].Name == statName)
                {
                    return statistics[i];
                }
            }

            Diagnostics.LogError("Can't get statistic: " + statName);
            return null;
        }

        /// <summary>
        /// Returns -1 for an unknown statistic. An achievement with a missing statistic therefore
        /// unlocks in CheckAchievement only if its trigger value is at most -1.
        /// </summary>
        public float GetStatisticValue(StaticString statName)
        {
            LocalAchievementStatistic stat = this.GetStatistic(statName);
            if (stat != null)
            {
                return stat.Value;
            }

            return -1;
        }

        /// <summary>
        /// Same search as GetStatistic, without the error log.
        /// </summary>
        public bool HasStatistic(StaticString statName)
        {
            for (int i = 0; i < statistics.Count; i++)
            {
                if (statistics[i].Name == statName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates achievement objects from the database, then repeats full passes of
        /// CheckAchievement until a pass unlocks nothing. This catches achievements completed by
        /// one that unlocked later in the list. Example: if parent P comes before its
        /// sub-achievement S, and S's statistic already meets its trigger, pass one unlocks S, pass
        /// two unlocks P and pass three ends. The loop ends because an achieved entry never unlocks
        /// again.
        /// </summary>
        protected void LoadAchievements()
        {
            LocalAchievementDefinition[] achievementDefs = Databases.GetDatabase<LocalAchievementDefinition>(false).GetValues();

            this.achievements = new List<LocalAchievement>(achievementDefs.Length);

            foreach (LocalAchievementDefinition achievementDef in achievementDefs)
            {
                LocalAchievement achievement = new LocalAchievement(achievementDef);
                this.achievements.Add(achievement);

                if (debug)
                    Diagnostics.Log("[Local Achievement] Loaded achievement: Name= " + achievement.Name + ", Achieved= " + achievement.Achieved + ", StatisticName= " + achievement.StatisticName + ", StatisticTriggerValue= " + achievement.StatisticTriggerValue);
            }

            bool anyUnlocked = true;
            while (anyUnlocked)
            {
                anyUnlocked = false;
                foreach (LocalAchievement achievement in this.achievements)
                {
                    if (CheckAchievement(achievement))
                    {
                        anyUnlocked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes all statistics to disk through the subclass. CheckLinkedAchievement calls it
        /// after unlocks, and the reset methods call it too.
        /// </summary>
        public void Commit()
        {
            if (debug)
            {
                Diagnostics.Log("[Local Achievement] Commiting statistics:");
                for (int i = 0; i < statistics.Count; i++)
                {
                    Diagnostics.Log("[Local Achievement Statistics] " + statistics[i].Name + " = " + statistics[i].Value);
                }
            }

            this.SaveStatisticsToDisk();
        }

        public void PrintAllStatistics()
        {
            Diagnostics.LogWarning("LocalAchievementManager.PrintAllStatistics");
            for (int i = 0; i < statistics.Count; i++)
            {
                Diagnostics.Log("{0}={1}", statistics[i].Name, statistics[i].Value);
            }
        }

        public void PrintAllAchievements()
        {
            Diagnostics.LogWarning("LocalAchievementManager.PrintAllAchievements");
            for (int i = 0; i < achievements.Count; i++)
            {
                Diagnostics.Log("{0}={1}", achievements[i].Name, this.GetAchievement(achievements[i].Name));
            }
        }

        /// <summary>
        /// Only clears the in-memory Achieved flags; nothing is saved and the dependency maps are
        /// left as they are.
        /// </summary>
        public void ResetAllAchievements()
        {
            Diagnostics.Log("[Local Achievement] Reseting all achievements");
            foreach (LocalAchievement achievement in achievements)
            {
                achievement.Achieved = false;
            }
        }

        /// <summary>
        /// Restores each statistic to the BaseValue of the definition with the same name, saves it
        /// with forceValue true, then commits. A statistic with no matching definition keeps its
        /// value, and no achievement checks run here.
        /// </summary>
        public void ResetAllStatistics()
        {
            Diagnostics.Log("[Local Achievement] Reseting all statistics");

            LocalAchievementStatisticDefinition[] statsDefinitions = Databases.GetDatabase<LocalAchievementStatisticDefinition>(false).GetValues();

            LocalAchievementStatisticDefinition sdef;
            for (int i = 0; i < statistics.Count; ++i)
            {
                LocalAchievementStatistic stat = statistics[i];
                sdef = null;
                for (int j = 0; j < statsDefinitions.Length; j++)
                {
                    if (statsDefinitions[j].Name == stat.Name)
                    {
                        sdef = statsDefinitions[j];
                        break;
                    }
                }

                if (sdef != null)
                {
                    stat.SetValue(sdef.BaseValue);
                    SaveStatistic(stat, false, true);
                }
            }

            Commit();
        }

        /// <summary>
        /// ResetAllStatistics already commits before the achievement flags are cleared, so with
        /// commit true Commit runs twice.
        /// </summary>
        public void ResetAll(bool commit = true)
        {
            ResetAllStatistics();
            ResetAllAchievements();

            if (commit)
            {
                Commit();
            }
        }

        public LocalAchievement GetLocalAchievementData(StaticString achievementName)
        {
            for (int i = 0; i < achievements.Count; i++)
            {
                if (achievements[i].Name == achievementName)
                {
                    return achievements[i];
                }
            }

            Diagnostics.LogError("Can't get local achievement: " + achievementName);
            return null;
        }

        /// <summary>
        /// Returns the Achieved flag, or false with a logged error for an unknown name. An unknown
        /// sub-achievement therefore counts as locked.
        /// </summary>
        public bool GetAchievement(StaticString achievementName)
        {
            for (int i = 0; i < achievements.Count; i++)
            {
                if (achievements[i].Name == achievementName)
                {
                    return achievements[i].Achieved;
                }
            }

            Diagnostics.LogError("Can't get local achievement: " + achievementName);
            return false;
        }

        /// <summary>
        /// Unlocks the first achievement with this name even if it is already achieved. It passes
        /// commit false, so the network manager is updated but not committed.
        /// </summary>
        public void SetAchievement(StaticString achievementName)
        {
            for (int i = 0; i < achievements.Count; i++)
            {
                if (achievements[i].Name == achievementName)
                {
                    UnlockAchievement(achievements[i], false);
                    return;
                }
            }

            Diagnostics.LogError("Can't set local achievement: " + achievementName);
        }

        public bool HasAchievement(StaticString achievementName)
        {
            for (int i = 0; i < achievements.Count; i++)
            {
                if (achievements[i].Name == achievementName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlocks one achievement if its condition holds, and returns true only when it unlocks
        /// now; a null or already achieved achievement gives false. With sub-achievements, it
        /// unlocks when all are achieved and, once the maps exist, writes the achieved count to its
        /// statistic. Otherwise it compares the statistic to StatisticTriggerValue. Example: with 2
        /// of 3 sub-achievements done, the statistic becomes 2 and the result is false.
        /// </summary>
        public bool CheckAchievement(LocalAchievement achievement)
        {
            bool unlockAchievement = false;

            if (achievement == null)
                return unlockAchievement;

            if (achievement.Achieved == false)
            {
                string[] subAchievements = achievement.SubAchievements;
                if (subAchievements != null && subAchievements.Length > 0)
                {
                    // Count number of unlocked sub achievements
                    int unLockedSubAchieves = 0;
                    for (int j = 0; j < subAchievements.Length; j++)
                    {
                        if (this.GetAchievement(subAchievements[j]))
                        {
                            unLockedSubAchieves++;
                        }
                    }

                    if (subAchievements != null && unLockedSubAchieves == subAchievements.Length)
                    {
                        unlockAchievement = true;
                    }

                    // Null until Load has built the dependency maps, which skips this progress
                    // write during the first LoadAchievements.
                    if (statAchievementDependencies != null)
                    {
                        SetStatisticValue(achievement.StatisticName, unLockedSubAchieves);
                    }
                }
                else
                {
                    float stat = this.GetStatisticValue(achievement.StatisticName);
                    if (stat >= achievement.StatisticTriggerValue)
                    {
                        unlockAchievement = true;
                    }
                }
            }

            if (unlockAchievement)
            {
                UnlockAchievement(achievement, true);
            }

            return unlockAchievement;
        }

        /// <summary>
        /// Checks every achievement watching stat and removes the ones that unlock from the map. It
        /// raises OnAchievementAchieved for each unlock and commits once if any unlocked and commit
        /// is true. Load must have run first, because the map is indexed directly and throws for a
        /// missing key.
        /// </summary>
        protected void CheckLinkedAchievement(LocalAchievementStatistic stat, bool commit = true)
        {
            // Lets copy the list since it will be modified when unlocking an achievement
            List<LocalAchievement> linkedAchievements = new List<LocalAchievement>(statAchievementDependencies[stat.Name]);

            // for every achievements linked to this statistic
            bool achievementUnlocked = false;
            foreach (LocalAchievement ach in linkedAchievements)
            {
                // if achievement action completed, unlock!
                if (this.CheckAchievement(ach))
                {
                    achievementUnlocked = true;
                    statAchievementDependencies[stat.Name].Remove(ach);

                    if (this.OnAchievementAchieved != null)
                    {
                        this.OnAchievementAchieved.Invoke(ach.Name);
                    }
                }
            }

            if (achievementUnlocked && commit)
            {
                Commit();
            }
        }

        /// <summary>
        /// Rechecks each parent listing this achievement. A parent that is now achieved is removed,
        /// and the index steps back so the element that moved into slot i is still visited. An
        /// unlock here reenters UnlockAchievement for the parent, so completion cascades up through
        /// grandparents.
        /// </summary>
        protected void CheckLinkedSubAchievement(LocalAchievement achievement)
        {
            List<LocalAchievement> linkedAchievements;
            if (subAchievementDependencies != null && subAchievementDependencies.TryGetValue(achievement.Name, out linkedAchievements))
            {
                for(int i=0; i<linkedAchievements.Count; i++)
                {
                    if (this.CheckAchievement(linkedAchievements[i]) && this.OnAchievementAchieved != null)
                    {
                        this.OnAchievementAchieved.Invoke(linkedAchievements[i].Name);
                    }
                    if (linkedAchievements[i].Achieved)
                    {
                        linkedAchievements.Remove(linkedAchievements[i]);
                        // Decrement index
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Hook for subclasses; returning false makes the statistic setters ignore updates to that
        /// statistic.
        /// </summary>
        protected virtual bool IsStatStillUsefull(StaticString statistic)
        {
            return true;
        }

        /// <summary>
        /// Marks the achievement and rechecks its parents. For network achievements it also mirrors
        /// the unlock to the network manager when one is set and enabled, committing there only
        /// when commit is true.
        /// </summary>
        protected virtual void UnlockAchievement(LocalAchievement achievement, bool commit)
        {
            if (debug)
                Diagnostics.Log("[Local Achievement] Achievement Unlocked: " + achievement.Name);

            achievement.Achieved = true;
            CheckLinkedSubAchievement(achievement);

            // Check if it must also go into the network database
            if (achievement.Network && this.networkAchievementManager != null && this.networkAchievementManager.IsDisabled == false)
            {
                this.networkAchievementManager.SetAchievement(achievement.Name);
                if (commit == true)
                {
                    this.networkAchievementManager.Commit();
                }
            }
        }

    }
