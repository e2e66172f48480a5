/*
 * Spawns mobs, exits, special modules, toxic clouds and EMPs into rooms, and manages the dust
 * stock, the FIDS income, crystal health and room power. Most actions are decided in a public or
 * private entry point and then sent to every peer with NetSyncElement.SendRPCToAll; the matching
 * RPC_ method applies the change on each peer, often through a Do* method. SpawnMobs is a
 * coroutine that runs one at a time through the isSpawningMobs flag and reuses several fields as
 * working state between its loop iterations. The dust stock also acts as crystal health: dropping
 * below 1 kills the crystal, and a loss can unpower random rooms until the remaining stock covers
 * their upkeep.
 */
using UnityEngine;
using System;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public partial class Dungeon : SimMonoBehaviour
{
	//----------------------- Mobs -------------------------------
	public IEnumerator SpawnMobs(Room spawnRoom, float roomDifficultyValue, MobSpawnType spawnType = MobSpawnType.Random, StaticString eventType = null, List<SelectedMob> elligibleMobs = null, Action<int> spawnCountSetter = null)
	{
		// Once the crystal is on the exit slot, no mobs spawn, and the queue flag is left
		// untouched.
		if (CurrentCrystalState == CrystalState.PluggedOnExitSlot)
		{
			Diagnostics.LogError("Dungeon.SpawnMobs: shouldn't be called when crystal has been plugged on exit slot!");
			yield break;
		}

		// Warning: we only allow *one* mob spawning sequence (SpawnMobs) by queueing them.
		while(isSpawningMobs == true)
		{
			// Waits one frame at a time until the running sequence clears the flag, so waiting
			// calls resume one by one.
			yield return null;
		}

		// The flag is set only after waiting, and every path past this point reaches the reset at
		// the end of the coroutine, including the breaks out of the spawn loop.
		isSpawningMobs = true;
		
		int spawnedMobCount = 0;
		int maxTotalMobCount = gameConfig.MaxTotalMobCount;
		// The cap is the smaller of the per-tile limit and the global headroom. Example:
		// MaxMobPerTile 0.5 and FloorSurface 9 give 4.5, which rounds to 5; MaxTotalMobCount 20
		// with 18 active mobs gives 2; the room cap is 2.
		int roomMaxMobCount = Mathf.Min(GenericUtilities.RoundHalfAwayFromZeroToInt(gameConfig.MaxMobPerTile * spawnRoom.FloorSurface), Mathf.Max(0, maxTotalMobCount - Mob.ActiveMobs.Count));
		float remainingRoomDifficultyValue = roomDifficultyValue;
		int realRoomDifficultyValue = 0;
		
		// Spawn positions are the room center followed by every defense spot in the room.
		_defenseSpots = spawnRoom.GetComponentsInChildren<RoomDefenseSpot>();
		_spawnPositions = new List<Vector3>();
		
		//Center position
		_spawnPositions.Add(spawnRoom.CenterPosition);
		
		//Defenses position
		for(int defenseSpotIndex = 0; defenseSpotIndex < _defenseSpots.Length; defenseSpotIndex++)
		{
			_spawnPositions.Add(_defenseSpots[defenseSpotIndex].transform.position);
		}
		
		_spawnedMobCountPerClass = new Dictionary<StaticString, int>();

		_mobClassCfgDB = Databases.GetDatabase<MobClassConfig>();

		// We filter the elligible mobs list - because some mobs can't spawn before a given room opening index
		_elligibleMobsPool = new List<SelectedMob>();

		// The room's opening index must be strictly greater than the class minimum. A minimum of 3
		// means the class can first appear in a room with opening index 4. New mobs use their own
		// minimum.
		for (int i = 0; i < elligibleMobs.Count; i++)
		{
			MobClassConfig config = _mobClassCfgDB.GetValue(elligibleMobs[i].MobCfg.Name);
			int index = (elligibleMobs[i].IsNew) ? config.MinRoomOpeningIndexIfNew : config.MinRoomOpeningIndex;
			
			if (spawnRoom.OpeningIndex > index)
			{
				_elligibleMobsPool.Add(elligibleMobs[i]);
			}
		}

		// Clears the spawn positions pool to be initialized on the next iteration
		_spawnPositionsPool = null;

		// Looks for mob classes counters
		_mobClassCountInRoom = new Dictionary<StaticString, int>();
		// Seeds the per-room counters with the mobs already in the room, so MaxPerRoom also counts
		// mobs from earlier spawns.
		for (int i = 0; i < _elligibleMobsPool.Count; i++)
		{
			SelectedMob m = _elligibleMobsPool[i];
			StaticString mobClassName = m.MobCfg.Name;
			
			int count = 0;
			for (int j = 0; j < spawnRoom.Mobs.Count; j++)
			{
				if (spawnRoom.Mobs[j].ClassDescName == mobClassName)
				{
					count += 1;
				}
			}
			_mobClassCountInRoom.Add(mobClassName, count);
		}

		// Spawning stops when the room cap is reached, the difficulty budget is spent, or no mob
		// can be picked.
		while (spawnedMobCount < roomMaxMobCount && remainingRoomDifficultyValue > 0)
		{
			// Eligible mob pool filter: get only elligible entities....
			_elligibleMobsPool = _elligibleMobsPool.Where(m => _mobClassCfgDB.GetValue(m.MobCfg.Name).DifficultyValue <= remainingRoomDifficultyValue).ToList();

			// Just before this check, the pool is rebuilt to keep only classes whose
			// DifficultyValue fits the remaining budget. The pool therefore only shrinks as the
			// budget drops.
			if (_elligibleMobsPool.Count == 0)
			{
				break;
			}
			
			// Select the mob using Weighted Random algorithm
			SelectedMob selectedMob = _elligibleMobsPool.GetWeightedRandom(m => m.MobCfg.SpawnProbWeight.GetValue(spawnRoom));
			// A pick with no MobCfg is treated as no selection and ends the spawning.
			if (selectedMob.MobCfg == null)
			{
				break;
			}
			
			_mobClassConfig = _mobClassCfgDB.GetValue(selectedMob.MobCfg.Name);
			// A class at its room cap leaves the pool, and the loop retries without spending
			// budget or raising the spawn count.
			if (_mobClassCountInRoom[selectedMob.MobCfg.Name] >= _mobClassConfig.MaxPerRoom)
			{
				_elligibleMobsPool.Remove(selectedMob);
				Diagnostics.Log("Can't spawn more than " + _mobClassConfig.MaxPerRoom + " " + selectedMob.MobCfg.Name + " in room " + spawnRoom.name);
				continue;
			}

			//Update elligible mob class count in this room
			_mobClassCountInRoom[selectedMob.MobCfg.Name] += 1;

			// Spawn count in a same wave
			if (!_spawnedMobCountPerClass.ContainsKey(_mobClassConfig.Name))
			{
				// Counts spawns per class within this call only, because the dictionary is
				// recreated on each call.
				_spawnedMobCountPerClass.Add(_mobClassConfig.Name, 1);
			}
			else
			{
				_spawnedMobCountPerClass[_mobClassConfig.Name] += 1;
			}

			// Check if reached wave max
			if (_mobClassConfig.MaxPerWave >0 && _spawnedMobCountPerClass[_mobClassConfig.Name] >= _mobClassConfig.MaxPerWave)
			{
				// A MaxPerWave of 0 means no wave limit. With MaxPerWave 2, the second spawn
				// brings the count to 2 and removes the class, so no third one spawns.
				_elligibleMobsPool.Remove(selectedMob);
			}

			// Spawn position selection
			Vector3 spawnPosition = spawnRoom.CenterPosition;
			// Classes flagged SpawnCenter always use the center. Others draw positions without
			// replacement from a pool that refills only when empty, so every position is used once
			// before any repeats.
			if (!_mobClassConfig.SpawnCenter)
			{
				// Refill the spawn positions pool if needed
				if (_spawnPositionsPool == null || _spawnPositionsPool.Count < 1)
				{
					_spawnPositionsPool = new List<Vector3>(_spawnPositions);
				}
				
				spawnPosition = _spawnPositionsPool.PullRandom();
			}
			
			// A Random spawn adds no extra descriptor. Wave and ExitWave spawns add their modifier
			// descriptor.
			string mobAdditionalSimDescName = null;
			switch(spawnType)
			{
				case MobSpawnType.Wave:
					mobAdditionalSimDescName = SimulationProperties.SimDescMobWaveMod;
					break;

				case MobSpawnType.ExitWave:
					mobAdditionalSimDescName = SimulationProperties.SimDescMobExitWaveMod;
					break;
			}
			
			// Send RPC
			NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_InstantiateMob, gameNetManager.GetLocalPlayerID(), _mobClassConfig.Name, (Int2Position)spawnPosition, spawnRoom.UniqueID.ID, mobAdditionalSimDescName);
			
			// Mob remaining room challenge value update
			remainingRoomDifficultyValue -= _mobClassConfig.DifficultyValue;
			realRoomDifficultyValue += _mobClassConfig.DifficultyValue;

			// Spawned mob counter update
			spawnedMobCount++;
			
			// Waiting the next mob spawn
			yield return new WaitForSeconds(mobSpawnInterval);
		}
		
		// The simulation is refreshed once, after every mob in the sequence has been requested.
		RefreshSim(true, false);
		
		// Display the event notification only for the first wave
		if (spawnType == MobSpawnType.Random && spawnedMobCount > 0 && guiService.GuiPanelHelper.TryGetGuiElement(eventType, out cachedGUIElement))
		{
			// The event notification is sent only for Random spawns that produced at least one mob
			// and whose eventType maps to a GUI element.
			NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_EnqueueEventNotification, eventType, cachedGUIElement.Title, null, null);
		}

		// Send back the spawned enemies count
		if (spawnCountSetter != null)
		{
			// A coroutine can't return a value, so the spawn count is handed back to the caller
			// through this callback.
			spawnCountSetter(spawnedMobCount);
		}

		// Releases the next queued SpawnMobs call.
		isSpawningMobs = false;
	}
	
	/// <summary>
	/// Runs on every peer that receives the broadcast from SpawnMobs.
	/// </summary>
	private void RPC_InstantiateMob(ulong ownerPlayerID, StaticString mobClassName, Int2Position spawnPosition, int spawnRoomID, string additionalSimDescName)
	{
		DoInstantiateMob(ownerPlayerID, mobClassName, spawnPosition, spawnRoomID, additionalSimDescName);
	}

	/// <summary>
	/// Builds the mob on this peer and raises the level difficulty. Example: a base value of 0.1
	/// and a class DifficultyValue of 3 add 0.3.
	/// </summary>
	private Mob DoInstantiateMob(ulong ownerPlayerID, StaticString mobClassName, Int2Position spawnPosition, int spawnRoomID, string additionalSimDescName)
	{
		if (CurrentCrystalState == CrystalState.PluggedOnExitSlot)
		{
			Diagnostics.LogError("Dungeon.RPC_InstantiateMob: shouldn't be called when crystal has been plugged on exit slot!");
			return null;
		}
		
		// The room travels over the network as its unique ID and is resolved locally.
		Room spawnRoom = UniqueIDManager.Get<Room>(spawnRoomID);
		
		// The prefab is placed one unit above the grid position.
		GameObject mobGO = GameObject.Instantiate(mobPfb, (Vector3)spawnPosition + Vector3.up, Quaternion.identity) as GameObject;
		
		AddDynamicElementForScaling(mobGO.transform);
		
		Mob mob = mobGO.GetComponent<Mob>();
		
		mob.Init(ownerPlayerID, mobClassName, spawnRoom, Dungeon.GetDBDescriptorByName(additionalSimDescName));
		
		// Increment the level difficulty
		MobClassConfig _mobClassConfig = Databases.GetDatabase<MobClassConfig>().GetValue(mobClassName);
		CurrentLevelDifficulty += gameConfig.MobSpawnLevelDifficultyBaseValue * _mobClassConfig.DifficultyValue;

		return mob;
	}
	
	//-------------------------- Exit ----------------------------
	
	//Called by the dungeon generator to spawn an exit in a room
	private void SpawnExit(Room spawnRoom)
	{
		// A dungeon has only one exit; a second request is logged and ignored.
		if (ExitRoom != null)
		{
			Diagnostics.LogError("Cannot spawn an exit: exit already found in {0}!", ExitRoom.name);
			return;
		}
		
		// In a multiplayer session with one crystal per player, every peer builds the exit slot.
		// Otherwise only this instance does.
		if (gameNetManager.IsMultiplayerSession() && MultiplayerConfig.OneCrystalPerPlayer)
		{
			NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoSpawnExit, spawnRoom.UniqueID.ID);
		}
		else
		{
			DoSpawnExit(spawnRoom);
		}
	}

	private void RPC_DoSpawnExit(int spawnRoomID)
	{
		Room spawnRoom = UniqueIDManager.Get<Room>(spawnRoomID);
		DoSpawnExit(spawnRoom);
	}

	/// <summary>
	/// Adds an exit crystal slot to the room, then plays the exit notification and jingle.
	/// </summary>
	private void DoSpawnExit(Room spawnRoom)
	{
		Diagnostics.Log("Spawning an exit in " + spawnRoom.name);
		
		// Build the slot that will receive the exit
		spawnRoom.AddCrystalSlot(isExitSlot: true);

		EnqueueEventNotification(RoomEvent.Exit);
		
		audioEventManager.Play2DEvent("Master/Jingles/Exit");
	}
	
	//-------------- Modules (Dust, Artifacts ...) ----------------
	
	private void SpawnSpecialModule(Room spawnRoom, StaticString eventType, StaticString bpName, float difficultyValue)
	{
		// Building needs a major module slot. The module is built only where this runs, while the
		// feedback goes to every peer.
		if (spawnRoom.MajorModuleSlot == null)
		{
			Diagnostics.LogWarning("SpawnSpecialModule > No major module slot to build on");
			return;
		}

		spawnRoom.BuildSpecialModule(bpName);

		NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoSpecialModuleSpawnFeedback, eventType, difficultyValue);
	}

	/// <summary>
	/// Applied on each peer: notification, level difficulty increase by the given value, and relic
	/// jingle.
	/// </summary>
	private void RPC_DoSpecialModuleSpawnFeedback(StaticString eventType, float difficultyValue)
	{
		// Screen feedback
		EnqueueEventNotification(eventType);

		CurrentLevelDifficulty += difficultyValue;

		audioEventManager.Play2DEvent("Master/Jingles/Relic");
	}
	
	private void SpawnArtifact(Room spawnRoom, StaticString eventType)
	{
		// Each of these wrappers passes a module blueprint and its own level difficulty value from
		// gameConfig.
		SpawnSpecialModule(spawnRoom, eventType, SimulationProperties.SpecialModule_Artifact, gameConfig.ArtifactSpawnLevelDifficultyValue);
	}
	
	private void SpawnStele(Room spawnRoom, StaticString eventType)
	{
		SpawnSpecialModule(spawnRoom, eventType, SimulationProperties.SpecialModule_Stele, gameConfig.SteleSpawnLevelDifficultyValue);
	}
	
	private void SpawnDustFactory(Room spawnRoom, StaticString eventType)
	{
		SpawnSpecialModule(spawnRoom, eventType, SimulationProperties.SpecialModule_DustFactory, gameConfig.DustFactorySpawnLevelDifficultyValue);
	}
	
	private void SpawnCryoCapsule(Room spawnRoom, StaticString eventType)
	{
		SpawnSpecialModule(spawnRoom, eventType, SimulationProperties.SpecialModule_CryoCapsule, gameConfig.CryoCapsuleSpawnLevelDifficultyValue);
	}
	
	private void SpawnToxicCloud(Room spawnRoom, StaticString eventType)
	{
		// Only the room ID and event type are sent; every peer applies the cloud itself.
		NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoSpawnToxicCloud, spawnRoom.UniqueID.ID, eventType);
	}

	private void RPC_DoSpawnToxicCloud(int spawnRoomID, StaticString eventType)
	{
		// The cloud is a temporary sim descriptor that expires at the current Turn plus the
		// configured turn count.
		Room spawnRoom = UniqueIDManager.Get<Room>(spawnRoomID);

		// Apply Toxic cloud as temporary sim mod
		spawnRoom.AddTemporarySimDescriptor(SimulationProperties.SimDescRoomToxicCloud, Turn + gameConfig.CryoCapsuleToxicCloudTurnCount);

		// Screen feedback
		EnqueueEventNotification(eventType);
		
		CurrentLevelDifficulty += gameConfig.ToxicCloudSpawnLevelDifficultyValue;
	}

	/// <summary>
	/// The outer loop only checks whether any opened room has modules. The first such room triggers
	/// one full EMP and returns, so at most one EMP happens per call.
	/// </summary>
	private void SpawnEMP(Room currentRoom)
	{
		for (int roomIndex = 0; roomIndex < OpenedRooms.Count; roomIndex++)
		{
			Room room = OpenedRooms[roomIndex];

			if (room.ModulesCount > 0)
			{
				GameConfig current = gameConfig;

				// Room count and duration are evaluated against the room that triggered the EMP,
				// not the room found by the loop.
				int emp_RoomCount = (int)current.EMPRoomCount.GetValue(currentRoom);
				int emp_duration = (int)current.EMPDuration.GetValue(currentRoom);

				// Candidates are rooms with modules that aren't already under EMP, deepest first.
				List<Room> eligibleRooms = OpenedRooms.Where(r => !r.SuffersEMP && r.ModulesCount > 0).OrderByDescending(r => r.Depth).ToList();
				
				// Select %best rooms
				int roomsToDelete = (int)Mathf.Ceil(eligibleRooms.Count * current.EMPSelectionPct);
				// Keeps the deepest share of candidates. Example: 7 candidates with
				// EMPSelectionPct 0.3 give ceil(2.1) = 3 rooms kept.
				if (eligibleRooms.Count > roomsToDelete) {
					eligibleRooms.RemoveRange(roomsToDelete, (eligibleRooms.Count - roomsToDelete));
				}

				// Picks up to EMPRoomCount rooms at random from that share. Each pick is removed,
				// so no room is hit twice.
				for (int empCount=0; eligibleRooms.Count > 0 && empCount < emp_RoomCount; empCount++)
				{
					// Peek random room
					int index = RandomGenerator.RangeInt(0, eligibleRooms.Count - 1);
					
					// Apply EMP
					eligibleRooms[index].ApplyEMP(emp: true, remainingTurns: emp_duration);
					
					// Remove from list
					 eligibleRooms.RemoveAt(index);
				}
				
				// Cascading Sim
				RefreshSim(true, false);
				// Listeners are told about the FIDS change after the simulation refresh, so they
				// read updated values.
				gameEventManager.TriggerDungeonFIDSChangedEvent();
				
				audioEventManager.Play2DEvent("Master/Jingles/EMP");
				return;
			}
		}
		
		// Reached only when no opened room has any module.
		Diagnostics.Log("Did not trigger EMP because there is no module built");
	}
		
	//----------------------- Dust -------------------------------
	public float DustStock { get; private set; }
	
	/// <summary>
	/// A zero amount is dropped. Any other amount is broadcast, so the stock changes on every peer
	/// through DoAddDust.
	/// </summary>
	public void AddDust(float dustAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true)
	{
		if (dustAmount == 0f)
		{
			return;
		}

		NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoAddDust, dustAmount, displayFeedback, triggerDungeonFIDSChangedEvent);
	}

	private void RPC_DoAddDust(float dustAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true)
	{
		DoAddDust(dustAmount, displayFeedback, triggerDungeonFIDSChangedEvent);
	}

	private void DoAddDust(float dustAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true)
	{
		// Order matters: first add the amount, then give feedback, treat the crystal as dead below
		// 1, clamp to the maximum, and finally unpower rooms.
		DustStock += dustAmount;
		
		if (displayFeedback)
		{
			MainGameScreen mainGameScreen = SingletonManager.Get<MainGameScreen>();
			if (mainGameScreen != null)
			{
				mainGameScreen.AddFIDSFeedback(dustAmount, FIDS.Dust);
			}
		}
		
		// Less than 1 dust counts as empty: the stock is set to 0 and the crystal dies.
		if (DustStock < 1f)
		{
			DustStock = 0f;
			TriggerCrystalDeath();
		}

		if (DustStock > GetMaxDustStock())
		{
			DustStock = GetMaxDustStock();
		}

		// Unpower rooms if dust is not sufficient to power all the rooms anymore
		if (dustAmount < 0f && gameNetManager.IsServerOrSinglePlayer())
		{
			// Only the server or a single player unpowers rooms. Example: stock 25, cost 10 and 3
			// powered rooms means 30 > 25, so one random room is unpowered; 20 ≤ 25 then stops the
			// loop. Each Unpower call must lower the powered count for the loop to end.
			float roomPowerDustCost = GetRoomPowerDustCost();
			
			while (GetPoweredRoomCount() > 0 && DustStock < (GetPoweredRoomCount() * roomPowerDustCost))
			{
				Room poweredRoom = GetRandomPoweredRoom();

				poweredRoom.Unpower(false, false, false, false, true, true, 0);
			}
		}
		
		if (triggerDungeonFIDSChangedEvent)
		{
			gameEventManager.TriggerDungeonFIDSChangedEvent();
		}
		
		// Only gains count toward the looted dust statistic.
		if (dustAmount > 0f)
		{
			Statistics.IncrementStat(DungeonStatistics.Stat_LootedDust, dustAmount);
		}
	}

	/// <summary>
	/// A zero cost always succeeds. A positive cost must leave at least 1 dust, as checked by
	/// CanConsumeDust. A negative cost skips the check and ends up adding dust.
	/// </summary>
	public bool ConsumeDust(float dustCost)
	{
		if (dustCost == 0f)
		{
			return true;
		}
		
		if(dustCost > 0f &&  CanConsumeDust(dustCost) == false)
		{
			return false;
		}

		AddDust(-dustCost);
		
		return true;
	}
	
	//----------------------- FIDS -------------------------------
	public IEnumerator ApplyFIDSIncome()
	{
		// Industry, science and food are added to the local player in that order, with a delay
		// after each positive amount.
		float industryProd = GetIndustryProd();
		if (industryProd > 0f)
		{
			Player.LocalPlayer.AddIndustry(industryProd);
			
			yield return new WaitForSeconds(fidsIncomeDelay);
		}
		
		float scienceProd = GetScienceProd();
		if (scienceProd > 0f)
		{
			Player.LocalPlayer.AddScience(scienceProd);
			
			yield return new WaitForSeconds(fidsIncomeDelay);
		}
		
		float foodProd = GetFoodProd();
		if (foodProd > 0f)
		{
			Player.LocalPlayer.AddFood(foodProd);

			yield return new WaitForSeconds(fidsIncomeDelay);
		}

		// AddDust broadcasts to every peer, so without SplitDust only the server or a single
		// player adds the dust income.
		if (gameNetManager.IsServerOrSinglePlayer() || MultiplayerConfig.SplitDust == true)
		{
			float dustProd = GetDustProd();
			if (dustProd > 0f)
			{
				AddDust(dustProd);
			}
		}
	}
	
	public float GetFoodProd()
	{
		// In multiplayer with SplitFISIncome, food is shared equally and rounded up. Example: 10
		// food across 3 players gives 3.33, rounded up to 4.
		float foodProd = GetSimPropertyValue(SimulationProperties.FoodProd);

		if (gameNetManager.IsMultiplayerSession() && MultiplayerConfig.SplitFISIncome == true)
		{
			foodProd /= gameNetManager.GetPlayerCount();
		}

		return Mathf.Ceil(foodProd);
	}
	
	public float GetIndustryProd()
	{
		// Same split and rounding as food.
		float industryProd = GetSimPropertyValue(SimulationProperties.IndustryProd);

		if (gameNetManager.IsMultiplayerSession() && MultiplayerConfig.SplitFISIncome == true)
		{
			industryProd /= gameNetManager.GetPlayerCount();
		}

		return Mathf.Ceil(industryProd);
	}
	
	public float GetDustProd()
	{
		// Dust is only rounded up, never split here.
		float dustProd = GetSimPropertyValue(SimulationProperties.DustProd);

		return Mathf.Ceil(dustProd);
	}
	
	public float GetScienceProd()
	{
		// Same split and rounding as food.
		float scienceProd = GetSimPropertyValue(SimulationProperties.ScienceProd);

		if (gameNetManager.IsMultiplayerSession() && MultiplayerConfig.SplitFISIncome == true)
		{
			scienceProd /= gameNetManager.GetPlayerCount();
		}

		return Mathf.Ceil(scienceProd);
	}
	
	//----------------------- Crystal life -------------------------------
	public float GetMaxDustStock()
	{
		return GetSimPropertyValue(SimulationProperties.MaxDustStock);
	}
	
	public float GetCrystalHealth()
	{
		// Health is derived from the stock and is not stored. Example: 10 dust with
		// DustHealthValue 5 gives 50 health.
		return DustStock * GetSimPropertyValue(SimulationProperties.DustHealthValue);
	}

	public void AddCrystalHealth(float amount)
	{
		// Converts health back to dust using the same factor. Example: -50 health with a factor of
		// 5 removes 10 dust.
		AddDust(amount / GetSimPropertyValue(SimulationProperties.DustHealthValue));

		if (amount < 0f)
		{
			// Negative changes are recorded as crystal hits for achievements.
			achievementManager.AddToStatistic(StatisticName.CRYSTAL_HITS_NEGATIVE, -1.0f);
		}
	}
	
	//----------------------- Room Power ---------------------------
	public float GetRoomPowerDustCost()
	{
		return GetSimPropertyValue(SimulationProperties.RoomPowerDustCost);
	}
	
	public int GetPoweredRoomCount()
	{
		return dustPoweredRooms.Count;
	}
	
	//-------------- Dungeon re-generation -----------------
	private void SimMB_OnSimChildAdded(SimulationObject simObj)
	{
		// When a simulation object is added as a child, each nonzero resource property it carries
		// is granted once. Dust goes through AddDust, so it is broadcast like any other dust
		// change.
		float foodValue = simObj.GetPropertyValue(SimulationProperties.Food);
		if (foodValue != 0)
		{
			Player.LocalPlayer.AddFood(foodValue);
		}
		
		float industryValue = simObj.GetPropertyValue(SimulationProperties.Industry);
		if (industryValue != 0)
		{
			Player.LocalPlayer.AddIndustry(industryValue);
		}

		float dustValue = simObj.GetPropertyValue(SimulationProperties.Dust);
		if (dustValue != 0)
		{
			AddDust(dustValue);
		}

		float scienceValue = simObj.GetPropertyValue(SimulationProperties.Science);
		if (scienceValue != 0)
		{
			Player.LocalPlayer.AddScience(scienceValue);
		}
	}
	
	public void TriggerCrystalDeath()
	{
		// Needs both a crystal slot on CrystalTfm and a module plugged into it. If either is
		// missing, the error is logged and nothing dies.
		CrystalModuleSlot crystalSlot = this.CrystalTfm.GetComponent<CrystalModuleSlot>();
		if (crystalSlot == null)
		{
			Diagnostics.LogError("Unable to find crystal slot on " + CrystalTfm.name);
			return;
		}
		if (crystalSlot.PluggedModule == null)
		{
			Diagnostics.LogError("Unable to find plugged module on crystal slot (" + CrystalTfm.name + ")");
			return;
		}

		crystalSlot.PluggedModule.HealthCpnt.TriggerDeath();
	}
	
	
	//-------------- Migrated from Regulation -----------------
	public Room GetRandomPoweredRoom()
	{
		return dustPoweredRooms.GetRandom();
	}
	
	public float GetAvailableDustAmount()
	{
		// Dust left over after paying upkeep for every powered room; this can be negative.
		return DustStock - (GetRoomPowerDustCost() * GetPoweredRoomCount());
	}
	
	public int GetMaxPoweredRoomCount()
	{
		// Example: 35 dust at a cost of 10 per room supports 3 powered rooms.
		return Mathf.FloorToInt(DustStock / GetRoomPowerDustCost());
	}
	
	public bool CanAffordRoomPowering()
	{
		return GetPoweredRoomCount() < GetMaxPoweredRoomCount();
	}
	
	public bool CanConsumeDust(float dustAmount)
	{
        // Always keeps 1 dust in reserve, which matches the below-1 death threshold in DoAddDust.
        return DustStock - 1 >= dustAmount;
	}

	public bool IsDustAvailableWithoutRoomUnpower(float dustAmount)
	{
		return DustStock >= (dustAmount + GetRoomPowerDustCost() * GetPoweredRoomCount());
	}

	public bool CanPowerRoom(Room room)
	{
		// The start room can always be powered, whatever the dust stock.
		if (room.IsStartRoom)
		{
			return true;
		}

		if (!CanAffordRoomPowering())
		{
			return false;
		}

		return true;
	}
}
