/*
 * Snapshots a level's carry-over state (player stocks, dust, statistics, blueprints, backpack
 * items, exiting heroes, story progress) into a DungeonGenerationSaveData and restores it on the
 * next level. On restore, local-player stocks are applied directly. The local player's backpack
 * items and heroes are broadcast as RPCs so every peer builds them, and hero creation can in turn
 * broadcast a tamed-mob RPC. The same partial class tracks hero discovery, unlock targets and
 * recruit/death/victory counts in the user profile. It also routes event and message notifications
 * to the log and notification panels. Start caches the managers and services that the other
 * methods read, such as gameNetManager, gameControlManager and guiService, so it has to run before
 * those methods are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using GameUI.Scripts;

public partial class Dungeon : SimMonoBehaviour
{
	/// <summary>
	/// Builds a new save object on each call. The Players array has one entry per ID returned by
	/// Player.GetPlayerIDs, in that order.
	/// </summary>
	public DungeonGenerationSaveData GetLevelPersistentData()
	{
		Diagnostics.Log("Saving level persistent data");
		DungeonGenerationSaveData dungeonGenerationSaveData = new DungeonGenerationSaveData();
		ulong[] playerIDs = Player.GetPlayerIDs();
		dungeonGenerationSaveData.Players = new PlayerSaveData[playerIDs.Length];
		// Carried-over dust is the current stock scaled by InitDustStockPctBonus and capped at
		// InitDustStockBonusMax, e.g. 200 dust with a 0.5 bonus and a max of 50 gives min(100, 50)
		// = 50.
		dungeonGenerationSaveData.DustStock = Mathf.Min(this.DustStock * base.GetSimPropertyValue(SimulationProperties.InitDustStockPctBonus), base.GetSimPropertyValue(SimulationProperties.InitDustStockBonusMax));
		for (int i = 0; i < playerIDs.Length; i++)
		{
			ulong playerID = playerIDs[i];
			Player playerByID = Player.GetPlayerByID(playerID, true);
			dungeonGenerationSaveData.Players[i] = new PlayerSaveData
			{
				ID = playerID,
				FoodStock = playerByID.FoodStock,
				IndustryStock = playerByID.IndustryStock,
				ScienceStock = playerByID.ScienceStock,
				IsStillConnected = playerByID.IsStillConnected()
			};
		}
		// Keys and Values come from the same dictionary and enumerate in matching order, so the
		// two arrays pair up index by index when ImportStatistics reads them back on load.
		dungeonGenerationSaveData.StatisticsKeys = (from i in Statistics.Statistics.Keys
		select i).ToArray<StaticString>();
		dungeonGenerationSaveData.StatisticsValues = (from i in Statistics.Statistics.Values
		select i).ToArray<float>();
		dungeonGenerationSaveData.ResetResearchesCount = this.ResetResearchesCount;
		BluePrintSaveData bluePrintSaveData = default(BluePrintSaveData);
		// Unlocked blueprints from every category are flattened into one list holding only their
		// names; on load each name goes through UnlockBluePrintForSaveRestore.
		List<BluePrintSaveData> unlockedBluePrintSaves = new List<BluePrintSaveData>();
		using (Dictionary<ModuleCategory, List<BluePrintConfig>>.ValueCollection.Enumerator enumerator = this.unlockedBPsByCategory.Values.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				List<BluePrintConfig> categoryBluePrints = enumerator.Current;
				foreach (BluePrintConfig bluePrintConfig in categoryBluePrints)
				{
					bluePrintSaveData.BluePrintName = bluePrintConfig.Name;
					unlockedBluePrintSaves.Add(bluePrintSaveData);
				}
			}
		}
		dungeonGenerationSaveData.UnlockedBluePrints = unlockedBluePrintSaves.ToArray();
		dungeonGenerationSaveData.LockedBluePrints = this.lockedBluePrints.ToArray();
		// researchableBPByCategory holds one BluePrintConfig per category, so sizing by its key
		// count gives exactly one slot per value and researchableIndex stays in range.
		dungeonGenerationSaveData.ResearchableBluePrints = new BluePrintSaveData[this.researchableBPByCategory.Keys.Count];
		int researchableIndex = 0;
		BluePrintSaveData researchableBluePrintData = default(BluePrintSaveData);
		foreach (BluePrintConfig researchableBluePrintConfig in this.researchableBPByCategory.Values)
		{
			researchableBluePrintData.BluePrintName = researchableBluePrintConfig.Name;
			dungeonGenerationSaveData.ResearchableBluePrints[researchableIndex++] = researchableBluePrintData;
		}
		List<InventoryItemData> backpackItems = new List<InventoryItemData>();
		// Each backpack item is stored by item name, rarity name (null when it has no rarity
		// config) and owner; on load only the items owned by the loading player are rebuilt.
		foreach (InventoryItem inventoryItem in this.BackpackInventory.Items)
		{
			InventoryItemData inventoryItemData = new InventoryItemData
			{
				ItemDescName = inventoryItem.ItemConfig.Name,
				RarityDescName = ((!(inventoryItem.RarityCfg != null)) ? null : inventoryItem.RarityCfg.Name),
				OwnerPlayerID = inventoryItem.OwnerPlayerID
			};
			backpackItems.Add(inventoryItemData);
		}
		dungeonGenerationSaveData.BackpackInventoryItems = backpackItems.ToArray();
		// This value is reused for every hero, but each field the loop writes, including Items and
		// TamedMobData, is written again for each saved hero, so nothing from an earlier hero ends
		// up in a later entry.
		HeroPersistentData heroPersistentData = default(HeroPersistentData);
		HeroItemData heroItemData;
		List<HeroItemData> heroItems;
		List<HeroPersistentData> heroesPersistentData = new List<HeroPersistentData>();
		List<Hero> activeHeroes = new List<Hero>();
		// Heroes of both local and remote players are considered, but only those that were in the
		// exit room at exit time are saved.
		activeHeroes.AddRange(Hero.LocalPlayerActiveRecruitedHeroes);
		activeHeroes.AddRange(Hero.RemotePlayersActiveRecruitedHeroes);
		foreach (Hero hero in activeHeroes)
		{
			if (hero.WasInExitRoomAtExitTime)
			{
				heroPersistentData.OwnerPlayerID = hero.NetSyncElement.OwnerPlayerID;
				heroPersistentData.HeroDescName = hero.GetSimDescriptorByType(SimulationProperties.SimDescTypeHero).Name;
				heroPersistentData.Level = hero.Level;
				heroPersistentData.UnlockLevel = hero.UnlockLevel;
				heroPersistentData.HasOperatingBonus = hero.HasOperatingBonus;
				heroPersistentData.FloorRecruited = hero.FloorRecruited;
				heroPersistentData.IsStartingHero = hero.IsStartingHero;
				heroPersistentData.PermanentDescriptors = (from descriptor in hero.PermanentDescriptors
				select descriptor.Name).ToArray<StaticString>();
				heroPersistentData.CurrentRespawnRoomCount = hero.CurrentRespawnRoomCount;
				heroItems = new List<HeroItemData>();
				foreach (EquipmentSlot equipmentSlot in hero.EquipmentSlots)
				{
					if (equipmentSlot.EquippedItem != null)
					{
						heroItemData = default(HeroItemData);
						heroItemData.CategoryName = equipmentSlot.CategoryParameters.CategoryName;
						heroItemData.ItemDescName = equipmentSlot.EquippedItem.ItemConfig.Name;
						heroItemData.RarityDescName = ((!(equipmentSlot.EquippedItem.RarityCfg != null)) ? null : equipmentSlot.EquippedItem.RarityCfg.Name);
						heroItems.Add(heroItemData);
					}
				}
				heroPersistentData.Items = heroItems.ToArray();
				// A tamed-mob record is always attached. It stays without a SimDescName unless the
				// hero has a tamed mob that is alive and not immobile, and DoInstantiateSavedHero
				// skips spawning a mob when that name is empty. Position and ParentRoomID are not
				// set here; RPC_InstantiateTamedMob falls back to the tamer's room centre when it
				// gets room 0 at (0,0).
				MobSaveData tamedMobData = new MobSaveData();
				if (hero.TamedMob != null && !hero.TamedMob.Config.Immobile && hero.TamedMob.HealthCpnt.IsAlive())
				{
					tamedMobData.SimDescName = hero.TamedMob.Config.Name;
					tamedMobData.Level = hero.TamedMob.TameLevel;
					tamedMobData.HealthValue = hero.TamedMob.HealthCpnt.GetHealth();
					tamedMobData.TameKillCount = hero.TamedMob.TameKillCount;
				}
				heroPersistentData.TamedMobData = tamedMobData;
				heroesPersistentData.Add(heroPersistentData);
			}
		}
		dungeonGenerationSaveData.HeroesPersistent = heroesPersistentData.ToArray();
		// Builds the pool from all hero configs if it was never set, so the copy below never reads
		// a null list.
		this.AssertDiscoverableHeroPoolIsInitialized();
		dungeonGenerationSaveData.HeroConfigNamePool = this.discoverableHeroPool.ToArray();
		// When no mobs were selected for this level, PreviousLevelSelectedMobNames is left unset.
		if (this.LevelSelectedMobs != null)
		{
			dungeonGenerationSaveData.PreviousLevelSelectedMobNames = new StaticString[this.LevelSelectedMobs.Count];
			for (int j = 0; j < this.LevelSelectedMobs.Count; j++)
			{
				dungeonGenerationSaveData.PreviousLevelSelectedMobNames[j] = this.LevelSelectedMobs[j].MobCfg.Name;
			}
		}
		// Doors still openable at save time count as missed, e.g. 3 already missed plus 2 still
		// openable stores 5.
		dungeonGenerationSaveData.TotalMissedDoorCount = this.TotalMissedDoorCount + Door.OpenableDoors.Count;
		dungeonGenerationSaveData.HeroGroups = this.gameControlManager.HeroGroups;
		// If no StoryDialogManager exists, LastStoryPlayed is left unset.
		StoryDialogManager storyDialogManager = SingletonManager.Get<StoryDialogManager>(true);
		if (storyDialogManager != null)
		{
			dungeonGenerationSaveData.LastStoryPlayed = storyDialogManager.LastStoryPlayed;
		}
		// A story counts as in progress when its CurrentStepIndex is 0 or more; its name and step
		// are saved and matched back by name on load.
		StoryDialogConfig[] storiesInProgress = (from story in Databases.GetDatabase<StoryDialogConfig>(false).GetValues()
		where story.CurrentStepIndex >= 0
		select story).ToArray<StoryDialogConfig>();
		dungeonGenerationSaveData.StoriesInProgress = new StorySaveData[storiesInProgress.Length];
		for (int k = 0; k < storiesInProgress.Length; k++)
		{
			StorySaveData storySaveData = default(StorySaveData);
			storySaveData.StoryName = (string)storiesInProgress[k].Name;
			storySaveData.StepIndex = storiesInProgress[k].CurrentStepIndex;
			dungeonGenerationSaveData.StoriesInProgress[k] = storySaveData;
		}
		dungeonGenerationSaveData.Level = this.Level;
		dungeonGenerationSaveData.ShipName = this.ShipName;
		dungeonGenerationSaveData.GameDifficulty = this.Difficulty;
		dungeonGenerationSaveData.Version = global::Cyrotor.Unity.Framework.Application.Version;
		dungeonGenerationSaveData.SteamUserID = (ulong)SteamAPI.SteamUser.SteamID;
		return dungeonGenerationSaveData;
	}

	/// <summary>
	/// Applies a save to the new level and returns true on every path shown. Stocks are applied
	/// only for the local player's entry, and only outside a multiplayer session, with SplitFIS on,
	/// or on the server. Dust is added only on the server or in single-player, and only when it is
	/// positive.
	/// </summary>
	private bool LoadLevelPersistentData(DungeonGenerationSaveData levelPersistentData)
	{
		Diagnostics.Log("Loading level persistent data");
		ulong localPlayerID = this.gameNetManager.GetLocalPlayerID();
		if (!this.gameNetManager.IsMultiplayerSession() || MultiplayerConfig.SplitFIS || this.gameNetManager.IsServerOrSinglePlayer())
		{
			for (int i = 0; i < levelPersistentData.Players.Length; i++)
			{
				ulong playerID = levelPersistentData.Players[i].ID;
				if (playerID == localPlayerID)
				{
					Player playerByID = Player.GetPlayerByID(playerID, true);
					playerByID.AddFood(levelPersistentData.Players[i].FoodStock, false, true, false, false);
					playerByID.AddIndustry(levelPersistentData.Players[i].IndustryStock, false, true, false, false);
					playerByID.AddScience(levelPersistentData.Players[i].ScienceStock, false, true, false, false);
				}
			}
			if (levelPersistentData.DustStock > 0f && this.gameNetManager.IsServerOrSinglePlayer())
			{
				this.AddDust(levelPersistentData.DustStock, false, false);
				Diagnostics.Log("InitDustStockBonus = " + levelPersistentData.DustStock);
			}
		}
		// Statistics come back from the paired key and value arrays written by
		// GetLevelPersistentData.
		Statistics.ImportStatistics(levelPersistentData.StatisticsKeys, levelPersistentData.StatisticsValues);
		foreach (BluePrintSaveData bluePrintSaveData in levelPersistentData.UnlockedBluePrints)
		{
			this.UnlockBluePrintForSaveRestore(bluePrintSaveData.BluePrintName);
		}
		// Replaces the locked list entirely with the saved names.
		this.lockedBluePrints = levelPersistentData.LockedBluePrints.ToList<string>();
		this.SetResearchableBluePrintsFromSave(levelPersistentData.ResearchableBluePrints);
		this.ResetResearchesCount = levelPersistentData.ResetResearchesCount;
		foreach (InventoryItemData inventoryItemData in levelPersistentData.BackpackInventoryItems)
		{
			// Each peer broadcasts only the items it owns, so an item is sent by its owner alone;
			// the RPC then builds it on all peers.
			if (inventoryItemData.OwnerPlayerID == localPlayerID)
			{
				this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_BuildBackpackInventoryItem, new object[]
				{
					inventoryItemData.ItemDescName,
					inventoryItemData.RarityDescName,
					this.gameNetManager.GetLocalPlayerID()
				});
			}
		}
		foreach (HeroPersistentData heroPersistentData in levelPersistentData.HeroesPersistent)
		{
			if (heroPersistentData.OwnerPlayerID == localPlayerID)
			{
				// Saved heroes are respawned at the centre of StartRoom, whatever room they left
				// from, so StartRoom must already be set when this runs.
				this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_InstantiateLevelPersistentHero, new object[]
				{
					heroPersistentData.OwnerPlayerID,
					heroPersistentData.HeroDescName,
					heroPersistentData.Level,
					heroPersistentData.UnlockLevel,
					heroPersistentData.HasOperatingBonus,
					this.StartRoom.UniqueID.ID,
					this.StartRoom.CenterPosition,
					heroPersistentData.Items,
					heroPersistentData.FloorRecruited,
					heroPersistentData.PermanentDescriptors,
					heroPersistentData.IsStartingHero,
					heroPersistentData.TamedMobData,
					heroPersistentData.CurrentRespawnRoomCount
				});
			}
		}
		// Replaces any lazily built pool with the saved one;
		// AssertDiscoverableHeroPoolIsInitialized then leaves it as is because it is no longer
		// null.
		this.discoverableHeroPool = levelPersistentData.HeroConfigNamePool.ToList<StaticString>();
		this.TotalMissedDoorCount = levelPersistentData.TotalMissedDoorCount;
		// Saved stories whose name matches no config are skipped. Configs not named in the save
		// keep their current step index.
		if (levelPersistentData.StoriesInProgress != null)
		{
			StoryDialogConfig[] storyDialogConfigs = Databases.GetDatabase<StoryDialogConfig>(false).GetValues();
			StorySaveData[] storiesInProgress = levelPersistentData.StoriesInProgress;
			for (int j = 0; j < storiesInProgress.Length; j++)
			{
				StorySaveData savedStory = storiesInProgress[j];
				StoryDialogConfig storyDialogConfig = storyDialogConfigs.FirstOrDefault((StoryDialogConfig s) => s.Name == (StaticString)savedStory.StoryName);
				if (storyDialogConfig != null)
				{
					storyDialogConfig.CurrentStepIndex = savedStory.StepIndex;
				}
			}
		}
		StoryDialogManager storyDialogManager = SingletonManager.Get<StoryDialogManager>(true);
		if (storyDialogManager != null)
		{
			storyDialogManager.LastStoryPlayed = levelPersistentData.LastStoryPlayed;
		}
		// Hero groups are overwritten only when the save has them; otherwise the control manager
		// keeps its current groups.
		if (levelPersistentData.HeroGroups != null)
		{
			this.gameControlManager.HeroGroups = levelPersistentData.HeroGroups;
		}
		Diagnostics.Log("Level persistant data load success!");
		return true;
	}

	/// <summary>
	/// Runs on every peer and adds the item to the shared BackpackInventory, with buyerPlayerID
	/// recorded as its owner.
	/// </summary>
	private void RPC_BuildBackpackInventoryItem(StaticString itemCfgName, StaticString rarityCfgName, ulong buyerPlayerID)
	{
		InventoryItem.BuildInventoryItem(itemCfgName, rarityCfgName, this.BackpackInventory, buyerPlayerID, true, false);
	}

	/// <summary>
	/// Level-carried heroes are always created as recruited and recruitable. Unlike
	/// RPC_InstantiateSavedHero, no health, health malus or skill state is applied, so those start
	/// from whatever InitForSaveRestore sets.
	/// </summary>
	private void RPC_InstantiateLevelPersistentHero(ulong ownerPlayerID, StaticString heroConfigName, int level, int unlockLevel, bool hasOperatingBonus, int spawnRoomID, Vector3 spawnPosition, HeroItemData[] items, int floorRecruited, StaticString[] permanentDescriptors, bool isStartingHero, MobSaveData tamedMobData, int currentRespawnRoomCount)
	{
		this.DoInstantiateSavedHero(ownerPlayerID, heroConfigName, level, unlockLevel, hasOperatingBonus, spawnRoomID, spawnPosition, items, true, floorRecruited, permanentDescriptors, isStartingHero, tamedMobData, currentRespawnRoomCount, true);
	}

	/// <summary>
	/// Creates the hero on every peer, but only the owning peer restores health malus, health and
	/// each active skill's LastActivityTurn. First throws when a saved skill name has no match; the
	/// catch logs it, and any skills after it are left untouched.
	/// </summary>
	private void RPC_InstantiateSavedHero(ulong ownerPlayerID, StaticString heroConfigName, int level, int unlockLevel, bool hasOperatingBonus, int spawnRoomID, Vector3 spawnPosition, HeroItemData[] items, bool isRecruited, int floorRecruited, StaticString[] permanentDescriptors, bool isStartingHero, HeroActiveSkillData[] activeSkills, float healthValue, float permanantHealthMalus, MobSaveData tamedMobData, int currentRespawnRoomCount, bool recruitable)
	{
		try
		{
			Hero hero = this.DoInstantiateSavedHero(ownerPlayerID, heroConfigName, level, unlockLevel, hasOperatingBonus, spawnRoomID, spawnPosition, items, isRecruited, floorRecruited, permanentDescriptors, isStartingHero, tamedMobData, currentRespawnRoomCount, recruitable);
			if (ownerPlayerID == this.gameNetManager.GetLocalPlayerID())
			{
				hero.HealthCpnt.PermanantHealthMalus = permanantHealthMalus;
				hero.HealthCpnt.SetHealth(healthValue, false, false);
				foreach (HeroActiveSkillData skillData in activeSkills)
				{
					hero.FilteredActiveSkills.First((ActiveSkill s) => s.Config.Name == skillData.SkillName).LastActivityTurn = skillData.LastActivityTurn;
				}
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Dungeon.RPC_InstantiateSavedHero: exception raised {0}\n{1}", new object[]
			{
				ex.Message,
				ex.StackTrace
			});
		}
	}

	/// <summary>
	/// Looks up the tamer by category and ID and logs an error without spawning anything if it is
	/// missing. Any exception is logged instead of leaving the RPC.
	/// </summary>
	private void RPC_InstantiateTamedMob(ulong ownerPlayerID, int tamerID, StaticString tamerCategory, StaticString mobClassName, Int2Position spawnPosition, int spawnRoomID, float health, int level, int tameKillCount)
	{
		try
		{
			Hero hero = (Hero)UniqueIDManager.Get(tamerCategory, tamerID);
			if (hero == null)
			{
				Diagnostics.LogError("RPC_InstantiateTamedMob: Can't find hero {0} of category {1}", new object[]
				{
					tamerID,
					tamerCategory
				});
			}
			else
			{
				// Room ID 0 at position (0,0) means no saved location, so the mob spawns at the
				// centre of the tamer's current room.
				if (spawnRoomID == 0 && spawnPosition.x == 0 && spawnPosition.y == 0)
				{
					spawnRoomID = hero.RoomElement.ParentRoom.UniqueID.ID;
					spawnPosition = (Int2Position)hero.RoomElement.ParentRoom.CenterPosition;
				}
				Mob mob = this.DoInstantiateMob(ownerPlayerID, mobClassName, spawnPosition, spawnRoomID, string.Empty);
				if (mob != null)
				{
					hero.DoTameMob(mob, false);
					// The mob is levelled up level − 1 times from its starting level, e.g. a saved
					// level 3 gives two TameLevelUp calls; a level of 1 or less gives none.
					for (int i = 1; i < level; i++)
					{
						mob.TameLevelUp(true);
					}
					mob.TameKillCount = tameKillCount;
					// Health is written after taming and the level-ups, so the saved value is the
					// last one set.
					mob.HealthCpnt.SetHealth(health, false, false);
				}
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Exception raised while executing Dungeon.RPC_InstantiateTamedMob: {0}\n{1}", new object[]
			{
				ex.Message,
				ex.StackTrace
			});
		}
	}

	/// <summary>
	/// Shared by both hero-instantiation RPCs and runs on every peer. It looks up the spawn room by
	/// ID, instantiates the hero prefab at spawnPosition, registers it for scaling, groups its
	/// items by category, then calls InitForSaveRestore.
	/// </summary>
	private Hero DoInstantiateSavedHero(ulong ownerPlayerID, StaticString heroConfigName, int level, int unlockLevel, bool hasOperatingBonus, int spawnRoomID, Vector3 spawnPosition, HeroItemData[] items, bool isRecruited, int floorRecruited, StaticString[] permanentDescriptors, bool isStartingHero, MobSaveData tamedMobData, int currentRespawnRoomCount, bool recruitable)
	{
		Room room = UniqueIDManager.Get<Room>(spawnRoomID);
		GameObject heroObject = (GameObject)UnityEngine.Object.Instantiate(this.heroPfb, spawnPosition, Quaternion.identity);
		this.AddDynamicElementForScaling(heroObject.transform, null);
		Hero hero = heroObject.GetComponent<Hero>();
		Dictionary<StaticString, List<ItemPersistentData>> itemsByCategory = new Dictionary<StaticString, List<ItemPersistentData>>();
		foreach (HeroItemData heroItemData in items)
		{
			ItemPersistentData item = new ItemPersistentData
			{
				ItemDescName = heroItemData.ItemDescName,
				RarityDescName = heroItemData.RarityDescName
			};
			// Several items can share a category, e.g. two items whose CategoryName is the same
			// end up in one list of two.
			if (!itemsByCategory.ContainsKey(heroItemData.CategoryName))
			{
				itemsByCategory[heroItemData.CategoryName] = new List<ItemPersistentData>();
			}
			itemsByCategory[heroItemData.CategoryName].Add(item);
		}
		hero.InitForSaveRestore(ownerPlayerID, heroConfigName, room, isRecruited, level, unlockLevel, hasOperatingBonus, itemsByCategory, floorRecruited, permanentDescriptors, isStartingHero, currentRespawnRoomCount, recruitable);
		// Only the peer that owns the hero broadcasts the tamed-mob RPC, so the mob is requested
		// once even though this method runs on every peer.
		if (!string.IsNullOrEmpty((string)tamedMobData.SimDescName) && hero.NetSyncElement.IsOwnedByLocalPlayer())
		{
			this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_InstantiateTamedMob, new object[]
			{
				ownerPlayerID,
				hero.UniqueID.ID,
				hero.UniqueID.GetCategory(),
				tamedMobData.SimDescName,
				(Int2Position)tamedMobData.Position,
				tamedMobData.ParentRoomID,
				tamedMobData.HealthValue,
				tamedMobData.Level,
				tamedMobData.TameKillCount
			});
		}
		return hero;
	}

	/// <summary>
	/// Looks up the auto-save entry in the user profile for the current lobby players and session
	/// type.
	/// </summary>
	public SaveInfo GetCurrentAutoSaveInfo()
	{
		return UserProfile.Data.GetSaveInfo(this.gameNetManager.GetLobbyPlayerIDs(), this.gameNetManager.IsMultiplayerSession(), true);
	}

	public SingletonNetSyncElement NetSyncElement { get; private set; }
	public Room ExitRoom { get; set; }
	public Inventory[] Inventories { get; private set; }
    public GamePhase CurrentGamePhase { get; private set; }
    public ShipConfig ShipConfig { get; private set; }
    public SimulationDescriptor ShipDesc { get; private set; }
    public string CrystalType { get; private set; }
	/// <summary>
	/// Exposes backing fields that are not set in this class part.
	/// </summary>
	public Vector3 ContainerScale { get { return this.containerScale;} }
	public List<Room> PoweredRooms { get { return this.dustPoweredRooms; } }
    public GameObject PowerPulseMinorModuleAlternativeVFXPfb { get { return this.powerPulseMinorModuleAlternativeVFXPfb; } }
    public GameObject PowerPulseMajorModuleAlternativeVFXPfb { get { return this.powerPulseMajorModuleAlternativeVFXPfb; } }

    public bool IsLevelOver { get; private set; }
    public int Level { get; private set; }
    public GameDifficulty Difficulty { get; private set; }
    public int Turn { get; private set; }
	/// <summary>
	/// Counts the same openedRooms list that OpenedRooms returns.
	/// </summary>
	public int OpenRoomsCount { get { return this.openedRooms.Count; } }
	public List<Room> OpenedRooms { get { return this.openedRooms; } }
    public DungeonStatistics Statistics { get; private set; }
    public UnityEngine.Transform StaticContainer { get { return this.staticContainer; } }
    public float GameStartTime { get; private set; }
    public int ExitWaveNumber { get; private set; }
    public Room StartRoom { get; set; }
    public CrystalState CurrentCrystalState { get; set; }
    public int MajorModuleSlotCount { get; set; }
    public int MinorModuleSlotCount { get; set; }
    public int OpeningDoorCount { get; set; }
    public float CurrentLevelDifficulty { get; private set; }
    public bool ShouldDifficultyIncrease { get; private set; }
    public float EventProbBonus { get; private set; }
    public int ActivatingModuleCount { get;  set; }
    public Transform CrystalTfm { get; private set; }
	public Inventory SharedInventory { get; private set; }
	public Inventory BackpackInventory { get; private set; }
    public int PluggedOnExitSlotCrystalCount { get; private set; }
    public int MaxDepth { get; set; }
    public int RoomCount { get; set; }

    public List<SelectedMob> LevelSelectedMobs { get; private set; }
    public int TotalMissedDoorCount { get; private set; }
    public int AliveMajorModuleCount { get; set; }

    public bool IsStarted { get; private set; }
    public bool IsDisplayed { get; private set; }
    public StaticString ShipName { get; private set; }

    /// <summary>
    /// Caches singletons and services, subscribes OnGameStopped and OnSimChildAdded, and reads the
    /// static nextDungeonGenerationParams, which must be assigned before this component starts.
    /// constructionPanel is fetched only under the PC control scheme and stays null otherwise.
    /// </summary>
    private void Start()
	{
		this.NetSyncElement = base.GetComponent<SingletonNetSyncElement>();
        this.DynamicRoomEventCounts = new Dictionary<RoomEvent, int>();
        this.mainGameScreen = SingletonManager.Get<MainGameScreen>(true);
        this.gameMenuPanel = SingletonManager.Get<GameMenuPanel>(true);
        this.endLevelPanel = SingletonManager.Get<EndLevelPanel>(true);
        this.gameOverPanel = SingletonManager.Get<GameOverPanel>(true);
        this.victoryPanel = SingletonManager.Get<VictoryPanel>(true);
        this.cameraDragSupport = SingletonManager.Get<CameraDragSupport>(true);
        this.requesterPanel = SingletonManager.Get<RequesterPanel>(true);
        this.chatPanelInGame = SingletonManager.Get<ChatPanelInGame>(true);
        this.achievementManager = SingletonManager.Get<AchievementManagerDOTE>(true);
        this.heroPanel = SingletonManager.Get<HeroPanel>(true);
        this.gameEventManager = Cyrotor.Unity.Framework.Services.GetService<IGameEventService>();
        this.gameEventManager.OnGameStopped += this.OnGameStopped;
        this.guiService = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
        this.gameCameraManager = Cyrotor.Unity.Framework.Services.GetService<IGameCameraService>();
        this.gameResolutionManager = Cyrotor.Unity.Framework.Services.GetService<IGameResolutionService>();
        this.gameControlManager = Cyrotor.Unity.Framework.Services.GetService<IGameControlService>();
        this.inputManager = Cyrotor.Unity.Framework.Services.GetService<IInputService>();
        if (this.inputManager.CurrentControlScheme == ControlScheme.Pc)
        {
            this.constructionPanel = SingletonManager.Get<ConstructionPanel>(true);
        }
        this.audioEventManager = Cyrotor.Unity.Framework.Services.GetService<IAudioEventService>();
        this.gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
        this.steamDLCController = SingletonManager.Get<DLCController>(true);
        this.lift = SingletonManager.Get<Lift>(true);
        this.selectableManager = SingletonManager.Get<SelectableManager>(true);
        this.OnSimChildAdded += this.SimMB_OnSimChildAdded;
		this.generationParams = Dungeon.nextDungeonGenerationParams;
        this.Level = this.generationParams.Level;
        this.gameConfig = GameConfig.GetGameConfig();
        // Maps each hero-group index to a Control parsed from its name, e.g. index 2 becomes
        // "SelectHero2", which must exist in the Control enum.
        for (int i = 0; i < GameControlManager.HeroGroupCount; i++)
		{
			Control selectHeroControl = ("SelectHero" + i).ToEnum<Control>();
			this.selectHeroControlByIndex.Add(i, selectHeroControl);
		}
		if (this.inputManager.CurrentControlScheme == ControlScheme.Xbox360)
		{
			this.mainGameScreen.XboxRoomPowerIcon.Visible = true;
		}
	}

	public Inventory GetBestAvailableInventoryForPlayer(ulong playerID)
	{
		return Inventory.GetBestAvailableInventory(this.Inventories, playerID);
	}
    /// <summary>
    /// Lazy setup: it runs only while the pool is null and feeds every hero config through
    /// AddToDiscoverableHeroPool; once the pool exists, including one restored from a save, it is
    /// never rebuilt here.
    /// </summary>
    public void AssertDiscoverableHeroPoolIsInitialized()
    {
        if (this.discoverableHeroPool != null)
        {
            return;
        }
        this.discoverableHeroPool = new List<StaticString>();
        HeroConfig[] heroConfigs = Databases.GetDatabase<HeroConfig>(false).GetValues();
        foreach (HeroConfig config in heroConfigs)
        {
            this.AddToDiscoverableHeroPool(config);
        }
    }
    /// <summary>
    /// Removes the hero's config from the discoverable pool so it is not offered again. A
    /// non-hidden hero missing from the pool logs an error and returns before any stats work; a
    /// hidden hero bypasses that check.
    /// </summary>
    public void RegisterHeroSpawn(Hero hero, bool updateDiscoverableHeroPool = true)
	{
		HeroConfig config = hero.Config;
		if (updateDiscoverableHeroPool)
		{
			this.AssertDiscoverableHeroPoolIsInitialized();
			if (!config.IsHidden() && !this.discoverableHeroPool.Contains(config.Name))
			{
				Diagnostics.LogError(config.Name + " not in hero pool!");
				return;
			}
			this.discoverableHeroPool.Remove(config.Name);
		}
		int heroStatsIndex = UserProfile.Data.HeroesGameStats.FindIndex((HeroGameStatsData h) => h.ConfigName == config.Name);
		if (heroStatsIndex < 0)
		{
			Diagnostics.LogError(config.Name + " not found in game stats!");
			return;
		}
		// Discovery and unlock tracking change the profile only on the owning peer. The stats
		// entry is read, changed and written back to the list before the profile is saved.
		if (hero.NetSyncElement.IsOwnedByLocalPlayer())
		{
			HeroGameStatsData heroGameStats = UserProfile.Data.HeroesGameStats[heroStatsIndex];
			if (heroGameStats.Status == HeroStatus.Undiscovered)
			{
				Diagnostics.Log(heroGameStats.ConfigName + " discovered!");
				heroGameStats.Status = HeroStatus.Discovered;
				UserProfile.Data.HeroesGameStats[heroStatsIndex] = heroGameStats;
				UserProfile.SaveToFile();
			}


            // This uses the copy just updated, so a hero discovered a moment ago also gets an
            // unlock target. With Level 4 and UnlockLevelCount 3, UnlockLevel becomes 7; a
            // non-zero UnlockLevel is kept.
            if (heroGameStats.Status != HeroStatus.Unlocked)
            {
                if (!config.IsHidden() && hero.UnlockLevel == 0)
                {
                    hero.UnlockLevel = this.Level + config.UnlockLevelCount;
                    Diagnostics.Log("Start unlock UnlockLevel=" + hero.UnlockLevel);
                }
            }
		}
	}
	public void RegisterHeroRecruitment(Hero hero)
	{
		this.IncrementHeroStat(hero, 1, 0, 0);
	}
	public void RegisterHeroDeath(Hero hero)
	{
		this.IncrementHeroStat(hero, 0, 1, 0);
	}
	public void RegisterHeroVictory(Hero hero)
	{
		this.IncrementHeroStat(hero, 0, 0, 1);
	}
	/// <summary>
	/// Adds the given increments to the hero's profile stats and saves the profile on every
	/// successful call. The hero must have a stats entry and be Discovered or Unlocked, unless its
	/// config is hidden; otherwise it logs an error and changes nothing.
	/// </summary>
	private void IncrementHeroStat(Hero hero, int recruitCountInc = 0, int deathCountInc = 0, int victoryCountInc = 0)
	{
		HeroConfig config = hero.Config;
		int heroStatsIndex = UserProfile.Data.HeroesGameStats.FindIndex((HeroGameStatsData h) => h.ConfigName == config.Name);
		if (heroStatsIndex < 0)
		{
			Diagnostics.LogError("No game stats for " + config.Name + "!");
			return;
		}
		HeroGameStatsData heroGameStatsData = UserProfile.Data.HeroesGameStats[heroStatsIndex];
		if (heroGameStatsData.Status != HeroStatus.Discovered && heroGameStatsData.Status != HeroStatus.Unlocked && !config.IsHidden())
		{
			Diagnostics.LogError(config.Name + " not discovered (" + heroGameStatsData.Status + ")!");
			return;
		}
		heroGameStatsData.RecruitCount += recruitCountInc;
		heroGameStatsData.DeathCount += deathCountInc;
		heroGameStatsData.VictoryCount += victoryCountInc;
		UserProfile.Data.HeroesGameStats[heroStatsIndex] = heroGameStatsData;
		UserProfile.SaveToFile();
	}
	/// <summary>
	/// Lists the config names, in profile order, that are Unlocked or hidden and that DLCController
	/// reports as available. Stats entries with no matching config are skipped. The controller is
	/// fetched here if it is still null.
	/// </summary>
	public List<StaticString> GetUnlockedHeroes()
	{
		if (this.steamDLCController == null)
		{
			this.steamDLCController = SingletonManager.Get<DLCController>(true);
		}
		List<StaticString> unlockedHeroes = new List<StaticString>();
		for (int i = 0; i < UserProfile.Data.HeroesGameStats.Count; i++)
		{
			HeroGameStatsData heroGameStatsData = UserProfile.Data.HeroesGameStats[i];
			HeroConfig heroConfig = Databases.GetDatabase<HeroConfig>(false).GetValue(heroGameStatsData.ConfigName);
			if (heroConfig != null)
			{
				if (heroGameStatsData.Status == HeroStatus.Unlocked || heroConfig.IsHidden())
				{
					if (this.steamDLCController.IsObjectAvailable(DLCObjectType.Hero, heroGameStatsData.ConfigName))
					{
						unlockedHeroes.Add(heroGameStatsData.ConfigName);
					}
				}
			}
		}
		return unlockedHeroes;
	}
	/// <summary>
	/// Localizes the title, then applies each target/content replacement in order, e.g. target
	/// "$Count" with content "3". The loop is bounded by replaceTargets, so replaceContents needs
	/// at least as many entries. If either array is null, no replacement is done.
	/// </summary>
	private void RPC_EnqueueEventNotification(StaticString eventType, string eventTitle, string[] replaceTargets, string[] replaceContents)
	{
		string message = AgeLocalizer.Instance.LocalizeString(eventTitle);
		if (replaceTargets != null && replaceContents != null)
		{
			for (int i = 0; i < replaceTargets.Length; i++)
			{
				message = message.Replace(replaceTargets[i], replaceContents[i]);
			}
		}
		this.EnqueueEventNotification(eventType, message);
	}
	/// <summary>
	/// The enum value's name is used as the GUI element key.
	/// </summary>
	public void EnqueueEventNotification(RoomEvent roomEvent)
	{
		this.EnqueueEventNotification((StaticString)roomEvent.ToString());
	}
	/// <summary>
	/// Notifies only when a GUI element with this name exists; otherwise nothing is logged. The
	/// element is written into the shared cachedGUIElement field.
	/// </summary>
	public void EnqueueEventNotification(StaticString eventName)
	{
		if (this.guiService.GuiPanelHelper.TryGetGuiElement(eventName, out this.cachedGUIElement))
		{
			this.EnqueueEventNotification(eventName, AgeLocalizer.Instance.LocalizeString(this.cachedGUIElement.Title));
		}
	}
	/// <summary>
	/// Event notifications go to the log panel only, with no pop-up.
	/// </summary>
	public void EnqueueEventNotification(StaticString eventType, string message)
	{
		SingletonManager.Get<LogPanel>(true).AddLog(message, NotificationType.Event, eventType);
	}
	/// <summary>
	/// Messages go both to the notification pop-up queue and to the log, both as
	/// NotificationType.Message.
	/// </summary>
	public void EnqueueNotification(string message, NotificationClickHandler onClick = null, StaticString eventType = null, bool foreGround = false, string notificationInformation = null)
	{
		SingletonManager.Get<NotificationPanel>(true).EnqueueNotification(message, NotificationType.Message, onClick, foreGround, notificationInformation);
		SingletonManager.Get<LogPanel>(true).AddLog(message, NotificationType.Message, eventType);
	}
	/// <summary>
	/// Same as EnqueueNotification but with the caller's notification type, and it also plays the
	/// unlock jingle.
	/// </summary>
	public void EnqueueUnlockNotification(string message, NotificationType notificationType, NotificationClickHandler onClick = null, StaticString eventType = null, bool foreGround = false, string notificationInformation = null)
	{
		SingletonManager.Get<NotificationPanel>(true).EnqueueNotification(message, notificationType, onClick, foreGround, notificationInformation);
		SingletonManager.Get<LogPanel>(true).AddLog(message, notificationType, eventType);
		this.audioEventManager.Play2DEvent("Master/Jingles/Unlock");
	}
}
