/*
 * Runs the dungeon's level lifecycle and the crystal-driven flow inside it. CreateDungeonAsync
 * fills level state from generationParams, generates the grid and picks the level's mob classes.
 * PreFillDungeonAsync builds the start-room crystal, and DisplayGame starts cameras, audio, the
 * tutorial and the game itself. Unplugging the crystal starts exit-wave timing and the crystal
 * quest music, and plugging it stops them. On the server or in single player, each crystal plugged
 * on the exit slot is counted, and the final one calls LevelOver. LevelOver broadcasts
 * RPC_DoLevelOver, which records who reached the exit room, writes or deletes the auto save and
 * starts the closing coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using FMOD;
using UnityEngine;

/// <summary>
/// This data structure presents all the runtime values of the dungeon
/// </summary>
public partial class Dungeon : SimMonoBehaviour
{
    ////////////////////////////////////////////////////////////////////////////
    // Logs ////////////////////////////////////////////////////////////////////

    public void EnqueueErrorNotification(string message)
    {
        // Goes to three places: the diagnostics log, the notification panel with no click handler,
        // and the log panel under the fixed "Error" event type.
        Diagnostics.Log("EnqueueErrorNotification: message={0}", message);
        SingletonManager.Get<NotificationPanel>().EnqueueNotification(message, NotificationType.Error, null, false);
        SingletonManager.Get<LogPanel>().AddLog(message, NotificationType.Error, "Error");
    }

    /// <summary>
    /// The notification panel entry is always queued. The log panel entry is written only when
    /// addToLog is true, and eventType, which may be null, is passed as its category.
    /// </summary>
    public void EnqueueAlertNotification(string message, StaticString eventType = null, bool addToLog = true, NotificationClickHandler onClick = null)
    {
        SingletonManager.Get<NotificationPanel>().EnqueueNotification(message, NotificationType.Alert, onClick, false);
        if (addToLog)
        {
            SingletonManager.Get<LogPanel>().AddLog(message, NotificationType.Alert, eventType);
        }
    }

    /// <summary>
    /// Dialogue lines never reach the notification panel. They are added only to the log panel,
    /// with the speaker passed as the log category.
    /// </summary>
    public void EnqueueDialogNotification(string message, StaticString from)
    {
        SingletonManager.Get<LogPanel>().AddLog(message, NotificationType.Dialogue, from);
    }

    // Dialogs /////////////////////////////////////////////////////////////////

    public void OnCrystalAttackedNotificationClick()
    {
        // Click handler for crystal-attack alerts: moves the game camera to the start room with
        // linear interpolation, passing -1 as the call's last argument.
        this.gameCameraManager.Focus(this.StartRoom.transform.position, LerpType.Linear, -1);
    }

    public void CheckSituationDialog(SituationDialogType situation, Hero speaker)
    {
        // Situation dialogs run only when there is no net manager or the session is not
        // multiplayer; in multiplayer this method does nothing.
        if (this.gameNetManager == null || !this.gameNetManager.IsMultiplayerSession())
        {
            // The enum member's name is the database key, so each SituationDialogType value must
            // match a DialogueSituationConfig name exactly, or an error is logged and no dialog
            // plays.
            string configName = situation.ToString();
            var cfg = Databases.GetDatabase<DialogueSituationConfig>().GetValue(configName);
            if (cfg == null)
            {
                Diagnostics.LogError("Dialogue situation " + configName + " is unknown.");
            }
            else
            {
                cfg.CheckSituationDialog(speaker, this.heroDialogueDuration);
            }
        }
    }

    // Hero unlocking //////////////////////////////////////////////////////////

    /// <summary>
    /// Picks a random hero among the pool of heroes unlocked for discovery and
    /// not yet discovered in the dungeon.
    /// </summary>
    /// <seealso cref="Dungeon.discoverableHeroPool"/>
    /// <returns>A random available hero config name</returns>
    public StaticString PickRandomHeroFromDiscoverablePool()
    {
        this.AssertDiscoverableHeroPoolIsInitialized();
        // An empty pool returns null, not a name, so callers must handle a null result.
        if (this.discoverableHeroPool.Count < 1)
        {
            Diagnostics.LogWarning("No more unlocked hero available in pool");
            return null;
        }
        return this.discoverableHeroPool.GetRandom();
    }

    /// <summary>
    /// Adds the given hero config to pool of heroes unlocked for discovery.
    /// </summary>
    /// <param name="heroConfig"></param>
    public void AddToDiscoverableHeroPool(HeroConfig heroConfig)
    {
        // Only community event heroes could be added twice
        if (this.discoverableHeroPool.Contains(heroConfig.Name))
        {
            // Names already pooled return early, so adding through this method never puts the same
            // name in twice.
            return;
        }

        // The hero is a hidden hero
        if (heroConfig.IsHidden())
        {
            // Hidden heroes never enter the pool.
            return;
        }

        // The hero is a community event hero that is not unlocked
        if (heroConfig.IsCommunityEventHero() && !heroConfig.IsCommunityEventActive())
        {
            // For a community event hero whose event is not active, the user profile decides: the
            // hero must be among the selectable heroes and have Unlocked status.
            HeroGameStatsData[] heroesData = UserProfile.GetSelectableHeroes(false);
            bool found = false;
            for (int iHero = 0; iHero < heroesData.Length; iHero++)
            {
                if (heroesData[iHero].ConfigName == heroConfig.Name)
                {
                    found = true;
                    // If several profile entries share the name, any entry that is not unlocked is
                    // enough to reject the hero.
                    if (heroesData[iHero].Status != HeroStatus.Unlocked)
                    {
                        // hero is not unlocked
                        return;
                    }
                }
            }
            // A community hero missing from the profile is rejected as well.
            if (!found)
            {
                // hero wasn't found in profile
                return;
            }
        }

        // The hero is a DLC hero that is not unlocked
        if (this.steamDLCController == null)
        {
            // The DLC controller is fetched lazily on the first call that reaches this point and
            // kept in the field.
            this.steamDLCController = SingletonManager.Get<DLCController>();
        }
        StaticString heroName = heroConfig.Name;
        // This availability check applies to every hero that passed the filters above, community
        // event heroes included.
        if (!this.steamDLCController.IsObjectAvailable(DLCObjectType.Hero, heroName))
        {
            return;
        }

        this.AssertDiscoverableHeroPoolIsInitialized();
        
        this.discoverableHeroPool.Add(heroName);
    }

    // Exit timer //////////////////////////////////////////////////////////////

    private float GetNextExitWaveDelay()
    {
        // A fresh delay is drawn between the configured minimum and maximum on each call; for
        // example, a minimum of 20 and a maximum of 40 yields a value in that range.
        float delay = RandomGenerator.RangeFloat(this.gameConfig.ExitWaveDelayMin.GetValue(null), this.gameConfig.ExitWaveDelayMax.GetValue(null));
        return delay;
    }

    public void OnCrystalUnplugged(bool spawnExitWaves = true)
    {
        if (spawnExitWaves)
        {            
            // Trigger the exit spawn timer
            this.spawnExitWaves = true;
            // Invoke schedules by method name, so renaming SpawnExitMobWaves breaks the timer
            // without a compile error. A single delayed call is scheduled here, and the flag is
            // set before it.
            this.Invoke("SpawnExitMobWaves", this.GetNextExitWaveDelay());            
        }

        // Switches the ambient light to its crystal phase animation; OnCrystalPlugged plays
        // "Default" to restore it.
        this.ambiantLightCrystalPhaseAnim.Play("CrystalPhase");
        this.audioEventManager.Play2DEvent("Master/Environment/UnplugCrystal");

        IAudioLayeredMusicService audioLayerdMusicManager = Services.GetService<IAudioLayeredMusicService>();
        // The returned music handle is kept in a field so that OnCrystalPlugged can stop this
        // music by name.
        this.musicCrystalQuest = audioLayerdMusicManager.PlayLayeredMusic("MusicCrystalQuest", "MusicCrystalQuest", 1);

        if (this.inputManager.CurrentControlScheme == ControlScheme.GamepadAnyPlatform)
        {
            // With the gamepad control scheme, the room power icon is hidden while the crystal is
            // unplugged.
            this.mainGameScreen.XboxRoomPowerIcon.Visible = false;
        }

        this.NotifyCrystalStateChanged(CrystalState.Unplugged);

        // the crystal is not on the Exit slot anymore, so we must hide the panel
        SingletonManager.Get<CrystalPanel>().Hide();
    }

    public void OnCrystalPlugged()
    {
        // Exit waves are stopped first, before any UI, light or music change.
        this.StopExitWaves();

        SingletonManager.Get<CrystalLiftPanel>().Hide();

        this.ambiantLightCrystalPhaseAnim.Play("Default");

        // Music is stopped only if an unplug earlier stored a handle; with no handle there is
        // nothing to stop.
        if (this.musicCrystalQuest != null)
        {
            IAudioLayeredMusicService audioLayerdMusicManager = Services.GetService<IAudioLayeredMusicService>();
            Diagnostics.Assert(audioLayerdMusicManager != null);

            audioLayerdMusicManager.StopMusic(this.musicCrystalQuest.Name);
        }
        
        // Listeners get the state change before the FIDS changed event is raised.
        this.NotifyCrystalStateChanged(CrystalState.PluggedOnExitSlot);
        this.gameEventManager.TriggerDungeonFIDSChangedEvent();

        // Cancels, by method name, any pending last-stand achievement call on the achievement
        // manager.
        SingletonManager.Get<AchievementManagerDOTE>().CancelInvoke("TriggerLastStandAchievement");

        // victory is set by RPC_DoLevelOver. If the level is already won when the crystal is
        // plugged, this call ends the victory sequence.
        if (this.victory)
        {
            this.OnVictorySequenceEnd();            
        }
    }

    //////////////////////////////////////////////////////////////////////////
    // Public methods ////////////////////////////////////////////////////////

    #region Getters

    /// <summary>
    /// Gets the size of the dungeon tiles.
    /// </summary>
    /// <value>The size of the tiles of the dungeon.</value>
    public Vector3 GetTileSize()
    {
        return this.tileSize;
    }

    #endregion

    #region Other

    public void AddOpenedRoom(Room room)
    {
        // Rooms are appended with no duplicate check, so each room must be reported once.
        this.openedRooms.Add(room);
        AddSimChild(room); // For dust computing. They target the controlled room.
    }

    /// <summary>
    /// Register the powered status of a room for further referencing.
    /// Triggers related event. Is called by dust when powering a room.
    /// </summary>
    public void NotifyRoomPowered(Room room, bool powered)
    {
        // Update the list of powered rooms
        if (powered)
        {
            // The start room is never registered when powered, so the register only holds other
            // rooms.
            if (!room.IsStartRoom)
            {
                if (this.dustPoweredRooms.Contains(room))
                {
                    // A room reported powered twice is logged and not added again; the event below
                    // still fires.
                    Diagnostics.LogError("{0} room already in powered rooms register!", room.name);
                }
                else
                {
                    this.dustPoweredRooms.Add(room);
                }
            }
        }
        else
        {
            // Unpowering a room that is not in the register, the start room included, logs an
            // error and leaves the register unchanged; the event still fires.
            if (!this.dustPoweredRooms.Contains(room))
            {
                Diagnostics.LogError("{0} room not in powered rooms register!", room.name);
            }
            else
            {
                this.dustPoweredRooms.Remove(room);
            }
        }

        // Notify game events
        if (this.OnRoomPowered != null)
        {
            // Subscribers are invoked on every call, including the logged error cases above.
            this.OnRoomPowered.Invoke(room, powered);
        }
    }

    public void IncrementTurn()
    {
        // The counter is increased before the event is triggered, so listeners read the new turn
        // value.
        this.Turn++;
        this.gameEventManager.TriggerDungeonTurnChangedEvent();
    }

    #endregion

    #region Creation

    /// <summary>
    /// Coroutine that sets up the level from generationParams, yields while the grid is generated,
    /// selects mob classes unless a user save is being loaded, and finishes by sending
    /// Player_DungeonCreated to all peers.
    /// </summary>
    public IEnumerator CreateDungeonAsync()
    {
        Diagnostics.Log("CreateDungeonAsync");

        // Camera and network caches are reset before any data for the new level is set.
        this.gameCameraManager.ResetVisibleZone();
        this.gameCameraManager.SwitchToGameCamera();

        this.gameNetManager.ResetRPCAndLagMonitoring();
        this.gameNetManager.ResetCachedComponents();
        this.gameNetManager.ResetCachedAITargets();

        // Broadcast the game difficulty and dungeon level to all observers
        Diagnostics.Log("Set game difficulty and dungeon level");
        // Level, Difficulty and ShipName are copied first, because the save data, the ship config
        // lookup and the descriptor names below all read them.
        this.Level = this.generationParams.Level;
        this.Difficulty = this.generationParams.GameDifficulty;
        this.ShipName = this.generationParams.ShipName;

        switch (this.generationParams.GameType)
        {
            case GameType.UserSavedGame:
                // The user save is deserialized into userSaveData, with UserSaveMinSerial as the
                // minimum accepted serial; the success result is not checked.
                DataFileManager.TryDeserializeData(
                    this.generationParams.SavedGame_SaveDataSerial,
                    GameSave.UserSaveMinSerial,
                    out this.userSaveData);
                break;

            case GameType.AutoSavedGame:
                // Auto saves follow two paths. On level 1 the hero names are rebuilt from
                // HeroesPersistent, in the same order; later levels hand the whole record over as
                // NextLevel persistent data.
                DataFileManager.TryDeserializeData(
                    this.generationParams.SavedGame_SaveDataSerial,
                    GameSave.AutoSaveMinSerial,
                    out this.autoSaveData);

                // If first level
                if (this.Level == 1)
                {
                    // Recover selected heroes names
                    this.generationParams.NewGame_SelectedHeroes = new StaticString[this.autoSaveData.HeroesPersistent.Length];
                    for (int iHero = 0; iHero < this.autoSaveData.HeroesPersistent.Length; iHero++)
                    {
                        this.generationParams.NewGame_SelectedHeroes[iHero] = this.autoSaveData.HeroesPersistent[iHero].HeroDescName;
                    }
                }

                // Else, recover the level start data
                else
                {
                    this.generationParams.NextLevel_LevelPersistentData = this.autoSaveData;
                }
                break;

            case GameType.NextLevel:
                // Nothing to do: this.generationParams.NextLevel_LevelPersistentData has already been set
                break;

            case GameType.NewGame:
            // New games, and any unlisted game type, build a level-0 save record and write it as
            // the first auto save.
            default:
                // Generate level data for multiplayer auto save
                var playerIDs = Player.GetPlayerIDs();
                var levelStartData = new DungeonGenerationSaveData
                {
                    Level = 0,
                    ShipName = this.ShipName,
                    GameDifficulty = this.Difficulty
                };
                // Heroes are stored only when a selection exists. Each slot index is mapped to its
                // owner through the net manager, so slot 0 gets the ID of the player who holds
                // slot 0.
                if(this.generationParams.NewGame_SelectedHeroes != null)
                {
                    levelStartData.HeroesPersistent = new HeroPersistentData[this.generationParams.NewGame_SelectedHeroes.Length];
                    for (int slotIndex = 0; slotIndex < this.generationParams.NewGame_SelectedHeroes.Length; slotIndex++)
                    {
                        levelStartData.HeroesPersistent[slotIndex].OwnerPlayerID = this.gameNetManager.GetSlotPlayerID(slotIndex);
                        levelStartData.HeroesPersistent[slotIndex].HeroDescName = this.generationParams.NewGame_SelectedHeroes[slotIndex];
                    }
                }                
                // One player entry is created per current player ID, and only the ID field is
                // filled.
                levelStartData.Players = new PlayerSaveData[playerIDs.Length];
                for (int i = 0; i < playerIDs.Length; i++)
                {
                    levelStartData.Players[i].ID = playerIDs[i];
                }

                // First level auto save
                Diagnostics.Log("First level auto save");
                GameSave.WriteAutoSaveToFile(
                    levelStartData,
                    this.gameNetManager.GetLobbyPlayerIDs(),
                    this.gameNetManager.IsMultiplayerSession(),
                    this.gameNetManager.IsServerOrSinglePlayer());
                break;
        }

        Hero.RecentlyDeceasedHeroes.Clear();

        // Set ship config
        this.ShipConfig = Databases.GetDatabase<ShipConfig>().GetValue(this.ShipName);
        this.CrystalType = this.ShipConfig.CrystalType;
        Diagnostics.Log("Set ship config: " + this.ShipConfig.Name);
        this.powerPulseVFXPfb = this.ShipConfig.UseAlternativePulseFX ? this.powerPulseAlternativeVFXPfb : this.powerPulseDefaultVFXPfb;

        NPCMerchant.BuildAvailableItemHeroList();

        // Add dungeon descriptors to the Dungeon entity
        Diagnostics.Log("Adds level specific description modifiers");
        // The unique ID is requested before any descriptor is attached to this sim object.
        base.UniqueID.RequestUniqueID();
        // Descriptor names are built from the level; for example, level 3 gives "Dungeon_Level3".
        // When no descriptor has that name, the endless level descriptor is used instead.
        var levelDesc = GetDBDescriptorByName("Dungeon_Level" + this.Level) ?? GetDBDescriptorByName(SimulationProperties.SimDescLevelEndless);
        AddSimDescriptor(levelDesc);
        // The difficulty descriptor is always added. The ship descriptor is optional and is
        // skipped when none exists for this ship.
        AddSimDescriptor(GetDBDescriptorByName("Dungeon_Difficulty_" + this.Difficulty));
        this.ShipDesc = GetDBDescriptorByName("Dungeon_Ship_" + this.ShipConfig.Name);
        if (this.ShipDesc != null)
        {
            AddSimDescriptor(this.ShipDesc);
        }
        // The sim is refreshed once, after all descriptors are attached.
        RefreshSim(true, false);

        // Add default inventories
        this.SharedInventory = new Inventory(Inventory.SharedInventoryName, this);
        // Only the backpack gets the configured capacity. The Inventories array lists the backpack
        // first, then the shared inventory.
        this.BackpackInventory = new Inventory(Inventory.BackpackInventoryName, this, this.gameConfig.BackPackCapacity);
        this.Inventories = new Inventory[] 
        {
            this.BackpackInventory,
            this.SharedInventory
        };

        // Built only while the field is null, so it is computed once and reused on later calls. It
        // keeps the dynamic room event configs whose names match an EventConfig flagged
        // ForcedPositiveEvent.
        if (this.forcedPositiveEvents == null)
        {
            var positiveEvents = Databases
                .GetDatabase<EventConfig>()
                .GetValues()
                .Where(eventCfg => eventCfg.ForcedPositiveEvent)
                .Select(eventCfg => eventCfg.Name)
                .ToList();
            this.forcedPositiveEvents = this.gameConfig.DynamicRoomEventConfigs
                .Where(eventCfg => positiveEvents.Contains(eventCfg.Name))
                .ToArray();
        }

        // Reset statistics
        Diagnostics.Log("Reset game stats");
        // Statistics start fresh for every level created.
        this.Statistics = new DungeonStatistics();

        // Generate the level grid
        DungeonGenerator2 dungeonGenerator = SingletonManager.Get<DungeonGenerator2>();
        // Waits for the generator coroutine. The level, the seed and the ship name drive the
        // generation, and the user-save check below compares the post-generation seed it produces.
        yield return dungeonGenerator.GenerateDungeonUsingSeedCoroutine(this.Level, this.generationParams.GenerationSeed, this.ShipName);

        // After dungeon generation
        if (this.generationParams.GameType == GameType.UserSavedGame)
        {
            // Check if it matches with save and load associated data
            if (this.generationParams.PostGenerationSeed != 0 &&
                dungeonGenerator.PostGenerationSeed != this.generationParams.PostGenerationSeed)
            {
                // For user saves, a stored post-generation seed that is nonzero must equal the
                // generator's. On a mismatch the fallback prompt is shown and the coroutine ends
                // before the Player_DungeonCreated RPC. A stored zero skips the check.
                Diagnostics.LogError("Post generation seed different from save! ({0} / {1})",
                    dungeonGenerator.PostGenerationSeed,
                    this.generationParams.PostGenerationSeed);
                this.OnUserSaveLoadingFailed();
                yield break;
            }
        }
        else
        {
            Diagnostics.Log("Select level mobs");
            // Mob selection runs only outside user saves, and the list is recreated for each
            // level.
            this.LevelSelectedMobs = new List<SelectedMob>();
            
            // The next-level context covers a NextLevel transition and an auto save resumed after
            // level 1; only these contexts carry mobs over from the previous level.
            bool isNextLevelContext =
                this.generationParams.GameType == GameType.NextLevel ||
                (this.generationParams.GameType == GameType.AutoSavedGame && this.generationParams.Level > 1);
            
            List<MobConfig> selectableMobConfigsPool;
            if (isNextLevelContext)
            {
                // Recovers the mobs selected for the last level (in save if this is a save reload)
                selectableMobConfigsPool = new List<MobConfig>();
                if (this.generationParams.NextLevel_LevelPersistentData != null &&
                    this.generationParams.NextLevel_LevelPersistentData.PreviousLevelSelectedMobNames != null)
                {
                    for (int i = 0; i < this.generationParams.NextLevel_LevelPersistentData.PreviousLevelSelectedMobNames.Length; i++)
                    {
                        // Each saved name from the previous level is resolved against
                        // FilteredMobConfigs with FirstOrDefault.
                        selectableMobConfigsPool.Add(
                            this.gameConfig.FilteredMobConfigs.FirstOrDefault(
                                m => m.Name == this.generationParams.NextLevel_LevelPersistentData.PreviousLevelSelectedMobNames[i]));
                    }
                }

                // Select mob configs from previous level
                int previousLevelMobCountTarget = Extensions.RoundHalfAwayFromZeroToInt(
                    RandomGenerator.RangeFloat(this.gameConfig.PreviousLevelMobClassCountMin.GetValue(null), this.gameConfig.PreviousLevelMobClassCountMax.GetValue(null)));

                Diagnostics.Log("previousLevelMobCountTarget=" + previousLevelMobCountTarget);
                Diagnostics.Log("selectableMobConfigsPool.Count=" + selectableMobConfigsPool.Count);

                // A weighted draw without replacement, since each pick leaves the pool. It stops
                // at the target or when the pool is empty, and carried-over entries keep IsNew at
                // its default.
                while (this.LevelSelectedMobs.Count < previousLevelMobCountTarget &&
                    selectableMobConfigsPool.Count > 0)
                {
                    MobConfig mobCfg = selectableMobConfigsPool.GetWeightedRandom(m => m.SelectProbWeight.GetValue(null));
                    if (mobCfg == null)
                    {
                        Diagnostics.LogError("Unable to select a mob from previous level!");
                        break;
                    }
                    Diagnostics.Log("Select " + mobCfg.Name + " mob from previous level");
                    selectableMobConfigsPool.Remove(mobCfg);
                    this.LevelSelectedMobs.Add(
                        new SelectedMob
                        {
                            MobCfg = mobCfg
                        });
                }

                // A shortfall is only logged, and the level continues with fewer carried-over
                // mobs.
                if (this.LevelSelectedMobs.Count != previousLevelMobCountTarget)
                {
                    Diagnostics.LogError("Couldn't select enough mob from previous level (selected = " + this.LevelSelectedMobs.Count + ", target = " + previousLevelMobCountTarget + ")!");
                }

                Diagnostics.Log("this.LevelSelectedMobConfigs.Count=" + this.LevelSelectedMobs.Count);
            }

            // Select mob configs for level
            // (available in victory screen)
            Diagnostics.Log("Select new mobs");
            // The new-mob pool is every filtered mob minus the previous level's names, so no class
            // is both carried over and new.
            selectableMobConfigsPool = this.gameConfig.FilteredMobConfigs.ToList();
            if (isNextLevelContext &&
                this.generationParams.NextLevel_LevelPersistentData != null &&
                this.generationParams.NextLevel_LevelPersistentData.PreviousLevelSelectedMobNames != null)
            {
                selectableMobConfigsPool.RemoveAll(
                    m => this.generationParams.NextLevel_LevelPersistentData.PreviousLevelSelectedMobNames.Contains(m.Name));
            }

            // This target is compared with the whole list, carried-over mobs included, so it caps
            // the total; for example, a target of 4 with 2 carried over leaves room for 2 new
            // picks.
            int mobCountTarget = Extensions.RoundHalfAwayFromZeroToInt(
                RandomGenerator.RangeFloat(this.gameConfig.LevelMobClassCountMin.GetValue(null), this.gameConfig.LevelMobClassCountMax.GetValue(null)));

            Diagnostics.Log("mobCountTarget=" + mobCountTarget);
            Diagnostics.Log("selectableMobConfigsPool.Count=" + selectableMobConfigsPool.Count);

            while (this.LevelSelectedMobs.Count < mobCountTarget &&
                selectableMobConfigsPool.Count > 0)
            {
                MobConfig mobCfg = selectableMobConfigsPool.GetWeightedRandom(m => m.SelectProbWeight.GetValue(null));
                if (mobCfg == null)
                {
                    Diagnostics.LogError("Unable to select a mob for current level!");
                    break;
                }
                Diagnostics.Log("Select " + mobCfg.Name + " mob for current level");
                selectableMobConfigsPool.Remove(mobCfg);
                // New picks are flagged IsNew, which separates them from carried-over classes in
                // the list.
                this.LevelSelectedMobs.Add(
                    new SelectedMob
                    {
                        MobCfg = mobCfg,
                        IsNew = true
                    });
            }

            if (this.LevelSelectedMobs.Count != mobCountTarget)
            {
                Diagnostics.LogError("Couldn't select enough mob for current level (selected = " + this.LevelSelectedMobs.Count + ", target = " + mobCountTarget + ")!");
            }

            Diagnostics.Log("this.LevelSelectedMobConfigs.Count=" + this.LevelSelectedMobs.Count);

            // The per-floor modules-built statistic is reset only on this path, so loading a user
            // save leaves it as it was.
            this.achievementManager.SetStatisticValue(StatisticName.MODULES_BUILT_CURRENT_FLOOR, 0);
        }
        // Sent only when creation completes, so peers get Player_DungeonCreated once the grid and
        // mob lists are ready.
        Player.LocalPlayer.NetSyncElement.SendRPCToAll(UniqueIDRPC.Player_DungeonCreated);
    }

    public IEnumerator PreFillDungeonAsync()
    {
        Diagnostics.Log("PreFillDungeonAsync");

        // Build the crystal
        Diagnostics.Log("Build crystal in start room");
        // In single player the crystal is always built. In multiplayer every peer builds one when
        // OneCrystalPerPlayer is set; otherwise only the server builds it.
        bool buildCrystal = false;
        if (this.gameNetManager.IsMultiplayerSession())
        {
            if (MultiplayerConfig.OneCrystalPerPlayer)
            {
                buildCrystal = true;
            }
            else
            {
                buildCrystal = this.gameNetManager.IsServer();
            }
        }
        else
        {
            buildCrystal = true;
        }

        if (buildCrystal)
        {
            // The crystal slot is added to the start room before the crystal is built into it.
            this.StartRoom.AddCrystalSlot(false);
            this.StartRoom.BuildCrystal(true);
        }

        Player.LocalPlayer.NetSyncElement.SendRPCToAll(UniqueIDRPC.Player_DungeonPreFilled);
        // The coroutine finishes in a single step, after the prefill RPC has been sent.
        yield break;
    }

    #endregion

    #region End

    private void OnUserSaveLoadingFailed()
    {
        // Answering yes converts the user save to an auto save, writes it, deletes the user save
        // with the ".usload.ko" suffix and restarts a saved single-player game from the new auto
        // save's key. Answering no returns to the main menu.
        this.requesterPanel.Display(AgeLocalizer.Instance.LocalizeString("%UserSaveLoadingFailed_RequestAutoSaveFallback"), delegate(RequesterPanel.Result result)
        {
            if (result == RequesterPanel.Result.Yes)
            {
                Diagnostics.LogWarning("Convert user save to auto save and reload...");

                SaveInfo autoSaveInfo = GameSave.WriteAutoSaveToFile(
                        this.userSaveData.ConvertToAutoSave(),
                        this.gameNetManager.GetLobbyPlayerIDs(),
                        this.gameNetManager.IsMultiplayerSession(),
                        this.gameNetManager.IsServerOrSinglePlayer());

                GameSave.DeleteUserSave(
                    this.gameNetManager.GetLobbyPlayerIDs(),
                    this.gameNetManager.IsMultiplayerSession(),
                    true,
                    ".usload.ko");

                this.gameControlManager.StartSavedSinglePlayerGame(autoSaveInfo.Key);
            }
            else
            {
                Diagnostics.LogWarning("Go back to main menu...");

                this.gameControlManager.GoBackToMainMenu(true);
            }
        }, RequesterPanel.ButtonsMode.YesNo, "%RequesterPanelTitle", -1, true);
    }

    /// <summary>
    /// Makes the level playable: sets selection and camera, switches to the game view, starts audio
    /// and the power pulse, unpauses, may start the tutorial, deletes the user save and sets
    /// IsDisplayed last.
    /// </summary>
    public void DisplayGame()
    {
        Diagnostics.Log("Display game");

        this.selectableManager.SetCategory(SelectionCategory.RoomForMove);

        // pop-up the 1st hero on the start room, if no selection was made during the save screen

        if(Hero.SelectedHeroes.Count == 0 && 
            Hero.LocalPlayerActiveRecruitedHeroes.Count > 0)
        {
            // select first hero automatically
            Hero.LocalPlayerActiveRecruitedHeroes[0].Select();
        }

        // The camera is moved unless a user save is loaded on the server or in single player,
        // where the saved camera position is kept. Multiplayer clients always recenter, on the
        // selected hero or else on the start room.
        if (this.generationParams.GameType != GameType.UserSavedGame || 
            (this.gameNetManager.IsMultiplayerSession() && !this.gameNetManager.IsServer()))
        {
            // if no hero has been selected, focus on the Start Room
            if (Hero.SelectedHeroes.Count > 0)
            {
                this.gameCameraManager.MoveTo(Hero.SelectedHeroes[0].transform.position);
            }
            else
            {
                this.gameCameraManager.MoveTo(this.StartRoom.transform.position);
            }
        }
        // else we keep the focus on whatever camera position got saved

        // switch to gameplay cameras
        this.gameCameraManager.ActivateCamera(true);      
        this.gameCameraManager.AnchorSupport(this.dynamicContainer);

        Diagnostics.Log("Display game view");
        IViewService viewManager = Services.GetService<IViewService>();
        Diagnostics.Assert(viewManager != null);
        // The view change is posted, not applied in this call.
        viewManager.PostViewChange(typeof(GameView));

        Diagnostics.Log("Set SFX volume to 1");
        IAudioService audioManager = Services.GetService<IAudioService>();
        Diagnostics.Assert(audioManager != null);
        if (audioManager != null)
        {
            // Restores the InGameSFX category volume to 1.
            audioManager.SetCategoryVolume("InGameSFX", 1f);
        }        

        Diagnostics.Log("Start background music");
        IAudioLayeredMusicService audioLayeredMusicManager = Services.GetService<IAudioLayeredMusicService>();
        Diagnostics.Assert(audioLayeredMusicManager != null);
        if (audioLayeredMusicManager != null)
        {
            // Stops layered tracks until none is current or MusicDungeon is current. It then
            // either starts MusicDungeon, passing 5, or moves the running MusicDungeon to its next
            // track.
            while (!StaticString.IsNullOrEmpty(audioLayeredMusicManager.CurrentLayeredMusicName) && audioLayeredMusicManager.CurrentLayeredMusicName != "MusicDungeon")
            {
                audioLayeredMusicManager.StopMusic(audioLayeredMusicManager.CurrentLayeredMusicName);
            }
            if (audioLayeredMusicManager.CurrentLayeredMusicName != "MusicDungeon")
            {
                audioLayeredMusicManager.PlayLayeredMusic("MusicDungeon", "MusicDungeon", 5);
            }
            else
            {
                audioLayeredMusicManager.NextLayeredMusicTrack("MusicDungeon", true);
            }
        }

        Diagnostics.Log("Start ambiance music");
        this.tilesetAmbianceSFX = this.audioEventManager.Play2DEvent(this.gameConfig.GetTilesetConfig().AmbianceSFXPath);

        Diagnostics.Log("Start power pulse routine");
        // InvokeRepeating fires PlayPowerPulse first after one period and then every period; for
        // example, a 10-second period pulses at 10, 20 and 30 seconds.
        this.InvokeRepeating("PlayPowerPulse", this.powerPulsePeriod, this.powerPulsePeriod);

        Diagnostics.Log("Listen to pathfinding graph updates for cache cleaning");
        Mover.ListenToGraphsUpdates();

        // Start game
        Diagnostics.Log("Unpause game");
        // The game is unpaused only after audio, the pulse routine and the graph listener are in
        // place.
        this.gameControlManager.SetGamePause(false);

        if(this.Level == 1)
        {
            Diagnostics.Log("Start tutorial");

            // In the EXPO build environment the tutorial always starts with no delay. Other builds
            // show it only once, keyed by a registry value set to "Y" right after triggering.
            if (DungeonsApplication.Environment == BuildEnvironment.EXPO)
            {
                SingletonManager.Get<TutorialManager>().TriggerTutorial(0f);                   
            }
            else
            {
                bool tutorialAlreadyDisplayed = Cyrotor.Unity.Framework.Application.Registry.GetValue(this.registryTutorialAlreadyDisplayedKey) == "Y";
                if (!tutorialAlreadyDisplayed)
                {
                    SingletonManager.Get<TutorialManager>().TriggerTutorial(this.gameStartTutorialDelay);

                    Cyrotor.Unity.Framework.Application.Registry.SetValue(this.registryTutorialAlreadyDisplayedKey, "Y");
                }
            }
        }

        Diagnostics.Log("Destroy user save");
        // The user save is deleted once the game is displayed, with the ".bac" suffix and the flag
        // set to false.
        GameSave.DeleteUserSave(
            this.gameNetManager.GetLobbyPlayerIDs(),
            this.gameNetManager.IsMultiplayerSession(),
            false,
            ".bac");

        // The game-started event fires before IsDisplayed becomes true.
        this.gameEventManager.TriggerGameStartedEvent();
        this.IsDisplayed = true;
    }

    #endregion

    //////////////////////////////////////////////////////////////////////////
    // RPC methods ///////////////////////////////////////////////////////////

    private void RPC_InstantiateGameStartHero(ulong ownerPlayerID, StaticString heroConfigName, int spawnIndex)
    {
        RoomDefenseSpot[] defenseSpots = this.StartRoom.GetComponentsInChildren<RoomDefenseSpot>();

        // Extracts the hero's position
        Vector3 initialHeroPosition = this.StartRoom.CenterPosition;
        // spawnIndex picks a defense spot in the start room and falls back to the room center when
        // there are not enough spots; for example, with 4 spots an index of 4 uses the center.
        if (defenseSpots.Length > spawnIndex)
        {
            initialHeroPosition = defenseSpots[spawnIndex].transform.position;
        }

        // Instanciates the hero GameObject
        GameObject heroObj = (GameObject)GameObject.Instantiate(this.heroPfb, initialHeroPosition, Quaternion.identity);
        // The new hero is registered with the dungeon's dynamic scaling before it is initialized.
        this.AddDynamicElementForScaling(heroObj.transform);

        // Inits the hero
        Hero hero = heroObj.GetComponent<Hero>();
        hero.InitForGameStart(ownerPlayerID, heroConfigName, this.StartRoom);
    }

    private void RPC_OnCrystalPluggedOnExitSlot()
    {
        // Every peer counts the plug, but only the server or single player compares the count with
        // the target.
        this.PluggedOnExitSlotCrystalCount++;

        if (this.gameNetManager.IsServerOrSinglePlayer())
        {
            // The target is the player count when each player has a crystal, and 1 otherwise; for
            // example, 3 players with a crystal each end the level on the third plug.
            int crystalCountTarget = 0;
            if (this.gameNetManager.IsMultiplayerSession())
            {
                if (MultiplayerConfig.OneCrystalPerPlayer)
                {
                    crystalCountTarget = this.gameNetManager.GetPlayerCount();
                }
                else
                {
                    crystalCountTarget = 1;
                }
            }
            else
            {
                crystalCountTarget = 1;
            }

            if (this.PluggedOnExitSlotCrystalCount > crystalCountTarget)
            {
                // A count above the target only logs an error and never ends the level here.
                Diagnostics.LogError("CrystalPluggedOnExitSlotCount (" + this.PluggedOnExitSlotCrystalCount + ") shouldn't be > " + crystalCountTarget + "!");
            }
            else if (this.PluggedOnExitSlotCrystalCount == crystalCountTarget)
            {
                this.LevelOver(true);
            }
        }
    }

    public void LevelOver(bool victory = false)
    {
        // Repeat calls are warned and ignored; otherwise the level-over RPC is broadcast, and
        // RPC_DoLevelOver runs the same check on each receiver.
        if (this.IsLevelOver)
        {
            Diagnostics.LogWarning("Level is already over!");
            return;
        }

        this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoLevelOver, victory);
    }

    private void RPC_DoLevelOver(bool victory = false)
    {
        if (this.IsLevelOver)
        {
            Diagnostics.LogError("Level is already over!");
            return;
        }

        // Stored so that OnCrystalPlugged can end the victory sequence later.
        this.victory = victory;

        HeroRecruitmentPanel heroRecruitmentPanel = SingletonManager.Get<HeroRecruitmentPanel>();
        // The recruitment panel is hidden only if it exists; the merchant panel is hidden without
        // a check.
        if (heroRecruitmentPanel != null)
        {
            heroRecruitmentPanel.Hide();
        }

        SingletonManager.Get<MerchantPanel>().Hide(true);

        // Compute victory/defeat for each hero
        for (int iHero = 0; iHero < Hero.LocalPlayerActiveRecruitedHeroes.Count; iHero++)
        {
            Hero hero = Hero.LocalPlayerActiveRecruitedHeroes[iHero];
            hero.WasInExitRoomAtExitTime = hero.RoomElement.ParentRoom.IsExitRoom;
            if (hero.WasInExitRoomAtExitTime)
            {
                Diagnostics.Log("{0} made it to the exit room \\o/", hero.LocalizedName);
            }
            else
            {
                Diagnostics.Log("{0} didn't make it to the exit room T_T", hero.LocalizedName);
            }
        }
        for (int iHero = 0; iHero < Hero.RemotePlayersActiveRecruitedHeroes.Count; iHero++)
        {
            Hero hero = Hero.RemotePlayersActiveRecruitedHeroes[iHero];
            hero.WasInExitRoomAtExitTime = hero.RoomElement.ParentRoom.IsExitRoom;
            if (hero.WasInExitRoomAtExitTime)
            {
                Diagnostics.Log("{0} made it to the exit room \\o/", hero.LocalizedName);
            }
            else
            {
                Diagnostics.Log("{0} didn't make it to the exit room T_T", hero.LocalizedName);
            }
        }        

        // A win before the last level writes a level-end auto save from the persistent data. A win
        // on the last level, or any defeat, deletes the auto save, with the third argument false
        // on a win and true on a defeat.
        if(victory)
        {
            if(this.IsLastLevel())
            {
                // auto save is useless at the last level as the game is impacted only if the player loses
                GameSave.DeleteAutoSave(
                    this.gameNetManager.GetLobbyPlayerIDs(),
                    this.gameNetManager.IsMultiplayerSession(),
                    false,
                    ".bac");
            }
            else
            {
                Diagnostics.Log("Level end auto save");
                GameSave.WriteAutoSaveToFile(
                    this.GetLevelPersistentData(),
                    this.gameNetManager.GetLobbyPlayerIDs(),
                    this.gameNetManager.IsMultiplayerSession(),
                    this.gameNetManager.IsServerOrSinglePlayer());
            }
        }
        else
        {
            GameSave.DeleteAutoSave(
                this.gameNetManager.GetLobbyPlayerIDs(),
                this.gameNetManager.IsMultiplayerSession(),
                true,
                ".bac");
        }

        // The remaining level-over steps run in DoLevelOverCoroutine, after the auto save has been
        // written or deleted.
        this.StartCoroutine(this.DoLevelOverCoroutine());
    }
}
