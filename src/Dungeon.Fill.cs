/*
 * Sets up a dungeon's starting state as a coroutine, choosing one of three paths: restore a user
 * save, carry persistent data into a level above 1, or build a new game. The new-game path seeds
 * stocks, items, heroes, blueprints and story state. After the chosen path, every game goes
 * through the same GUI, hero selection, camera, powered-prop and auto-save steps. Finally an RPC
 * tells all peers the local player's dungeon is filled. The coroutine only ever uses yield break,
 * so the whole body runs in its first step, and a failed load stops it before any shared setup.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Dungeon : SimMonoBehaviour
{

    public delegate void CrystalStateChangedEventHandler(CrystalState state);

    public delegate void FIDSChangedEventHandler();

    public delegate void RoomPoweredEventHandler(Room room, bool powered);

    public delegate void TurnChangedEventHandler();

    // Fills the dungeon with its starting state: stocks, items, heroes, blueprints, GUI and camera
    public IEnumerator FillDungeonAsync()
    {
        Diagnostics.Log( "FillDungeonAsync");
        // Get network data
        ulong local = this.gameNetManager.GetLocalPlayerID();
        ulong server = this.gameNetManager.GetServerPlayerID();
        ulong[] players = this.gameNetManager.GetLobbyPlayerIDs();
        Diagnostics.Log("local=" + local);
        Diagnostics.Log("server=" + server);
        Diagnostics.Log("players=" + string.Join(", ", (from p in players select p.ToString()).ToArray()));
        bool multiplayer = this.gameNetManager.IsMultiplayerSession();
        // The rich presence text is picked from a localized key that depends only on whether the
        // session is multiplayer.
        SteamAPI.SteamFriends.SetRichPresence("status", AgeLocalizer.Instance.LocalizeString(multiplayer ? "%RichPresenceInMultiplayerGame" : "%RichPresenceInSinglePlayerGame"));
        if (multiplayer)
        {
            // The host ID is only overwritten in multiplayer, so single-player keeps whatever
            // value it already held.
            this.hostPlayerID = server;
        }
        // Door.MultiDoorCount is static, so it is zeroed here to stop a count from an earlier
        // dungeon carrying into this one.
        Door.MultiDoorCount = 0;
        AchievementManagerDOTE statisticsService = SingletonManager.Get<AchievementManagerDOTE>(true);
        Diagnostics.Log("Reset crystal plugged on exit slot count");
        this.PluggedOnExitSlotCrystalCount = 0;
        // Only UserSavedGame takes the load branch; every other game type, AutoSavedGame included,
        // takes the fresh-start branch that resets turn, difficulty and exit wave.
        if (this.generationParams.GameType == GameType.UserSavedGame)
        {
            Diagnostics.Log("Loading a saved game...");
            bool loadedSuccessfully = false;
            try
            {
                loadedSuccessfully = this.LoadSavedGame(this.userSaveData);
            }
            catch (Exception ex)
            {
                Diagnostics.LogError("Exception raised while loading user save: {0}\n{1}", ex.Message, ex.StackTrace);
            }
            if (!loadedSuccessfully)
            {
                Diagnostics.LogError("User save could not be loaded!");
                // The failure handler runs, then the coroutine stops, so the GUI, camera and
                // Player_DungeonFilled steps below never run for a broken save.
                this.OnUserSaveLoadingFailed();
                yield break;
            }
        }
        else
        {
            this.Turn = 1;
            this.CurrentLevelDifficulty = 0f;
            this.ExitWaveNumber = 1;
            if (this.gameNetManager.IsServerOrSinglePlayer())
            {
                // Starting dust is added only on the server or in single-player, while the food,
                // industry and science stocks below go to the local player on every peer.
                this.AddDust(this.GetSimPropertyValue(SimulationProperties.InitDustStock), false, false);
            }

            // A level above 1 means a continued run, so it restores carried-over data instead of
            // rebuilding stocks, heroes and blueprints.
            if (this.Level > 1)
            {
                Diagnostics.Log("Starting next level");
                bool loadedSuccessfully = false;
                try
                {
                    loadedSuccessfully = this.LoadLevelPersistentData(this.generationParams.NextLevel_LevelPersistentData);
                }
                catch (Exception ex)
                {
                    Diagnostics.LogError("Exception raised while loading next level persistent data: {0}\n{1}", ex.Message, ex.StackTrace);
                }
                if (!loadedSuccessfully)
                {
                    Diagnostics.LogError("Next level loading failed!");
                    this.requesterPanel.Display(AgeLocalizer.Instance.LocalizeString("%NextLevelLoadingFailed"), null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
                    // After showing the localized error requester, the game goes back to the main
                    // menu and the coroutine ends.
                    this.gameControlManager.GoBackToMainMenu(true);
                    yield break;
                }
            }
            else
            {
                Diagnostics.Log("Starting a new game");
                statisticsService.ResetVolatileStats(true);
                // The statistic name is built from the difficulty and upper-cased before enum
                // parsing; for example, a difficulty named Easy gives GAMES_ATTEMPTED_EASY.
                statisticsService.IncrementStatistic(Extensions.ToEnum<StatisticName>(("GAMES_ATTEMPTED_" + this.generationParams.GameDifficulty).ToUpper()), false);
                GoogleAnalyticsManager googleAnalyticsManager = SingletonManager.Get<GoogleAnalyticsManager>(true);
                if (googleAnalyticsManager != null)
                {
                    googleAnalyticsManager.SendGameMetrics("New Game");
                    googleAnalyticsManager.SendMiscAnalytics();
                }

                Diagnostics.Log("Reset all occurence counts");
                // Occurrence and picked counts are reset here, so weighted picks in a new game are
                // not skewed by an earlier one.
                ProbabilityConfig.ResetAllOccurrenceCounts();
                MaxedProbabilityConfig.ResetAllPickedElementCounts();

                // Give first stocks to the player
                Diagnostics.Log("Init FIDS stocks");
                Player.LocalPlayer.AddFood(this.GetSimPropertyValue(SimulationProperties.InitFoodStock), true, true, true, false);
                Player.LocalPlayer.AddIndustry(this.GetSimPropertyValue(SimulationProperties.InitIndustryStock), true, true, true, false);
                Player.LocalPlayer.AddScience(this.GetSimPropertyValue(SimulationProperties.InitScienceStock), true, true, true, false);

                // Give initial items
                Diagnostics.Log("Fill shared inventory");
                foreach (ShipConfig.ItemDatatableReference itemDtRef in this.ShipConfig.InitialItems)
                {
                    InventoryItem.BuildInventoryItem(itemDtRef.Name, itemDtRef.RarityName, this.SharedInventory, this.gameNetManager.GetServerPlayerID());
                }

                // Instantiate heroes
                Diagnostics.Log("Instantiate heroes");
                int actualPlayerSlotIndex = 0;
                // This is the number of heroes the distribution loop below tries to spawn; it
                // spawns fewer if the pool of unlocked heroes runs out first.
                int nbHeroes = (int)this.gameConfig.PlayerInitHeroCount.GetValue(null);

                HeroConfig[] heroConfigs = Cyrotor.Unity.Framework.Databases.GetDatabase<HeroConfig>().GetValues();

                Dictionary<StaticString, float> heroNameWeights = new Dictionary<StaticString, float>();
                List<StaticString> allLockedHeroes = this.GetUnlockedHeroes();
                foreach (StaticString heroName in allLockedHeroes)
                {
                    // First throws InvalidOperationException if an unlocked hero name has no
                    // matching HeroConfig.
                    HeroConfig heroConfig = heroConfigs.First(c => c.Name == heroName);
                    if (heroConfig.IsHidden())
                    {
                        // Hidden heroes get their own selection weight scaled by the pool size,
                        // while visible ones weigh 1. For example, with 4 unlocked heroes and a
                        // weight of 0.5, a hidden hero weighs 2 against 1 for each visible one.
                        heroNameWeights.Add(heroName, heroConfig.GetRandomSelectionWeight() * allLockedHeroes.Count);
                    }
                    else
                    {
                        heroNameWeights.Add(heroName, 1f);
                    }
                }

                // Distribute heroes to players
                int playerSlotIndex = this.gameNetManager.GetPlayerSlotIndex(local);
                int count = 0;
                while (count < nbHeroes && heroNameWeights.Count > 0)
                {
                    // In multiplayer, slots before the local player's slot are skipped without
                    // raising count, so the local player's picks start at its own slot index.
                    if (this.gameNetManager.IsMultiplayerSession() && actualPlayerSlotIndex != playerSlotIndex)
                    {
                        actualPlayerSlotIndex++;
                        continue;
                    }

                    StaticString heroName;
                    // The selected heroes array is indexed by slot; a missing array or an index
                    // past its end falls back to a random pick.
                    if (this.generationParams.NewGame_SelectedHeroes != null && actualPlayerSlotIndex < this.generationParams.NewGame_SelectedHeroes.Length)
                    {
                        heroName = this.generationParams.NewGame_SelectedHeroes[actualPlayerSlotIndex];
                    }
                    else
                    {
                        heroName = GameSelectionPanel.RandomHeroName;
                    }

                    if (!string.IsNullOrEmpty(heroName) && heroName != GameSelectionPanel.RandomHeroName)
                    {
                        Diagnostics.Log("Spawn selected hero " + heroName);
                        // A selected hero that is not in the pool is logged as an error but is
                        // still spawned below. A valid one is removed from the pool, so a later
                        // random pick cannot duplicate it.
                        if (!heroNameWeights.Keys.Contains(heroName))
                        {
                            Diagnostics.LogError(heroName + " has not been unlocked! (shouldn't be selected)");
                        }
                        else
                        {
                            heroNameWeights.Remove(heroName);
                        }
                    }
                    else
                    {
                        if (multiplayer)
                        {
                            // To distribute the same set of hero to each players, we need each players to use the same seed.
                            // But, for random party generation, we want players to get a different party, so we alter the seed
                            // We have to be careful to restore the seed
                            RandomGenerator.SaveSeed();
                            RandomGenerator.SetSeed(RandomGenerator.Seed * (int)local);
                        }

                        // Choose selectable party preset randomly
                        heroName = heroNameWeights.GetWeightedRandom();
                        heroNameWeights.Remove(heroName);
                        Diagnostics.Log("Spawn random hero " + heroName);

                        if (multiplayer)
                        {
                            RandomGenerator.RestoreSeed();
                        }
                    }

                    int playerIndex = actualPlayerSlotIndex;
                    // Each hero is spawned on every peer through an RPC carrying the local player
                    // ID, hero name and slot index, rather than being instantiated here directly.
                    this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_InstantiateGameStartHero, new object[] { local, heroName, playerIndex });
                    count++;
                    actualPlayerSlotIndex++;
                }

                BluePrintConfig[] bluePrintConfigs = Cyrotor.Unity.Framework.Databases.GetDatabase<BluePrintConfig>(false).GetValues();
                List<string> filteredUnavailableBluePrints = this.ShipConfig.FilteredUnavailableBluePrints.ToList();
                for (int i = 0; i < bluePrintConfigs.Length; i++)
                {
                    // Special modules are never locked. The duplicate test checks ModuleName while
                    // the filter checks the config Name, so configs that share a module name add
                    // it only once.
                    if (bluePrintConfigs[i].ModuleCategory != ModuleCategory.SpecialModule && !lockedBluePrints.Contains(bluePrintConfigs[i].ModuleName) && !filteredUnavailableBluePrints.Contains(bluePrintConfigs[i].Name.ToString()))
                    {
                        this.lockedBluePrints.Add(bluePrintConfigs[i].ModuleName);
                    }
                }

                Diagnostics.Log("Add initial blueprints");
                string[] initialBluePrints = this.ShipConfig.InitBluePrints;
                for (int i = 0; i < initialBluePrints.Length; i++)
                {
                    string initialBluePrint = initialBluePrints[i];
                    // The locked list is filled before this loop, so the start blueprints are
                    // unlocked against a complete list.
                    this.UnlockStartBluePrint(initialBluePrint);
                }

                // Only the server or single-player picks the researchable blueprints.
                if (this.gameNetManager.IsServerOrSinglePlayer())
                {
                    this.PickResearchableBluePrintsForAllCategories();
                }

                StoryDialogConfig[] allStoryConfigs = Cyrotor.Unity.Framework.Databases.GetDatabase<StoryDialogConfig>().GetValues();
                foreach (StoryDialogConfig config in allStoryConfigs)
                {
                    // Every story dialog goes back to step index -1, and the last story played is
                    // cleared, so a new game starts its stories afresh.
                    config.CurrentStepIndex = -1;
                }

                var storyDialogManager = SingletonManager.Get<StoryDialogManager>(true);
                if (storyDialogManager != null)
                {
                    storyDialogManager.LastStoryPlayed = string.Empty;
                }
            }

            // The lost-heroes counter is reset both on a new game and on a continued level, but
            // not when a user save is loaded.
            this.Statistics.SetStat(DungeonStatistics.Stat_LostHeroesCurrentFloor, 0f);

            this.GameStartTime = Time.time;
        }
        // The Drill level statistic is set to the current level on every path, loaded saves
        // included.
        if (this.ShipConfig.Name == "Drill")
        {
            this.achievementManager.SetStatisticValue(StatisticName.DRILL_LEVELS, (float)(this.Level), false);
        }
        // Seed-alteration warnings are turned off only after hero selection has altered and
        // restored the seed.
        RandomGenerator.WarnOnSeedAlteration = false;

        // Initialize GUI
        Diagnostics.Log("Initialize GUI");
        HeroListPanel heroListPanel = SingletonManager.Get<HeroListPanel>(true);
        heroListPanel.Load();
        heroListPanel.RefreshContent();

        HeroActiveSkillsPanel heroActiveSkillsPanel = SingletonManager.Get<HeroActiveSkillsPanel>(true);
        heroActiveSkillsPanel.Load();

        // Select first hero
        Diagnostics.Log("Select first hero");
        // The first recruited hero is auto-selected only on fresh starts; games loaded from either
        // kind of save keep their own state.
        if (this.generationParams.GameType != GameType.UserSavedGame && this.generationParams.GameType != GameType.AutoSavedGame && Hero.LocalPlayerActiveRecruitedHeroes.Count > 0)
        {
            Hero.LocalPlayerActiveRecruitedHeroes[0].Select(true, true, true);
        }

        // Reset game camera
        Diagnostics.Log("Reset game camera");
        this.gameCameraManager.Unlock();
        this.gameCameraManager.Unzoom(null);
        // Fresh starts move the camera 10000 units along the world forward axis; loaded games keep
        // their camera position.
        if (this.generationParams.GameType != GameType.UserSavedGame && this.generationParams.GameType != GameType.AutoSavedGame)
        {
            this.gameCameraManager.MoveTo(10000f * Vector3.forward, true);
        }

        if (this.generationParams.GameType == GameType.UserSavedGame)
        {
            // Props that queued up while waiting for power are played only when a user save is
            // loaded; the list is cleared afterwards in every case.
            for (int i = 0; i < this.powerablePropsWaiting.Count; i++)
            {
                this.powerablePropsWaiting[i].Play(true);
            }
        }
        this.powerablePropsWaiting.Clear();
        this.previousPoweredPropPosition = Vector3.zero;
        this.IsStarted = true;
        UserProfile.CurrentGameIsNewHighscore = false;

        if (this.gameNetManager.IsServerOrSinglePlayer())
        {
            var autoSaveUsers = this.GetCurrentAutoSaveInfo();
            // The in-game flag is set and the profile is written to file only when the flag
            // changes, so a file write happens at most once here.
            if (autoSaveUsers != null && !autoSaveUsers.IsInGame)
            {
                Diagnostics.LogWarning("Marking user as in game for current auto save");
                autoSaveUsers.IsInGame = true;
                UserProfile.SaveToFile();
            }
        }

        // This is sent last, so peers are told only after stocks, heroes, GUI and camera are set
        // up.
        Player.LocalPlayer.NetSyncElement.SendRPCToAll(UniqueIDRPC.Player_DungeonFilled);

        yield break;
    }
}
