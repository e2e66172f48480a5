/*
 * Rebuilds a running dungeon level from a GameSaveData snapshot in one long method that restores
 * it section by section: level counters and statistics, resources, blueprints, inventories, doors,
 * room power, heroes, modules, special room modules, merchants, loot, exits, random-pick counters,
 * stories, and finally UI and camera. Each optional section is skipped when its array is null, and
 * saved objects are found again by their unique IDs through UniqueIDManager. The fog and
 * operated-module passes near the end read the power and module state set up by earlier sections,
 * so the order of sections matters. Resource totals, the log panel and the camera are restored
 * only on the server or in single player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using ConsoleUtils;
using Pathfinding;
using UnityEngine;

public partial class Dungeon : SimMonoBehaviour
{
	/// <summary>
	/// Returns true once every present section is restored; returns false at the first saved ID
	/// that no longer resolves to a door, room or slot, or when a special module can't be built or
	/// a stele type is unknown. Sections applied before such a failure are not rolled back.
	/// </summary>
	private bool LoadSavedGame(GameSaveData gameSaveData)
	{
		Diagnostics.Log("Loading user save");
		// The local and server IDs are read once and reused below: the local ID for per-player
		// data and as the fallback owner, the server ID as the owner of shared objects such as
		// artifacts, steles, merchants, loot and exits.
		ulong localPlayerID = gameNetManager.GetLocalPlayerID();
		ulong serverPlayerID = gameNetManager.GetServerPlayerID();
		bool isServerOrSinglePlayer = gameNetManager.IsServerOrSinglePlayer();
		Diagnostics.Log("Restoring level data");
		Turn = gameSaveData.Turn;
		CurrentLevelDifficulty = gameSaveData.CurrentLevelDifficulty;
		ExitWaveNumber = gameSaveData.ExitWaveNumber;
		// Moves the start time back so that Time.time - GameStartTime equals the saved level time;
		// for example, Time.time 50 and a saved level time of 300 give GameStartTime -250, so the
		// level clock resumes at 300.
		GameStartTime = Time.time - gameSaveData.CurrentLevelTime;
		Diagnostics.Log("Restoring stats");
		Statistics.ImportStatistics(gameSaveData.StatisticsKeys, gameSaveData.StatisticsValues);
		Diagnostics.Log("Restoring ship: " + (string)gameSaveData.ShipName);
		SetShip(gameSaveData.ShipName);
		Diagnostics.Log("Restoring FIDS");
		// Dust is a shared stock, so only the server or single player adds it. Clients skip this
		// step so the amount isn't counted twice.
		if (isServerOrSinglePlayer)
		{
			AddDust(gameSaveData.DustStock);
		}
		PlayerSaveData[] players = gameSaveData.Players;
		for (int i = 0; i < players.Length; i++)
		{
			PlayerSaveData playerSaveData = players[i];
			// Only the local player's food, industry and science are restored here; other players'
			// entries are skipped and left to their own machines.
			if (playerSaveData.ID != localPlayerID)
			{
				continue;
			}
			Player playerByID = Player.GetPlayerByID(playerSaveData.ID);
			playerByID.AddFood(playerSaveData.FoodStock);
			playerByID.AddIndustry(playerSaveData.IndustryStock);
			playerByID.AddScience(playerSaveData.ScienceStock);
		}
		if (gameSaveData.UnlockedBluePrints != null)
		{
			Diagnostics.Log("Restoring blueprints");
			BluePrintSaveData[] unlockedBluePrints = gameSaveData.UnlockedBluePrints;
			foreach (BluePrintSaveData bluePrintSaveData in unlockedBluePrints)
			{
				UnlockBluePrintForSaveRestore(bluePrintSaveData.BluePrintName);
			}
		}
		if (gameSaveData.ResearchableBluePrints != null)
		{
			SetResearchableBluePrintsFromSave(gameSaveData.ResearchableBluePrints);
		}
		if (gameSaveData.LockedBluePrints != null)
		{
			// The saved locked list replaces the current one outright instead of being merged with
			// it.
			lockedBluePrints = gameSaveData.LockedBluePrints.ToList();
		}
		if (gameSaveData.GeneralInventoryItems != null)
		{
			Diagnostics.Log("Restoring shared inventory");
			InventoryItemData[] generalInventoryItems = gameSaveData.GeneralInventoryItems;
			foreach (InventoryItemData inventoryItemData in generalInventoryItems)
			{
				// An owner ID of 0 is treated as unset, and such items go to the local player.
				ulong ownerPlayerID = ((inventoryItemData.OwnerPlayerID > 0) ? inventoryItemData.OwnerPlayerID : localPlayerID);
				InventoryItem.BuildInventoryItem(inventoryItemData.ItemDescName, inventoryItemData.RarityDescName, SharedInventory, ownerPlayerID);
			}
		}
		if (gameSaveData.BackpackInventoryItems != null)
		{
			Diagnostics.Log("Restoring backpack");
			InventoryItemData[] backpackInventoryItems = gameSaveData.BackpackInventoryItems;
			foreach (InventoryItemData backpackItemData in backpackInventoryItems)
			{
				ulong backpackItemOwnerID = ((backpackItemData.OwnerPlayerID > 0) ? backpackItemData.OwnerPlayerID : localPlayerID);
				InventoryItem.BuildInventoryItem(backpackItemData.ItemDescName, backpackItemData.RarityDescName, BackpackInventory, backpackItemOwnerID);
			}
		}
		if (gameSaveData.OpenedDoorsHistory != null)
		{
			Diagnostics.Log("Restoring doors");
			DoorOpeningData[] openedDoorsHistory = gameSaveData.OpenedDoorsHistory;
			for (int j = 0; j < openedDoorsHistory.Length; j++)
			{
				DoorOpeningData doorOpeningData = openedDoorsHistory[j];
				// Doors are replayed in the saved history order, and the room each one was opened
				// from is resolved as well.
				Door door = UniqueIDManager.Get<Door>(doorOpeningData.DoorID);
				if (door == null)
				{
					Diagnostics.LogError("Could not restore {0} door in room {1} (door not found)!", doorOpeningData.DoorID, doorOpeningData.OpeningRoomID);
					return false;
				}
				Room openingRoom = null;
				// A negative room ID means the door was opened without an opening room, so null is
				// passed to OpenForSaveRestore.
				if (doorOpeningData.OpeningRoomID >= 0)
				{
					openingRoom = UniqueIDManager.Get<Room>(doorOpeningData.OpeningRoomID);
					if (openingRoom == null)
					{
						Diagnostics.LogError("Could not restore {0} door in room {1} (room not found)!", doorOpeningData.DoorID, doorOpeningData.OpeningRoomID);
						return false;
					}
				}
				door.OpenForSaveRestore(openingRoom);
			}
		}
		if (gameSaveData.PoweredRooms != null)
		{
			Diagnostics.Log("Restoring rooms power");
			// Restoring power takes two passes. First, EMP state is applied and powered rooms are
			// collected. Then rooms are powered in order of increasing depth with limited retries,
			// and finally rooms saved as unpowering with a delay are switched off.
			List<Room> roomsToPower = new List<Room>();
			List<Room> roomsToUnpower = new List<Room>();
			Dictionary<int, RoomPowerData> powerDataByRoomID = new Dictionary<int, RoomPowerData>();
			RoomPowerData[] poweredRooms = gameSaveData.PoweredRooms;
			Room room;
			foreach (RoomPowerData roomPowerData in poweredRooms)
			{
				room = UniqueIDManager.Get<Room>(roomPowerData.RoomID);
				if (room == null)
				{
					Diagnostics.LogError("Could not restore {0} room power (not found)!", roomPowerData.RoomID);
					return false;
				}
				// Dictionary.Add throws if two entries share a RoomID, so the save must hold at
				// most one power entry per room.
				powerDataByRoomID.Add(roomPowerData.RoomID, roomPowerData);
				if (roomPowerData.EmpTurnsRemaining > 0)
				{
					// EMP is applied silently and before any powering, so powering below happens
					// against the room's restored EMP state.
					room.DoApplyEMP(emp: true, roomPowerData.EmpTurnsRemaining, silent: true);
				}
				if (roomPowerData.IsPowered)
				{
					roomsToPower.Add(room);
					if (roomPowerData.IsUnpoweringWithDelay)
					{
						roomsToUnpower.Add(room);
					}
				}
			}
			// Shallower rooms are powered first.
			roomsToPower = roomsToPower.OrderBy((Room r) => r.Depth).ToList();
			int retryCount = 0;
			// A room that is still unpowered after its attempt goes to the back of the queue, so
			// the rooms after it are tried before it is tried again. retryCount counts re-queues
			// across all rooms together, so at most 100 retries happen in total; for example, one
			// room that never powers uses up all 100 retries by itself.
			while (roomsToPower.Count > 0 && retryCount < 100)
			{
				room = roomsToPower.PullAt(0);
				RoomPowerData savedPowerData = powerDataByRoomID[room.UniqueID.ID];
				// Rooms whose power was forced are restored through DoAutoPower with their event
				// flag. Other rooms go through the normal DoPower path, and only the server or
				// single player checks whether the room can actually be powered.
				if (savedPowerData.IsPowerForced)
				{
					room.DoAutoPower(power: true, savedPowerData.IsPowerForcedFromEvent, savedPowerData.NEW_PowerPlayerID);
				}
				else
				{
					room.DoPower(savedPowerData.NEW_PowerPlayerID, playPowerVFX: false, checkCrystalState: true, consumeDust: true, checkIfCanBePowered: isServerOrSinglePlayer);
				}
				if (!room.IsPowered)
				{
					roomsToPower.Add(room);
					retryCount++;
				}
			}
			// Rooms left unpowered only produce a logged error; the load goes on and can still
			// return true.
			if (roomsToPower.Count > 0)
			{
				Diagnostics.LogError("Couldn't restore all rooms to power (" + roomsToPower.Count + " remaining)");
			}
			// Unpowering happens only after every room has had its power pass, and the local
			// player is given as the actor.
			foreach (Room roomToUnpower in roomsToUnpower)
			{
				roomToUnpower.DoUnpower(localPlayerID);
			}
		}
		if (gameSaveData.Heroes != null)
		{
			Diagnostics.Log("Restoring {0} heroes", gameSaveData.Heroes.Length);
			HeroSaveData[] heroes = gameSaveData.Heroes;
			foreach (HeroSaveData heroSaveData in heroes)
			{
				// From save serial 19 on, each hero carries an owner ID and only the local
				// player's heroes are recreated here. Older saves have no owner IDs, so every hero
				// is kept and assigned to the local player below.
				if (gameSaveData.Version.Serial >= 19 && heroSaveData.OwnerPlayerID != localPlayerID)
				{
					continue;
				}
				Room heroRoom = UniqueIDManager.Get<Room>(heroSaveData.ParentRoomID);
				if (heroRoom == null)
				{
					Diagnostics.LogError("Could not restore {0} hero in room {1} (room not found)! Restoring in start room...", heroSaveData.SimDescName, heroSaveData.ParentRoomID);
					return false;
				}
				ulong heroOwnerPlayerID = heroSaveData.OwnerPlayerID;
				if (gameSaveData.Version.Serial < 19)
				{
					heroOwnerPlayerID = localPlayerID;
				}
				Diagnostics.Log("Restoring {0}", heroSaveData.SimDescName);
				// The hero is created through an RPC sent to all peers, not directly, so every
				// machine instantiates it. The last argument is the inverse of the saved
				// IsUnrecruitable flag.
				NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_InstantiateSavedHero, new object[] { heroOwnerPlayerID, heroSaveData.SimDescName, heroSaveData.Level, heroSaveData.UnlockLevel, heroSaveData.HasOperatingBonus, heroSaveData.ParentRoomID, heroSaveData.Position, heroSaveData.Items, heroSaveData.IsRecruited, heroSaveData.FloorRecruited, heroSaveData.PermanentDescriptors, heroSaveData.IsStartingHero, heroSaveData.ActiveSkills, heroSaveData.HealthValue, heroSaveData.PermanantHealthMalus, heroSaveData.TamedMob, heroSaveData.CurrentRespawnRoomCount, !heroSaveData.IsUnrecruitable });
			}
		}
		if (gameSaveData.HeroConfigNamePool != null)
		{
			discoverableHeroPool = gameSaveData.HeroConfigNamePool.ToList();
		}
		if (isServerOrSinglePlayer && gameSaveData.SelectedHeroIndexes != null)
		{
			int[] selectedHeroIndexes = gameSaveData.SelectedHeroIndexes;
			foreach (int heroIndex in selectedHeroIndexes)
			{
				// Guards the index against the list size: with 3 recruited heroes, index 2 passes
				// (3 >= 3) and index 3 is skipped (3 < 4).
				if (Hero.LocalPlayerActiveRecruitedHeroes.Count >= heroIndex + 1)
				{
					Hero.LocalPlayerActiveRecruitedHeroes[heroIndex].Select(notify: false, triggerEvents: false);
				}
			}
		}
		if (gameSaveData.LevelSelectedMobs != null)
		{
			Diagnostics.Log("Restoring {0} selected mobs", gameSaveData.LevelSelectedMobs.Length);
			// The selected-mob list is rebuilt from scratch. Entries whose class name matches no
			// filtered mob config are logged and dropped, not treated as a load failure.
			LevelSelectedMobs = new List<SelectedMob>();
			for (int mobIndex = 0; mobIndex < gameSaveData.LevelSelectedMobs.Length; mobIndex++)
			{
				SelectedMobSaveData selectedMobSaveData = gameSaveData.LevelSelectedMobs[mobIndex];
				MobConfig mobCfg = null;
				for (int configIndex = 0; configIndex < gameConfig.FilteredMobConfigs.Length; configIndex++)
				{
					if (gameConfig.FilteredMobConfigs[configIndex].Name == selectedMobSaveData.MobClassName)
					{
						mobCfg = gameConfig.FilteredMobConfigs[configIndex];
						break;
					}
				}
				if (mobCfg == null)
				{
					Diagnostics.LogError("Enable to find {0} mob config!", selectedMobSaveData.MobClassName);
					continue;
				}
				SelectedMob selectedMob = new SelectedMob
				{
					IsNew = selectedMobSaveData.IsNew,
					MobCfg = mobCfg
				};
				LevelSelectedMobs.Add(selectedMob);
			}
		}
		if (gameSaveData.MinorModules != null)
		{
			Diagnostics.Log("Restoring {0} minor modules", gameSaveData.MinorModules.Length);
			MinorModuleSaveData[] minorModules = gameSaveData.MinorModules;
			foreach (MinorModuleSaveData minorModuleSaveData in minorModules)
			{
				MinorModuleSlot minorModuleSlot = UniqueIDManager.Get<MinorModuleSlot>(minorModuleSaveData.SlotID);
				if (minorModuleSlot == null)
				{
					Diagnostics.LogError("Could not restore {0} minor module on #{1} slot (slot not found)!", minorModuleSaveData.BPName, minorModuleSaveData.SlotID);
					return false;
				}
				ulong minorModuleOwnerID = minorModuleSaveData.OwnerPlayerID;
				// As with heroes, saves older than serial 19 have no module owners, so the local
				// player becomes the owner.
				if (gameSaveData.Version.Serial < 19)
				{
					minorModuleOwnerID = localPlayerID;
				}
				Diagnostics.Log("Restoring {0}", minorModuleSaveData.BPName);
				// Modules are rebuilt with instant build, with the restoration flag on and with no
				// industry taken from the buyer, and they keep their saved health and kill count.
				minorModuleSlot.ParentRoom.DoBuildMinorModule(minorModuleOwnerID, minorModuleSaveData.BPName, minorModuleSlot, instantBuild: true, restoration: true, consumeIndustryOnBuyer: false, minorModuleSaveData.Health, minorModuleSaveData.KillCount);
			}
		}
		if (gameSaveData.MajorModules != null)
		{
			Diagnostics.Log("Restoring {0} major modules", gameSaveData.MajorModules.Length);
			MajorModuleSaveData[] majorModules = gameSaveData.MajorModules;
			foreach (MajorModuleSaveData majorModuleSaveData in majorModules)
			{
				Room majorModuleRoom = UniqueIDManager.Get<Room>(majorModuleSaveData.RoomID);
				if (majorModuleRoom == null)
				{
					Diagnostics.LogError("Could not restore {0} major module in room {1} (room not found)!", majorModuleSaveData.BPName, majorModuleSaveData.RoomID);
					return false;
				}
				ulong majorModuleOwnerID = majorModuleSaveData.OwnerPlayerID;
				if (gameSaveData.Version.Serial < 19)
				{
					majorModuleOwnerID = localPlayerID;
				}
				Diagnostics.Log("Restoring {0}", majorModuleSaveData.BPName);
				majorModuleRoom.DoBuildMajorModule(majorModuleOwnerID, majorModuleSaveData.BPName, instantBuild: true, restoration: true, consumeIndustryOnBuyer: false, majorModuleSaveData.Health);
			}
		}
		if (gameSaveData.ModuleSlots != null)
		{
			Diagnostics.Log("Restoring module slots");
			ModuleSlotSaveData[] moduleSlots = gameSaveData.ModuleSlots;
			foreach (ModuleSlotSaveData moduleSlotSaveData in moduleSlots)
			{
				StaticString slotCategory = moduleSlotSaveData.SlotCategory;
				// Older saves stored slot categories as type-name strings. These are replaced with
				// the string form of a numeric category before the lookup, since
				// UniqueIDManager.Get is keyed by category and ID here.
				if (slotCategory == "MinorModuleSlot")
				{
					Diagnostics.LogWarning("Converting old format slot category! ({0})", slotCategory);
					slotCategory = 14.ToString();
				}
				else if (slotCategory == "MajorModuleSlot")
				{
					Diagnostics.LogWarning("Converting old format slot category! ({0})", slotCategory);
					slotCategory = 12.ToString();
				}
				ModuleSlot moduleSlot = UniqueIDManager.Get(slotCategory, moduleSlotSaveData.SlotID) as ModuleSlot;
				if (moduleSlot == null)
				{
					Diagnostics.LogError("Could not restore {0}#{1} minor module slot (not found)!", slotCategory, moduleSlotSaveData.SlotID);
					return false;
				}
				// Only the destroyed module's look is shown in the slot; no working module is
				// rebuilt from this data.
				moduleSlot.DisplayDestroyedModule(moduleSlotSaveData.ModuleCategory, moduleSlotSaveData.ModuleConfigName, moduleSlotSaveData.ModuleLevel);
			}
		}
		if (gameSaveData.Artifacts != null)
		{
			Diagnostics.Log("Restoring artifacts");
			ArtifactSaveData[] artifacts = gameSaveData.Artifacts;
			foreach (ArtifactSaveData artifactSaveData in artifacts)
			{
				Room artifactRoom = UniqueIDManager.Get<Room>(artifactSaveData.RoomID);
				if (artifactRoom == null)
				{
					Diagnostics.LogError("Could not restore artifact in room {0} (room not found)!", artifactSaveData.RoomID);
					return false;
				}
				// Artifacts are rebuilt as a special major module owned by the server player. The
				// following null check detects a build the room refused.
				artifactRoom.DoBuildMajorModule(serverPlayerID, SimulationProperties.SpecialModule_Artifact, instantBuild: true, restoration: true, consumeIndustryOnBuyer: false, artifactSaveData.Health);
				if (artifactRoom.MajorModule == null)
				{
					Diagnostics.LogError("Could not restore artifact in room {0} (build denied)!", artifactSaveData.RoomID);
					return false;
				}
				Artifact artifact = artifactRoom.MajorModule as Artifact;
				if (!string.IsNullOrEmpty(artifactSaveData.ResearchedBPName))
				{
					// Any research in progress is restarted on the saved blueprint with its
					// original start turn, so its progress is measured from that turn.
					artifact.DoResearchBluePrint(artifactSaveData.ResearchedBPName, serverPlayerID, artifactSaveData.ResearchStartTurn, false);
				}
			}
		}
		if (gameSaveData.Steles != null)
		{
			Diagnostics.Log("Restoring stele");
			// Stele type configs are indexed by name for the lookups below. ToDictionary throws if
			// two configs share a name.
			Dictionary<StaticString, SteleTypeEventConfig> steleTypeConfigsByName = gameConfig.SteleTypeEventConfigs.ToDictionary((SteleTypeEventConfig s) => s.Name, (SteleTypeEventConfig s) => s);
			SteleSaveData[] steles = gameSaveData.Steles;
			foreach (SteleSaveData steleSaveData in steles)
			{
				Room steleRoom = UniqueIDManager.Get<Room>(steleSaveData.RoomID);
				if (steleRoom == null)
				{
					Diagnostics.LogError("Could not restore stele in room {0} (room not found)!", steleSaveData.RoomID);
					return false;
				}
				steleRoom.DoBuildMajorModule(serverPlayerID, SimulationProperties.SpecialModule_Stele, instantBuild: true, restoration: true, consumeIndustryOnBuyer: false, steleSaveData.Health);
				if (steleRoom.MajorModule == null)
				{
					Diagnostics.LogError("Could not restore stele in room {0} (build denied)!", steleSaveData.RoomID);
					return false;
				}
				Stele stele = steleRoom.MajorModule as Stele;
				if (!string.IsNullOrEmpty(steleSaveData.SteleTypeName))
				{
					// A saved stele type that no config matches stops the whole load with false.
					if (!steleTypeConfigsByName.ContainsKey(steleSaveData.SteleTypeName))
					{
						Diagnostics.Log("Cannot load stele type " + steleSaveData.SteleTypeName);
						return false;
					}
					stele.SetType(steleTypeConfigsByName[steleSaveData.SteleTypeName]);
					// The saved health is applied again after SetType, and only on the server or
					// in single player.
					if (isServerOrSinglePlayer)
					{
						stele.HealthCpnt.SetHealth(steleSaveData.Health);
					}
				}
			}
		}
		if (gameSaveData.RoomsCleanedFromModuleSlotsIDs != null)
		{
			Diagnostics.Log("Restoring rooms cleaned from module slots");
			int[] roomsCleanedFromModuleSlotsIDs = gameSaveData.RoomsCleanedFromModuleSlotsIDs;
			foreach (int id in roomsCleanedFromModuleSlotsIDs)
			{
				Room cleanedRoom = UniqueIDManager.Get<Room>(id);
				if (cleanedRoom == null)
				{
					Diagnostics.LogError("Could not restore module slots destruction on room {0} (room not found)!", id);
					return false;
				}
				// Rooms whose module slots were cleared in the saved game lose all their slots
				// again.
				cleanedRoom.DestroyAllModuleSlots();
			}
		}
		if (gameSaveData.Merchants != null)
		{
			Diagnostics.Log("Restoring merchants");
			MerchantSaveData[] merchants = gameSaveData.Merchants;
			foreach (MerchantSaveData merchantSaveData in merchants)
			{
				Room merchantRoom = UniqueIDManager.Get<Room>(merchantSaveData.ParentRoomID);
				if (merchantRoom == null)
				{
					Diagnostics.LogError("Could not restore merchant in room {0} (room not found)!", merchantSaveData.ParentRoomID);
					return false;
				}
				// Merchants saved without a config name use the "NPC_Merchant" config.
				NPCConfig nPCConfig = Databases.GetDatabase<NPCConfig>().GetValue(merchantSaveData.ConfigName ?? "NPC_Merchant");
				GameObject nPCPrefab = GetNPCPrefab(nPCConfig);
				GameObject npcObject = (GameObject)UnityEngine.Object.Instantiate(nPCPrefab, merchantSaveData.Position, Quaternion.identity);
				AddDynamicElementForScaling(npcObject.transform);
				NPCMerchant merchant = npcObject.GetComponent<NPCMerchant>();
				merchant.GiftCost = merchantSaveData.GiftCost;
				// Merchants are owned by the server player. The gift cost is set before
				// InitForSaveRestore, and health is restored after it.
				merchant.InitForSaveRestore(serverPlayerID, nPCConfig, merchantRoom, merchantSaveData.CurrencyConfig, merchantSaveData.IsInShop);
				merchant.HealthCpnt.SetHealth(merchantSaveData.Health);
				InventoryItemData[] items = merchantSaveData.Items;
				foreach (InventoryItemData inventoryItemData in items)
				{
					// Every restored stock item is built with the server as owner. The call also
					// receives whether the saved owner was the server, and the item's gift flag.
					InventoryItem.BuildInventoryItem(inventoryItemData.ItemDescName, inventoryItemData.RarityDescName, merchant.CurrentInventory, serverPlayerID, serverPlayerID == inventoryItemData.OwnerPlayerID, inventoryItemData.IsGift);
				}
			}
		}
		if (gameSaveData.LootItems != null)
		{
			Diagnostics.Log("Restoring {0} lootable items", gameSaveData.LootItems.Length);
			IDatabase<ItemConfig> itemConfigDb = Databases.GetDatabase<ItemConfig>();
			LootItemSaveData[] lootItems = gameSaveData.LootItems;
			foreach (LootItemSaveData lootItemSaveData in lootItems)
			{
				Room lootRoom = UniqueIDManager.Get<Room>(lootItemSaveData.ParentRoomID);
				if (lootRoom == null)
				{
					Diagnostics.LogError("Could not restore lootable item in room {0} (room not found)!", lootItemSaveData.ParentRoomID);
					return false;
				}
				GameObject itemPrefab = GetItemPrefab(lootItemSaveData.Type);
				GameObject lootItemObject = (GameObject)UnityEngine.Object.Instantiate(itemPrefab, lootItemSaveData.Position, Quaternion.identity);
				AddDynamicElementForScaling(lootItemObject.transform);
				Item lootItem = lootItemObject.GetComponent<Item>();
				// Hero items and chests are cast to ItemHero, and their contents are rebuilt only
				// when the saved list is non-empty. Otherwise ItemElements keeps whatever the
				// prefab holds.
				if (lootItemSaveData.Type == ItemType.ItemHero || lootItemSaveData.Type == ItemType.Chest)
				{
					if (lootItemSaveData.ChestItems != null && lootItemSaveData.ChestItems.Length != 0)
					{
						ItemHero itemHero = lootItem as ItemHero;
						itemHero.ItemElements = new List<ItemHeroElement>();
						InventoryItemData[] chestItems = lootItemSaveData.ChestItems;
						foreach (InventoryItemData chestItemData in chestItems)
						{
							ItemHeroConfig itemHeroConfig = itemConfigDb.GetValue(chestItemData.ItemDescName) as ItemHeroConfig;
							// A null rarity name gives a null rarity. Otherwise the rarity is
							// looked up on the item's config by name.
							RarityConfig rarity = ((!(chestItemData.RarityDescName != null)) ? null : itemHeroConfig.GetRandomRarityParametersByName(chestItemData.RarityDescName));
							itemHero.ItemElements.Add(new ItemHeroElement(itemHeroConfig, rarity));
						}
					}
				}
				// Init is called after any chest contents are filled in, and it always gets the
				// server as owner.
				lootItem.Init(serverPlayerID, lootItemSaveData.ItemName, null, lootRoom, lootItemSaveData.Type);
			}
		}
		if (gameSaveData.DustLoots != null)
		{
			Diagnostics.Log("Restoring dust loots");
			DustLootSaveData[] dustLoots = gameSaveData.DustLoots;
			foreach (DustLootSaveData dustLootSaveData in dustLoots)
			{
				Room dustLootRoom = UniqueIDManager.Get<Room>(dustLootSaveData.ParentRoomID);
				if (dustLootRoom == null)
				{
					Diagnostics.LogError("Could not restore dust loot in room {0} (room not found)!", dustLootSaveData.ParentRoomID);
					return false;
				}
				SpawnDustLoot(dustLootSaveData.Amount, dustLootRoom, dustLootSaveData.Position);
			}
		}
		if (gameSaveData.Exits != null)
		{
			Diagnostics.Log("Restoring exits");
			ExitSaveData[] exits = gameSaveData.Exits;
			foreach (ExitSaveData exitSaveData in exits)
			{
				Room exitRoom = UniqueIDManager.Get<Room>(exitSaveData.RoomID);
				if (exitRoom == null)
				{
					Diagnostics.LogError("Could not restore exit in room {0} (room not found)!", exitSaveData.RoomID);
					return false;
				}
				// Exits are restored as exit crystal slots added by the server player.
				exitRoom.DoAddCrystalSlot(serverPlayerID, isExitSlot: true);
			}
		}
		if (gameSaveData.ProbabilityConfigOccurrenceCounts != null)
		{
			Diagnostics.Log("Restoring probability config occurence counts");
			// All counts are reset first, so a config missing from the save ends at its reset
			// value instead of keeping a count from the current session.
			ProbabilityConfig.ResetAllOccurrenceCounts();
			ProbabilityConfigOccurrenceCountData[] probabilityConfigOccurrenceCounts = gameSaveData.ProbabilityConfigOccurrenceCounts;
			foreach (ProbabilityConfigOccurrenceCountData probabilityConfigOccurrenceCountData in probabilityConfigOccurrenceCounts)
			{
				ProbabilityConfig.SetOccurrenceCount(probabilityConfigOccurrenceCountData.TypeName, probabilityConfigOccurrenceCountData.Name, probabilityConfigOccurrenceCountData.Count);
			}
		}
		if (gameSaveData.MaxedProbabilityConfigPickedElementCounts != null)
		{
			// The same reset-then-set pattern as above, applied to picked-element counts.
			MaxedProbabilityConfig.ResetAllPickedElementCounts();
			MaxedProbabilityConfigPickedElementCountData[] maxedProbabilityConfigPickedElementCounts = gameSaveData.MaxedProbabilityConfigPickedElementCounts;
			foreach (MaxedProbabilityConfigPickedElementCountData maxedProbabilityConfigPickedElementCountData in maxedProbabilityConfigPickedElementCounts)
			{
				MaxedProbabilityConfig.SetPickedElementCount(maxedProbabilityConfigPickedElementCountData.TypeName, maxedProbabilityConfigPickedElementCountData.Name, maxedProbabilityConfigPickedElementCountData.Count);
			}
		}
		if (gameSaveData.DynamicRoomEventCounts != null)
		{
			// The event-count dictionary is replaced, not merged. Add throws if two entries name
			// the same room event.
			DynamicRoomEventCounts = new Dictionary<RoomEvent, int>();
			DynamicRoomEventCountData[] dynamicRoomEventCounts = gameSaveData.DynamicRoomEventCounts;
			foreach (DynamicRoomEventCountData dynamicRoomEventCountData in dynamicRoomEventCounts)
			{
				DynamicRoomEventCounts.Add(dynamicRoomEventCountData.RoomEvent, dynamicRoomEventCountData.Count);
			}
		}
		if (gameSaveData.StoriesInProgress != null)
		{
			StoryDialogConfig[] storyDialogConfigs = Databases.GetDatabase<StoryDialogConfig>().GetValues();
			StorySaveData[] storiesInProgress = gameSaveData.StoriesInProgress;
			for (int i = 0; i < storiesInProgress.Length; i++)
			{
				StorySaveData savedStory = storiesInProgress[i];
				// Saved stories that match no StoryDialogConfig are skipped silently. Matching
				// configs get their step index set directly.
				StoryDialogConfig storyDialogConfig = storyDialogConfigs.FirstOrDefault((StoryDialogConfig s) => s.Name == savedStory.StoryName);
				if (storyDialogConfig != null)
				{
					storyDialogConfig.CurrentStepIndex = savedStory.StepIndex;
				}
			}
		}
		// LastStoryPlayed is restored whenever the manager exists, even when the save has no
		// stories in progress.
		StoryDialogManager storyDialogManager = SingletonManager.Get<StoryDialogManager>();
		if (storyDialogManager != null)
		{
			storyDialogManager.LastStoryPlayed = gameSaveData.LastStoryPlayed;
		}
		if (gameSaveData.TempSimDescs != null)
		{
			Diagnostics.Log("Restoring temporary simulation descriptors");
			RestoreTempSimDescs(gameSaveData.TempSimDescs);
		}
		if (OpenedRooms != null)
		{
			foreach (Room openedRoom in OpenedRooms)
			{
				// Fog is recomputed now that power and occupancy are back: an opened room shows
				// fog only when it is neither powered nor occupied.
				openedRoom.ShowFog(!openedRoom.IsPowered && !openedRoom.IsOccupied());
			}
		}
		foreach (Hero localHero in Hero.LocalPlayerActiveRecruitedHeroes)
		{
			// Heroes that have an operating bonus record their current room's major module as the
			// module they last operated. This pass has to run after the module sections.
			if (localHero.HasOperatingBonus && localHero.RoomElement != null && localHero.RoomElement.ParentRoom != null)
			{
				localHero.PreviousOperatedModule = localHero.RoomElement.ParentRoom.MajorModule;
			}
		}
		// Same as the local pass, for recruited heroes of remote players.
		foreach (Hero remoteHero in Hero.RemotePlayersActiveRecruitedHeroes)
		{
			if (remoteHero.HasOperatingBonus && remoteHero.RoomElement != null && remoteHero.RoomElement.ParentRoom != null)
			{
				remoteHero.PreviousOperatedModule = remoteHero.RoomElement.ParentRoom.MajorModule;
			}
		}
		if (gameSaveData.HeroGroups != null)
		{
			gameControlManager.HeroGroups = gameSaveData.HeroGroups;
		}
		// The log panel display mode and the camera position are restored only on the server or in
		// single player.
		if (isServerOrSinglePlayer)
		{
			SingletonManager.Get<LogPanel>().SwitchDisplay(gameSaveData.ReducedLogPanel);
		}
		if (isServerOrSinglePlayer)
		{
			Diagnostics.Log("Restoring camera position");
			Services.GetService<IGameCameraService>().MoveTo(gameSaveData.CameraSupportPosition);
		}
		// These two counters are always overwritten from the save, with no null check.
		TotalMissedDoorCount = gameSaveData.TotalMissedDoorCount;
		ResetResearchesCount = gameSaveData.ResetResearchesCount;
		Diagnostics.Log("User save load success!");
		return true;
	}
}
