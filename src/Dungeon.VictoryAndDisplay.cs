/*
 * Handles the end of a dungeon level, the display helpers for scaled scene content, and the static
 * parameters used to build the next dungeon. On the host or in single player, a level ends through
 * DoLevelOverCoroutine; on a victory the last level also goes through
 * OnVictorySequenceEndCoroutine, which records achievements, shows the lift and sends analytics.
 * Spawned markers, loot and effects are parented under containers whose scale is applied once by
 * AssertElementsAreScaled, and GetSqrDistance divides that scale back out. The static Prepare and
 * Set methods fill the shared nextDungeonGenerationParams, which must be set before the next
 * dungeon is generated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.XboxOne;
using FMOD;
using UnityEngine;

public partial class Dungeon : SimMonoBehaviour
{
    public bool IsLastLevel()
    {
        // A LevelCount of -1 means the ship has no final level, so this is then always false; with
        // LevelCount 12 it is true only on level 12.
        return ShipConfig.LevelCount != -1 && Level == ShipConfig.LevelCount;
    }

    private IEnumerator DoLevelOverCoroutine()
    {
        // The flag set just below stops a second call from counting level time twice or showing
        // the end screens twice.
        if (IsLevelOver)
        {
            Diagnostics.LogError("Level is already over!");
            yield break;
        }

        IsLevelOver = true;
        // Level time is measured from GameStartTime, and the same value is also added to the
        // running total for the game.
        float levelTime = Time.time - GameStartTime;
        Statistics.SetStat(DungeonStatistics.Stat_LevelTime, levelTime);
        Statistics.IncrementStat(DungeonStatistics.Stat_GameTime, levelTime);
        StopExitWaves();
        // A paused game has timeScale 0, and the WaitForSeconds in the defeat branch uses scaled
        // time, so the game is unpaused first.
        if (Time.timeScale == 0f)
        {
            gameControlManager.SetGamePause(paused: false);
        }

        IAudioService service = Services.GetService<IAudioService>();
        Diagnostics.Assert(service != null);
        if (service != null)
        {
            // Mutes the in-game sound effects category while the end sequence plays.
            service.SetCategoryVolume("InGameSFX", 0f, 1f);
        }

        if (tilesetAmbianceSFX != null)
        {
            tilesetAmbianceSFX.stop();
        }

        if (victory)
        {
            Diagnostics.Assert(musicCrystalQuest != null, "musicCrystalQuest is null");
            if (musicCrystalQuest != null)
            {
                musicCrystalQuest.KeyOff();
                musicCrystalQuest = null;
            }

            // Loops over a snapshot array, so changes to the live hero list during the loop do not
            // affect which heroes are visited.
            Hero[] activeRecruitedHeroesCopy = Hero.LocalPlayerActiveRecruitedHeroes.ToArray();
            Hero heroCarryingCrystal = null;
            int heroCount = activeRecruitedHeroesCopy.Length;
            for (int heroIndex = 0; heroIndex < heroCount; heroIndex++)
            {
                Hero hero = activeRecruitedHeroesCopy[heroIndex];
                // Heroes outside the exit room when the level ended are counted as dead and change
                // the hero-death statistic by -1.
                if (!hero.WasInExitRoomAtExitTime)
                {
                    Hero.DeadHeroes.Add(hero);
                    achievementManager.AddToStatistic(StatisticName.HERO_DEATH_NEGATIVE, -1f);
                }

                hero.HealthCpnt.IsInvincible = true;
                hero.AICpnt.IsActive = false;
                hero.MoverCpnt.StopMove();
                // Every hero is frozen except the crystal carrier, which keeps CanMove so it can
                // walk the crystal to the exit room's first crystal slot. If several heroes report
                // HasCrystal, the last one in the loop wins.
                if (hero.HasCrystal)
                {
                    heroCarryingCrystal = hero;
                }
                else
                {
                    hero.MoverCpnt.CanMove = false;
                }
            }

            // Leaves the tactical map first, so the focus below moves the game camera.
            if (gameCameraManager.IsTacticalMapActive())
            {
                gameCameraManager.SwitchToGameCamera();
            }

            gameCameraManager.Focus(ExitRoom.CenterPosition, LerpType.OverSpeed, -1f);
            if (heroCarryingCrystal != null)
            {
                heroCarryingCrystal.MoveToCrystalSlot(ExitRoom.CrystalModuleSlots[0]);
            }
        }
        else
        {
            // The multiplayer state is read before the wait; it decides whether the high score is
            // recorded as single player.
            bool multiplayer = SingletonManager.Get<GameNetworkManager>().IsMultiplayerSession();
            yield return new WaitForSeconds(gameOverScreenDisplayDelay);
            OnLevelEndDisplay();
            gameOverPanel.Show();
            UserProfile.AddHighScore(false, !multiplayer);
        }

        // Runs on both outcomes. On a defeat it runs only after the game-over panel has been
        // shown, because of the wait above.
        GoogleAnalyticsManager googleAnalyticsManager = SingletonManager.Get<GoogleAnalyticsManager>();
        if (googleAnalyticsManager != null)
        {
            googleAnalyticsManager.SendEndLevelMetrics();
            if (!victory)
            {
                googleAnalyticsManager.SendGameOverMetrics("Game Over");
            }
        }
    }

    public void OnVictorySequenceEnd()
    {
        // Runs the rest of the victory sequence as a coroutine so it can wait before showing the
        // end screens.
        StartCoroutine(OnVictorySequenceEndCoroutine());
    }

    private IEnumerator OnVictorySequenceEndCoroutine()
    {
        bool multiplayer = SingletonManager.Get<GameNetworkManager>().IsMultiplayerSession();
        // Only the host or single player kills the remaining mobs. The loop stops only once
        // ActiveMobs is empty, so each Kill has to take its mob out of that list.
        if (gameNetManager.IsServerOrSinglePlayer())
        {
            while (Mob.ActiveMobs.Count > 0)
            {
                Mob.ActiveMobs[0].HealthCpnt.Kill();
            }
        }
        CheckVictoryAchievements();
        // Levels before the last only show the lift. The last level also records the game win,
        // fires the victory event, fades out the ambiance and records a winning high score.
        if (!IsLastLevel())
        {
            yield return new WaitForSeconds(vistoryScreenDisplayDelay);
            OnLevelEndDisplay();
            lift.Show();
        }
        else
        {
            CheckWinningGameAchievements();
            gameEventManager.TriggerGameVictoryEvent();
            yield return new WaitForSeconds(vistoryScreenDisplayDelay);
            if (tilesetAmbianceSFX != null)
            {
                audioEventManager.StopEvent(tilesetAmbianceSFX, fadeOut: true);
            }

            OnLevelEndDisplay();
            lift.Show();
            UserProfile.AddHighScore(true, !multiplayer);
            GoogleAnalyticsManager googleAnalyticsManager = SingletonManager.Get<GoogleAnalyticsManager>();
            if (googleAnalyticsManager != null)
            {
                googleAnalyticsManager.SendGameOverMetrics("Victory");
            }
        }
    }

    public void StopExitWaves()
    {
        spawnExitWaves = false;
        // The exit waves repeat through Unity's Invoke by method name, so clearing the flag alone
        // would not cancel a call that is already scheduled.
        if (IsInvoking("SpawnExitMobWaves"))
        {
            CancelInvoke("SpawnExitMobWaves");
        }
    }

    public void UpdateGamePhase()
    {
        // Strategy phase needs four things at once: no live mobs, no doors opening, no events
        // triggering, and the crystal on its trolley. If any one fails, the game is in the Action
        // phase.
        if (Mob.ActiveMobs.Count < 1 && OpeningDoorCount < 1 && eventTriggeringCount < 1 && CurrentCrystalState == CrystalState.OnTrolley)
        {
            // The phase-changed event fires only on an actual change, so calling this often is
            // cheap and does not repeat events.
            if (CurrentGamePhase != GamePhase.Strategy)
            {
                Diagnostics.Log("UpdateGamePhase > Strategy");
                CurrentGamePhase = GamePhase.Strategy;
                gameEventManager.TriggerGamePhaseChangedEvent();
                Door.MultiDoorCount = 0;
                // The end-turn jingle plays only when a fight had armed it. Entering Action with
                // no mobs, such as while a door opens, does not arm it.
                if (shouldPlayEndTurnSFX)
                {
                    audioEventManager.Play2DEvent("Master/Jingles/EndTurn");
                }

                shouldPlayEndTurnSFX = false;
            }
        }
        else
        {
            if (CurrentGamePhase != GamePhase.Action)
            {
                Diagnostics.Log("UpdateGamePhase > Action");
                CurrentGamePhase = GamePhase.Action;
                gameEventManager.TriggerGamePhaseChangedEvent();
            }

            if (!shouldPlayEndTurnSFX && Mob.ActiveMobs.Count >= 1)
            {
                shouldPlayEndTurnSFX = true;
            }
        }
    }

    public float GetSqrDistance(Vector3 a, Vector3 b)
    {
        // Measures distance on the ground plane only and ignores y. It divides by containerScale,
        // so the result is in unscaled units and needs nonzero x and z scale. For example, with
        // scale (2,1,2), a at the origin and b at (4,5,6), the result is (4/2)^2 + (6/2)^2 = 13.
        return Mathf.Pow((b.x - a.x) / containerScale.x, 2f) + Mathf.Pow((b.z - a.z) / containerScale.z, 2f);
    }

    public float GetDistance(Vector3 a, Vector3 b)
    {
        return Mathf.Sqrt(GetSqrDistance(a, b));
    }

    public OffscreenMarker DisplayCrystalAndExitOffscreenMarkers(Transform exitTfm)
    {
        return DisplayOffscreenMarker(exitTfm.position, exitOffscreenMarkerData);
    }

    public void AssertElementsAreScaled()
    {
        // Applies containerScale to both containers once. The flag records this for the Add
        // methods, which rely on it.
        if (!isContainerScaled)
        {
            staticContainer.localScale = containerScale;
            dynamicContainer.localScale = containerScale;
            isContainerScaled = true;
        }
    }

    public void AddStaticElementForScaling(Transform tfm, Transform parentTfm = null)
    {
        // Setting Transform.parent keeps world scale, so Unity would shrink localScale to cancel
        // out an already scaled container. Restoring the saved local scale makes the element take
        // on the container's scale instead.
        Vector3 localScale = tfm.localScale;
        tfm.parent = (parentTfm != null) ? parentTfm : staticContainer;
        if (isContainerScaled)
        {
            tfm.localScale = localScale;
        }
    }

    public void AddDynamicElementForScaling(Transform tfm, Transform parentTfm = null)
    {
        Vector3 localScale = tfm.localScale;
        tfm.parent = (parentTfm != null) ? parentTfm : dynamicContainer;
        if (isContainerScaled)
        {
            tfm.localScale = localScale;
        }
    }

    public void NotifyCrystalStateChanged(CrystalState state)
    {
        // The state is stored before the event fires, so listeners reading CurrentCrystalState see
        // the new value. The phase is then recomputed because the crystal state is part of its
        // condition.
        CurrentCrystalState = state;
        if (OnCrystalStateChanged!=null)
        {
            OnCrystalStateChanged(state);
        }

        UpdateGamePhase();
    }

    public OffscreenMarker DisplayOffscreenMarker(Vector3 trackedPos, OffscreenMarker.OffscreenMarkerData markerData)
    {
        // The marker is created at the origin and positioned by Init from the tracked position.
        // This overload tracks a fixed point, while the one below follows a Transform.
        GameObject markerObject = (GameObject)Instantiate(offscreenMarkerPfb, Vector3.zero, Quaternion.identity);
        AddDynamicElementForScaling(markerObject.transform);
        OffscreenMarker marker = markerObject.GetComponent<OffscreenMarker>();
        marker.Init(trackedPos, markerData);
        return marker;
    }

    public OffscreenMarker DisplayOffscreenMarker(Transform trackedTfm, OffscreenMarker.OffscreenMarkerData markerData)
    {
        GameObject markerObject = (GameObject)Instantiate(offscreenMarkerPfb, Vector3.zero, Quaternion.identity);
        AddDynamicElementForScaling(markerObject.transform);
        OffscreenMarker marker = markerObject.GetComponent<OffscreenMarker>();
        marker.Init(trackedTfm, markerData);
        return marker;
    }

    public void UpdateCrystalTfm(Transform crystalTfm)
    {
        CrystalTfm = crystalTfm;
    }

    public float GetScore()
    {
        float score = 0f;
        // Score is a weighted sum of level statistics plus the food, industry and science the
        // local player has left, then scaled by the ScoreModifier property. For example, 5 opened
        // doors at 10 and 2 kills at 3, with everything else zero, gives 56; a modifier of 0.5
        // makes it 28. It is 0 when there are no statistics.
        if (Statistics != null)
        {
            score += gameConfig.OpenedDoorScore * Statistics.GetStat(DungeonStatistics.Stat_OpenedDoors);
            score += gameConfig.ActionOpenedDoorScore * Statistics.GetStat(DungeonStatistics.Stat_ActionOpenedDoors);
            score += gameConfig.GatheredFISScore * Statistics.GetStat(DungeonStatistics.Stat_GatheredFIS);
            score += (float)gameConfig.KilledMobScore * Statistics.GetStat(DungeonStatistics.Stat_KilledMobs);
            score += (float)gameConfig.LootedDustScore * Statistics.GetStat(DungeonStatistics.Stat_LootedDust);
            score += (float)gameConfig.LostHeroScore * Statistics.GetStat(DungeonStatistics.Stat_LostHeroes);
            score += (float)gameConfig.LeftOverFISScore * (Player.LocalPlayer.FoodStock + Player.LocalPlayer.IndustryStock + Player.LocalPlayer.ScienceStock);
            score *= GetSimPropertyValue(SimulationProperties.ScoreModifier);
        }

        return score;
    }

    public void SpawnDustLoot(float dustAmount, Room spawnRoom, Vector3 position)
    {
        // Like the markers, loot is parented under the dynamic container so it takes on the
        // dungeon scale.
        GameObject dustLootObject = (GameObject)Instantiate(dustLootPfb, position, Quaternion.identity);
        AddDynamicElementForScaling(dustLootObject.transform);
        dustLootObject.GetComponent<MobDustLoot>().Init(dustAmount, spawnRoom);
    }

    private void OnLevelEndDisplay()
    {
        // Disables the game camera and restores normal time before the end panels are shown.
        gameCameraManager.ActivateCamera(on: false);
        gameCameraManager.UnAnchorSupport();
        gameCameraManager.Unzoom();
        Time.timeScale = 1f;
        IsDisplayed = false;
    }

    private void PlayPowerPulse()
    {
        // Pulses play only while the crystal is on its trolley, and never above the VFX cap.
        if (CurrentCrystalState != CrystalState.OnTrolley || RoomPowerVFX.VFXCount >= maxPowerPulseVFXCount)
        {
            return;
        }

        // Works on a copy because PullRandom removes the rooms it returns, so each pulse in one
        // call targets a different room. The count is the free VFX capacity capped by the number
        // of rooms; for example, a cap of 5 with 3 active and 4 rooms gives 2.
        List<Room> poweredRooms = new List<Room>(dustPoweredRooms);
        int pulseCount = Mathf.Min(maxPowerPulseVFXCount - RoomPowerVFX.VFXCount, poweredRooms.Count);
        for (int i = 0; i < pulseCount; i++)
        {
            GameObjectPoolManager gameObjectPoolManager = SingletonManager.Get<GameObjectPoolManager>();
            GameObject pulseObject = gameObjectPoolManager.Instantiate(powerPulseVFXPfb, StartRoom.CrystalModuleSlots.GetRandom().transform.position, Quaternion.identity);
            AddDynamicElementForScaling(pulseObject.transform);
            RoomPowerVFX powerVFX = pulseObject.GetComponent<RoomPowerVFX>();
            Room room = poweredRooms.PullRandom();
            Vector3 position;
            // The pulse aims at the room's major module slot, otherwise at a random minor slot,
            // otherwise at the room centre.
            if (room.MajorModuleSlot != null)
            {
                position = room.MajorModuleSlot.transform.position;
            }
            else if (room.MinorModuleSlots.Count > 0)
            {
                position = room.MinorModuleSlots.GetRandom().transform.position;
            }
            else
            {
                position = room.CenterPosition;
            }

            powerVFX.Init(position);
        }
    }

    private void OnGameStopped(bool killAutoSave)
    {
        // Only the host or single player clears the auto-save's in-game flag, and only for a
        // started game when asked, then writes the profile to disk.
        if (killAutoSave && gameNetManager.IsServerOrSinglePlayer())
        {
            SaveInfo currentAutoSaveInfo = GetCurrentAutoSaveInfo();
            if (currentAutoSaveInfo != null && currentAutoSaveInfo.IsInGame && IsStarted)
            {
                currentAutoSaveInfo.IsInGame = false;
                UserProfile.SaveToFile();
            }
        }

        if (tilesetAmbianceSFX != null)
        {
            tilesetAmbianceSFX.stop();
        }
    }

    protected virtual void OnApplicationQuit()
    {
        SaveInfo currentAutoSaveInfo = GetCurrentAutoSaveInfo();
        // Unlike OnGameStopped, this clears the flag whatever the network role or start state.
        if (currentAutoSaveInfo != null && currentAutoSaveInfo.IsInGame)
        {
            Diagnostics.Log("Marking user as not in game anymore (application quit)");
            currentAutoSaveInfo.IsInGame = false;
            UserProfile.SaveToFile();
        }
    }

    private void OnDestroy()
    {
        if (gameEventManager != null)
        {
            // Detaches the handlers this object registered, so the event sources stop calling a
            // destroyed dungeon.
            gameEventManager.OnGameStopped -= OnGameStopped;
        }

        OnSimChildAdded -= SimMB_OnSimChildAdded;
    }

    private void CheckVictoryAchievements()
    {
        achievementManager.SetStatisticValue(StatisticName.BEST_FLOOR, Level);
        // The best-floor statistic is always set; the multiplayer one is set only in a multiplayer
        // session.
        if (SingletonManager.Get<GameNetworkManager>().IsMultiplayerSession())
        {
            achievementManager.SetStatisticValue(StatisticName.MULTIPLAYER_BEST_FLOOR, Level);
        }
    }

    private void CheckWinningGameAchievements()
    {
        if (SingletonManager.Get<GameNetworkManager>().IsMultiplayerSession())
        {
            achievementManager.IncrementStatistic(StatisticName.MULTIPLAYER_VICTORIES);
        }

        // The statistic name is built by uppercasing "VICTORY_" plus the difficulty name, so
        // StatisticName must contain a matching member for ToEnum to succeed.
        achievementManager.IncrementStatistic(("VICTORY_" + Difficulty.ToString()).ToUpper().ToEnum<StatisticName>());
        achievementManager.IncrementStatistic(StatisticName.HERO_DEATH_NEGATIVE);
        achievementManager.IncrementStatistic(StatisticName.PAUSE_USES_NEGATIVE);
        achievementManager.IncrementStatistic(StatisticName.CRYSTAL_HITS_NEGATIVE);
        if (ShipConfig.Name == "Pod")
        {
            achievementManager.IncrementStatistic(StatisticName.RECRUITMENT_NEGATIVE);
        }

        List<Hero> levelWinningHeroes = Hero.GetLevelWinningHeroes();
        // The faction and named-team checks need at least three winning heroes. The loop
        // increments the all-faction statistic once, as soon as all three factions are seen, then
        // stops.
        if (levelWinningHeroes.Count >= 3)
        {
            bool hasNative = false;
            bool hasGuard = false;
            bool hasPrisoner = false;
            for (int i = 0; i < levelWinningHeroes.Count; i++)
            {
                HeroConfig.HeroFaction faction = levelWinningHeroes[i].Config.Faction;
                hasNative |= faction == HeroConfig.HeroFaction.Native;
                hasGuard |= faction == HeroConfig.HeroFaction.Guard;
                hasPrisoner |= faction == HeroConfig.HeroFaction.Prisoner;
                if (hasNative && hasGuard && hasPrisoner)
                {
                    achievementManager.IncrementStatistic(StatisticName.EVERY_FACTION_VICTORY);
                    break;
                }
            }

            List<StaticString> currentsWinningHeroNames = levelWinningHeroes.Select((Hero hero) => hero.Config.Name).ToList();
            // All three named hero configs must be among the winners.
            if (currentsWinningHeroNames.Contains("Hero_H0025") && currentsWinningHeroNames.Contains("Hero_H0026") && currentsWinningHeroNames.Contains("Hero_H0027"))
            {
                achievementManager.IncrementStatistic(StatisticName.RESCUE_TEAM_VICTORY);
            }
        }

        // Every door counts as opened only if none were missed and none are still openable.
        if (TotalMissedDoorCount + Door.OpenableDoors.Count == 0)
        {
            achievementManager.IncrementStatistic(StatisticName.EVERY_DOOR_VICTORY);
        }

        if (lockedBluePrints.Count == 0)
        {
            achievementManager.IncrementStatistic(StatisticName.RESEARCHED_ALL);
        }

        // Ship and hero names become statistic names such as POD_VICTORY. A name with no matching
        // enum member throws ArgumentException and is only logged; if the ship name fails, no hero
        // statistics are incremented, and if a hero fails, the heroes after it are skipped.
        try
        {
            achievementManager.IncrementStatistic((ShipConfig.Name.ToString().ToUpper() + "_VICTORY").ToEnum<StatisticName>());
            foreach (Hero localPlayerActiveRecruitedHero in Hero.LocalPlayerActiveRecruitedHeroes)
            {
                achievementManager.IncrementStatistic((localPlayerActiveRecruitedHero.Config.Name.ToString().ToUpper() + "_VICTORY").ToEnum<StatisticName>());
            }
        }
        catch (ArgumentException ex)
        {
            Diagnostics.LogError("Something went wrong while setting end level auto achievements: " + ex.Message);
        }

        PrivateGameConfigManager privateGameConfigManager = SingletonManager.Get<PrivateGameConfigManager>();
        // During this community event, one named winning hero is enough for a single increment.
        if (privateGameConfigManager.IsCommunityEventActive(CommunityEvent.EndlessDay))
        {
            for (int j = 0; j < levelWinningHeroes.Count; j++)
            {
                if (levelWinningHeroes[j].Config.Name == "Hero_H0020")
                {
                    achievementManager.IncrementStatistic(StatisticName.ENDLESSDAY_SPECIALHERO_VICTORY);
                    break;
                }
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        CheckInputs();
        // Heartbeats are sent only when a host player id is set and the game has started.
        bool hasHostPlayer = hostPlayerID != 0L;
        if (IsStarted && hasHostPlayer)
        {
            float realtimeSinceStartup = Time.realtimeSinceStartup;
            // The next beat time is set from the current time rather than advanced by one period,
            // so missed beats are not caught up. With a positive mpHeartbeatPeriod, at most one
            // beat is sent per frame.
            while (realtimeSinceStartup > nextHeartbeatTime)
            {
                NetSyncElement.SendUnreliableRPCToOthers(SingletonRPC.Dungeon_HeartBeat);
                nextHeartbeatTime = realtimeSinceStartup + mpHeartbeatPeriod;
            }
        }
    }

    private void RPC_HeartBeat()
    {
    }

    private void RPC_ShowVictoryPanel()
    {
        SingletonManager.Get<Ending>().Show();
    }

    private void OnDisable()
    {
        // The camera manager can already be gone during teardown, so it is checked first.
        if (gameCameraManager != null)
        {
            gameCameraManager.UnAnchorSupport();
            gameCameraManager.ActivateCamera(on: false);
        }
    }

    public void AddPowerableProps(SpriteAnimationRuntime2[] props, Vector3 position)
    {
        for (int i = 0; i < props.Length; i++)
        {
            // Queues props that are not playing and not already queued, so the same prop is never
            // queued twice.
            if (!props[i].IsPlaying && !powerablePropsWaiting.Contains(props[i]))
            {
                powerablePropsWaiting.Add(props[i]);
            }
        }

        // Vector3.zero marks "no previous position". Only the first nonzero position starts the
        // chain's origin and later ones are ignored.
        if (position != Vector3.zero && previousPoweredPropPosition == Vector3.zero)
        {
            previousPoweredPropPosition = position;
        }

        // The chain starts only when the queue holds exactly this batch's count. For example, with
        // an empty queue and 3 idle props it starts; if one of the 3 was already playing, the
        // count is 2 and it does not start.
        if (powerablePropsWaiting.Count == props.Length)
        {
            PlayPowerableProp();
        }
    }

    private void PlayPowerableProp()
    {
        if (powerablePropsWaiting.Count > 0)
        {
            // With no earlier position, the start room centre is used as the origin.
            if (previousPoweredPropPosition == Vector3.zero)
            {
                previousPoweredPropPosition = StartRoom.CenterPosition;
            }

            // Re-sorts by distance from the last prop played, so props light up outward from one
            // to the next. The nearest prop is played, and its AnimEnd event calls this method
            // again to play the next one.
            powerablePropsWaiting = powerablePropsWaiting.OrderBy((SpriteAnimationRuntime2 prop) => Mathf.Abs(Vector3.Distance(prop.transform.position, previousPoweredPropPosition))).ToList();
            powerablePropsWaiting[0].MonitorAnimEvent("AnimEnd", PlayPowerableProp);
            powerablePropsWaiting[0].Play();
            previousPoweredPropPosition = powerablePropsWaiting[0].transform.position;
            powerablePropsWaiting.RemoveAt(0);
        }
        else
        {
            // An empty queue ends the chain and resets the origin to the "unset" value.
            previousPoweredPropPosition = Vector3.zero;
        }
    }

    public static DungeonGenerationParams NextDungeonGenerationParams
    {
        get
        {
            return nextDungeonGenerationParams;
        }
    }

    public static void SetNewGenerationSeed()
    {
        // Takes a new seed from RandomGenerator, so each new game or next level gets a fresh
        // layout.
        nextDungeonGenerationParams.GenerationSeed = RandomGenerator.Seed;
    }

    public static void SetGameDifficulty(GameDifficulty gameDifficulty)
    {
        nextDungeonGenerationParams.GameDifficulty = gameDifficulty;
    }

    public static void SetSelectedHeroes(StaticString[] selectedHeroes)
    {
        nextDungeonGenerationParams.NewGame_SelectedHeroes = selectedHeroes;
    }

    public static void SetShip(StaticString shipName)
    {
        nextDungeonGenerationParams.ShipName = shipName;
    }

    public static void SetGenerationParams(DungeonGenerationParams genParams)
    {
        // Copies the listed fields only. Selected heroes and level persistent data already in the
        // parameters are kept.
        nextDungeonGenerationParams.GameType = genParams.GameType;
        nextDungeonGenerationParams.GameDifficulty = genParams.GameDifficulty;
        nextDungeonGenerationParams.Level = genParams.Level;
        nextDungeonGenerationParams.ShipName = genParams.ShipName;
        nextDungeonGenerationParams.GenerationSeed = genParams.GenerationSeed;
        nextDungeonGenerationParams.PostGenerationSeed = genParams.PostGenerationSeed;
        nextDungeonGenerationParams.SavedGame_SaveDataSerial = genParams.SavedGame_SaveDataSerial;
    }

    public static void PrepareForNewGame(bool multiplayer)
    {
        Diagnostics.Log("PrepareForNewGame");
        SetGameModePresenceString(multiplayer);
        nextDungeonGenerationParams.GameType = GameType.NewGame;
        // A new game always starts at level 1 with a new seed.
        nextDungeonGenerationParams.Level = 1;
        SetNewGenerationSeed();
    }

    public static void PrepareForNextLevel()
    {
        Diagnostics.Log("PrepareForNextLevel");
        nextDungeonGenerationParams.GameType = GameType.NextLevel;
        // Reads the live Dungeon, so it must run while the current level still exists. Difficulty
        // and persistent data carry over to the next level.
        Dungeon dungeon = SingletonManager.Get<Dungeon>();
        nextDungeonGenerationParams.Level = dungeon.Level + 1;
        nextDungeonGenerationParams.GameDifficulty = dungeon.Difficulty;
        nextDungeonGenerationParams.NextLevel_LevelPersistentData = dungeon.GetLevelPersistentData();
        SetNewGenerationSeed();
    }

    public static void PrepareForLevelX(int level)
    {
        Diagnostics.Log("PrepareForLevelX: level=" + level);
        // Same as PrepareForNextLevel but jumps to the given level.
        nextDungeonGenerationParams.GameType = GameType.NextLevel;
        Dungeon dungeon = SingletonManager.Get<Dungeon>();
        nextDungeonGenerationParams.Level = level;
        nextDungeonGenerationParams.GameDifficulty = dungeon.Difficulty;
        nextDungeonGenerationParams.NextLevel_LevelPersistentData = dungeon.GetLevelPersistentData();
        SetNewGenerationSeed();
    }

    public static void PrepareForSavedGame(string saveKey, bool multiplayer)
    {
        Diagnostics.Log(nameof(PrepareForSavedGame));
        SetGameModePresenceString(multiplayer);
        nextDungeonGenerationParams.GameType = GameType.UserSavedGame;

        // With a null key only the game type is set, and the other fields keep their previous
        // values.
        if (saveKey != null)
        {
            DungeonGenerationSaveData bestSaveData = GameSave.GetBestSaveData(saveKey, multiplayer);
            nextDungeonGenerationParams.GameDifficulty = bestSaveData.GameDifficulty;
            nextDungeonGenerationParams.ShipName = bestSaveData.ShipName;
            // A full user save restores its exact seeds and level, so the same dungeon is rebuilt.
            // Any other save data is treated as an auto-save: play resumes at the following level
            // with a new seed.
            if (bestSaveData is GameSaveData)
            {
                nextDungeonGenerationParams.GameType = GameType.UserSavedGame;
                nextDungeonGenerationParams.SavedGame_SaveDataSerial = DataFileManager.SerializeData(bestSaveData as GameSaveData);
                GameSaveData gameSaveData = bestSaveData as GameSaveData;
                nextDungeonGenerationParams.GenerationSeed = gameSaveData.DungeonGeneratorRandomSeed;
                nextDungeonGenerationParams.PostGenerationSeed = gameSaveData.DungeonPostGenerationRandomSeed;
                nextDungeonGenerationParams.Level = gameSaveData.Level;
            }
            else
            {
                nextDungeonGenerationParams.GameType = GameType.AutoSavedGame;
                nextDungeonGenerationParams.SavedGame_SaveDataSerial = DataFileManager.SerializeData(bestSaveData);
                nextDungeonGenerationParams.Level = bestSaveData.Level + 1;
                SetNewGenerationSeed();
            }
        }
    }

    private static void SetGameModePresenceString(bool multiplayer)
    {
        // Does nothing when no Xbox event service is registered.
        Services.GetService<IXboxEventService>()?.SetPresenceString(multiplayer ? "MPPresenceString" : "SPPresenceString", null);
    }

    private static bool HasModules(Room room)
    {
        return room.ModulesCount > 0;
    }

    private static int GetModulesCount(Room room)
    {
        return room.ModulesCount;
    }

    private static int CompareRoomsByModulesCount(Room room1, Room room2)
    {
        // Sorts rooms by module count, highest first; for example, 4 modules against 2 returns -1,
        // so room1 comes first. Ties get a random 1 or -1 and never 0, so rooms with equal counts
        // come out in a random order.
        float modulesCount1 = room1.ModulesCount;
        float modulesCount2 = room2.ModulesCount;
        int comparison = -modulesCount1.CompareTo(modulesCount2);
        if (comparison != 0)
        {
            return comparison;
        }

        return RandomGenerator.RangeFloat(0f, 1f) > 0.5f ? 1 : -1;
    }
}
