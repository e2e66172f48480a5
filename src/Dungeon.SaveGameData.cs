/*
 * Builds one GameSaveData snapshot of the running game and hands it to GameSave to be written
 * under the given key. SaveGameData reads from the dungeon's own fields, from static registries on
 * Player, Hero, Door, Room and the inventories, from singletons and services, and from components
 * found under the static container (rooms, module slots) and the dynamic container (heroes,
 * modules, artifacts, steles, merchants, loot, dust, crystal slots). Live objects become plain
 * records that refer to rooms, slots and configs by unique ID or config name rather than by object
 * reference. Filtering happens while copying: dead or dismissing heroes, the start room, acquired
 * loot, zero counters and slots without a destroyed module are left out. The file write is the
 * last step, after every section has been filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class Dungeon : SimMonoBehaviour
{
  /// <summary>
  /// Fills the save object section by section, then passes it with the current player IDs and the
  /// multiplayer flag to GameSave.WriteUserSaveToFile; saveKey is passed through unchanged and is
  /// not read anywhere else here.
  /// </summary>
  public void SaveGameData(string saveKey)
  {
    Diagnostics.Log("Saving game...");
    GameSaveData serializedObjectData = new GameSaveData();
    Diagnostics.Log("Saving dungeon generator seed");
    // Both the generation seed and the post-generation seed are stored; rooms are not copied as
    // geometry, and later sections only record per-room state keyed by room UniqueID.
    DungeonGenerator2 dungeonGenerator = SingletonManager.Get<DungeonGenerator2>(true);
    serializedObjectData.DungeonGeneratorRandomSeed = dungeonGenerator.RandomSeed;
    serializedObjectData.DungeonPostGenerationRandomSeed = dungeonGenerator.PostGenerationSeed;
    Diagnostics.Log("Saving level data");
    serializedObjectData.Level = this.Level;
    serializedObjectData.GameDifficulty = this.Difficulty;
    serializedObjectData.Turn = this.Turn;
    serializedObjectData.CurrentLevelDifficulty = this.CurrentLevelDifficulty;
    serializedObjectData.ExitWaveNumber = this.ExitWaveNumber;
    serializedObjectData.TotalMissedDoorCount = this.TotalMissedDoorCount;
    serializedObjectData.ResetResearchesCount = this.ResetResearchesCount;
    serializedObjectData.ShipName = this.ShipConfig.Name;
    Diagnostics.Log("Saving ship: " + (string) this.ShipConfig.Name);
    Diagnostics.Log("Saving stats");
    // Stores elapsed seconds rather than an absolute clock value, e.g. Time.time 500 with
    // GameStartTime 380 saves 120.
    serializedObjectData.CurrentLevelTime = Time.time - this.GameStartTime;
    // Keys and values go into two parallel arrays, so entry i of StatisticsValues belongs to entry
    // i of StatisticsKeys; this pairing relies on Keys and Values enumerating in matching order.
    serializedObjectData.StatisticsKeys = Enumerable.ToArray<StaticString>((IEnumerable<StaticString>) Statistics.Statistics.Keys);
    serializedObjectData.StatisticsValues = Enumerable.ToArray<float>((IEnumerable<float>) Statistics.Statistics.Values);
    Diagnostics.Log("Saving FIDS");
    serializedObjectData.DustStock = this.DustStock;
    ulong[] playerIDs = Player.GetPlayerIDs();
    // One PlayerSaveData per ID, in the order GetPlayerIDs returns them; each player's food,
    // industry and science stocks are saved per player, while dust is the single shared DustStock
    // above.
    serializedObjectData.Players = new PlayerSaveData[playerIDs.Length];
    for (int index = 0; index < playerIDs.Length; ++index)
    {
      ulong playerID = playerIDs[index];
      // The result is dereferenced straight away, so every ID from GetPlayerIDs is expected to
      // resolve to a Player.
      Player playerById = Player.GetPlayerByID(playerID, true);
      serializedObjectData.Players[index] = new PlayerSaveData()
      {
        ID = playerID,
        FoodStock = playerById.FoodStock,
        IndustryStock = playerById.IndustryStock,
        ScienceStock = playerById.ScienceStock,
        IsStillConnected = playerById.IsStillConnected()
      };
    }
    Diagnostics.Log("Saving blueprints");
    List<BluePrintSaveData> bluePrintSaveDataList = new List<BluePrintSaveData>();
    // Unlocked blueprints are flattened across all categories into one list of names; the grouping
    // by category is not saved.
    foreach (List<BluePrintConfig> bluePrintConfigList in this.unlockedBPsByCategory.Values)
    {
      foreach (BluePrintConfig bluePrintConfig in bluePrintConfigList)
      {
        BluePrintSaveData bluePrintSaveData = new BluePrintSaveData();
        bluePrintSaveData.BluePrintName = bluePrintConfig.Name;
        bluePrintSaveDataList.Add(bluePrintSaveData);
      }
    }
    serializedObjectData.UnlockedBluePrints = bluePrintSaveDataList.ToArray();
    serializedObjectData.LockedBluePrints = this.lockedBluePrints.ToArray();
    // Sized by the number of category keys and filled from the values, giving exactly one
    // researchable blueprint per category.
    serializedObjectData.ResearchableBluePrints = new BluePrintSaveData[this.researchableBPByCategory.Keys.Count];
    int researchableIndex = 0;
    foreach (BluePrintConfig bluePrintConfig in this.researchableBPByCategory.Values)
    {
      BluePrintSaveData bluePrintSaveData = new BluePrintSaveData();
      bluePrintSaveData.BluePrintName = bluePrintConfig.Name;
      serializedObjectData.ResearchableBluePrints[researchableIndex++] = bluePrintSaveData;
    }
    Diagnostics.Log("Saving shared inventory");
    // The array is sized to the item count first and filled by a running index, so its order
    // follows the inventory's enumeration order.
    serializedObjectData.GeneralInventoryItems = new InventoryItemData[SharedInventory.Items.Count];
    int inventoryItemIndex = 0;
    InventoryItemData itemData;
    foreach (InventoryItem inventoryItem in (IEnumerable<InventoryItem>) SharedInventory.Items)
    {
      itemData = new InventoryItemData()
      {
        ItemDescName = inventoryItem.ItemConfig.Name,
        RarityDescName = inventoryItem.RarityCfg == null ? (StaticString) null : inventoryItem.RarityCfg.Name
      };
      serializedObjectData.GeneralInventoryItems[inventoryItemIndex++] = itemData;
    }
    Diagnostics.Log("Saving Backpack");
    // Backpack items use the same record as shared items but also carry OwnerPlayerID.
    serializedObjectData.BackpackInventoryItems = new InventoryItemData[BackpackInventory.Items.Count];
    inventoryItemIndex = 0;
    foreach (InventoryItem inventoryItem in (IEnumerable<InventoryItem>) BackpackInventory.Items)
    {
      itemData = new InventoryItemData()
      {
        ItemDescName = inventoryItem.ItemConfig.Name,
        RarityDescName = inventoryItem.RarityCfg == null ? (StaticString) null : inventoryItem.RarityCfg.Name,
        OwnerPlayerID = inventoryItem.OwnerPlayerID
      };
      serializedObjectData.BackpackInventoryItems[inventoryItemIndex++] = itemData;
    }
    Diagnostics.Log("Saving camera position");
    serializedObjectData.CameraSupportPosition = Cyrotor.Unity.Framework.Services.GetService<IGameCameraService>().GetCamSupportPosition();
    Diagnostics.Log("Saving doors");
    // History arrays are snapshots taken with ToArray, so the saved order is the order IDs were
    // added to the list.
    serializedObjectData.OpenedDoorsHistory = Door.OpenedDoorIDsHistory.ToArray();
    Diagnostics.Log("Saving rooms cleaned from module slots");
    serializedObjectData.RoomsCleanedFromModuleSlotsIDs = Room.CleanedFromModuleSlotsIDs.ToArray();
    Diagnostics.Log("Saving rooms");
    // Unity's GetComponentsInChildren without arguments skips inactive objects, so only rooms on
    // active objects are considered here and in the later container scans.
    Room[] rooms = this.staticContainer.GetComponentsInChildren<Room>();
    List<RoomPowerData> roomPowerDataList = new List<RoomPowerData>();
    foreach (Room room in rooms)
    {
      // The start room is never written to PoweredRooms.
      if (!room.IsStartRoom)
      {
        RoomPowerData roomPowerData = new RoomPowerData()
        {
          RoomID = room.UniqueID.ID,
          NEW_PowerPlayerID = room.LastPowerChangePlayerID,
          IsPowered = room.IsPowered,
          IsUnpoweringWithDelay = room.IsUnpoweringWithDelay,
          IsPowerForced = room.IsAutoPowered,
          IsPowerForcedFromEvent = room.IsAutoPoweredByEvent,
          EmpTurnsRemaining = room.EmpTurnsRemaining
        };
        roomPowerDataList.Add(roomPowerData);
      }
    }
    serializedObjectData.PoweredRooms = roomPowerDataList.ToArray();
    Diagnostics.Log("Saving heroes");
    serializedObjectData.HeroGroups = this.gameControlManager.HeroGroups;
    Hero[] heroes = this.dynamicContainer.GetComponentsInChildren<Hero>();
    // Drops heroes that are dismissing or dead, then orders the rest: recruited heroes by their
    // index in LocalPlayerActiveRecruitedHeroes, everyone else by the key 1000. For recruited
    // heroes at list indices 2 and 0 plus one unrecruited hero, the keys are 2, 0 and 1000, so the
    // saved order is index 0, index 2, then the unrecruited hero; OrderBy is stable, so equal keys
    // keep container order.
    heroes = Enumerable.ToArray<Hero>(Enumerable.OrderBy<Hero, float>(Enumerable.Where<Hero>((IEnumerable<Hero>) heroes, (Func<Hero, bool>) (h => !h.IsDismissing && h.HealthCpnt.IsAlive())), (Func<Hero, float>) (h => h.IsRecruited ? (float) Hero.LocalPlayerActiveRecruitedHeroes.IndexOf(h) : 1000f)));
    List<HeroSaveData> heroSaveDataList = new List<HeroSaveData>();
    foreach (Hero hero in heroes)
    {
      HeroSaveData heroSaveData = new HeroSaveData();
      heroSaveData.OwnerPlayerID = hero.NetSyncElement.OwnerPlayerID;
      heroSaveData.Position = hero.transform.position;
      // The hero is linked to its room by the room's UniqueID, which requires every saved hero to
      // have a ParentRoom.
      heroSaveData.ParentRoomID = hero.RoomElement.ParentRoom.UniqueID.ID;
      heroSaveData.SimDescName = hero.Config.Name;
      heroSaveData.Level = hero.Level;
      heroSaveData.UnlockLevel = hero.UnlockLevel;
      heroSaveData.IsRecruited = hero.IsRecruited;
      heroSaveData.HasOperatingBonus = hero.HasOperatingBonus;
      heroSaveData.HealthValue = hero.HealthCpnt.GetHealth();
      heroSaveData.PermanantHealthMalus = hero.HealthCpnt.PermanantHealthMalus;
      heroSaveData.FloorRecruited = hero.FloorRecruited;
      heroSaveData.IsStartingHero = hero.IsStartingHero;
      heroSaveData.CurrentRespawnRoomCount = hero.CurrentRespawnRoomCount;
      // Permanent descriptors are saved by name only.
      heroSaveData.PermanentDescriptors = Enumerable.ToArray<StaticString>(Enumerable.Select<SimulationDescriptor, StaticString>((IEnumerable<SimulationDescriptor>) hero.PermanentDescriptors, (Func<SimulationDescriptor, StaticString>) (descriptor => descriptor.Name)));
      // The save stores the inverse of IsRecruitable.
      heroSaveData.IsUnrecruitable = !hero.IsRecruitable;
      List<HeroItemData> heroItemDataList = new List<HeroItemData>();
      // Empty equipment slots are skipped; each equipped item records its slot's category name
      // along with the item and rarity names.
      foreach (EquipmentSlot equipmentSlot in hero.EquipmentSlots)
      {
        if (equipmentSlot.EquippedItem != null)
        {
          HeroItemData heroItemData = new HeroItemData()
          {
            CategoryName = equipmentSlot.CategoryParameters.CategoryName,
            ItemDescName = equipmentSlot.EquippedItem.ItemConfig.Name,
            RarityDescName = equipmentSlot.EquippedItem.RarityCfg == null ? (StaticString) null : equipmentSlot.EquippedItem.RarityCfg.Name
          };
          heroItemDataList.Add(heroItemData);
        }
      }
      heroSaveData.Items = heroItemDataList.ToArray();
      List<HeroActiveSkillData> heroActiveSkillDataList = new List<HeroActiveSkillData>();
      // Only FilteredActiveSkills are saved, each with the turn it was last active.
      foreach (ActiveSkill filteredActiveSkill in hero.FilteredActiveSkills)
      {
        HeroActiveSkillData heroActiveSkillData = new HeroActiveSkillData()
        {
          SkillName = filteredActiveSkill.Config.Name,
          LastActivityTurn = filteredActiveSkill.LastActivityTurn
        };
        heroActiveSkillDataList.Add(heroActiveSkillData);
      }
      heroSaveData.ActiveSkills = heroActiveSkillDataList.ToArray();
      // A MobSaveData is attached to every hero; its fields are only filled when the hero has a
      // tamed mob that is still alive, otherwise it keeps its default values.
      MobSaveData mobSaveData = new MobSaveData();
      if ((Object) hero.TamedMob != (Object) null && hero.TamedMob.HealthCpnt.IsAlive())
      {
        mobSaveData.Position = hero.TamedMob.transform.position;
        mobSaveData.ParentRoomID = hero.TamedMob.RoomElement.ParentRoom.UniqueID.ID;
        mobSaveData.SimDescName = hero.TamedMob.Config.Name;
        mobSaveData.Level = hero.TamedMob.TameLevel;
        mobSaveData.HealthValue = hero.TamedMob.HealthCpnt.GetHealth();
        mobSaveData.TameKillCount = hero.TamedMob.TameKillCount;
      }
      heroSaveData.TamedMob = mobSaveData;
      heroSaveDataList.Add(heroSaveData);
    }
    serializedObjectData.Heroes = heroSaveDataList.ToArray();
    // The discoverable hero pool is asserted to be initialized before its contents are copied.
    this.AssertDiscoverableHeroPoolIsInitialized();
    serializedObjectData.HeroConfigNamePool = this.discoverableHeroPool.ToArray();
    // Selected heroes are stored as indices into LocalPlayerActiveRecruitedHeroes; IndexOf gives
    // -1 for a selected hero not in that list.
    serializedObjectData.SelectedHeroIndexes = new int[Hero.SelectedHeroes.Count];
    int selectedHeroIndex = 0;
    foreach (Hero hero in (IEnumerable<Hero>) Hero.SelectedHeroes)
      serializedObjectData.SelectedHeroIndexes[selectedHeroIndex++] = Hero.LocalPlayerActiveRecruitedHeroes.IndexOf(hero);
    List<SelectedMobSaveData> selectedMobSaveDataList = new List<SelectedMobSaveData>();
    // Each mob chosen for the level is saved by its mob config name together with its IsNew flag.
    for (int mobIndex = 0; mobIndex < this.LevelSelectedMobs.Count; ++mobIndex)
    {
      SelectedMobSaveData selectedMobSaveData = new SelectedMobSaveData()
      {
        MobClassName = this.LevelSelectedMobs[mobIndex].MobCfg.Name,
        IsNew = this.LevelSelectedMobs[mobIndex].IsNew
      };
      selectedMobSaveDataList.Add(selectedMobSaveData);
    }
    serializedObjectData.LevelSelectedMobs = selectedMobSaveDataList.ToArray();
    Diagnostics.Log("Saving minor modules");
    MinorModule[] minorModules = this.dynamicContainer.GetComponentsInChildren<MinorModule>();
    List<MinorModuleSaveData> minorModuleSaveDataList = new List<MinorModuleSaveData>();
    foreach (MinorModule minorModule in minorModules)
    {
      // Minor modules without a slot are skipped, because the record identifies the module by its
      // slot's UniqueID.
      if ((Object) minorModule.Slot != (Object) null)
      {
        MinorModuleSaveData minorModuleSaveData = new MinorModuleSaveData();
        minorModuleSaveData.SlotID = minorModule.Slot.GetComponent<UniqueID>().ID;
        minorModuleSaveData.BPName = (string) minorModule.BPConfig.Name;
        minorModuleSaveData.KillCount = minorModule.MobKillCount;
        // A module still under construction gets PositiveInfinity as its health value instead of
        // its current health.
        minorModuleSaveData.Health = minorModule.IsBuilding ? float.PositiveInfinity : minorModule.HealthCpnt.GetHealth();
        minorModuleSaveData.OwnerPlayerID = minorModule.NetSyncElement.OwnerPlayerID;
        minorModuleSaveDataList.Add(minorModuleSaveData);
      }
    }
    serializedObjectData.MinorModules = minorModuleSaveDataList.ToArray();
    Diagnostics.Log("Saving major modules");
    MajorModule[] majorModules = this.dynamicContainer.GetComponentsInChildren<MajorModule>();
    List<MajorModule> majorModuleList = new List<MajorModule>();
    for (int moduleIndex = 0; moduleIndex < majorModules.Length; ++moduleIndex)
    {
      MajorModule majorModule = majorModules[moduleIndex];
      // Crystals, artifacts and steles are excluded from the major-module records; artifacts and
      // steles are saved in their own sections further down.
      if (!majorModule.IsCrystal && !(majorModule is Artifact) && !(majorModule is Stele))
        majorModuleList.Add(majorModule);
    }
    majorModules = majorModuleList.ToArray();
    serializedObjectData.MajorModules = new MajorModuleSaveData[majorModules.Length];
    int majorModuleIndex = 0;
    foreach (MajorModule majorModule in majorModules)
    {
      MajorModuleSaveData majorModuleSaveData = new MajorModuleSaveData();
      majorModuleSaveData.RoomID = majorModule.RoomElement.ParentRoom.UniqueID.ID;
      majorModuleSaveData.BPName = (string) majorModule.BPConfig.Name;
      // Same convention as minor modules: PositiveInfinity marks a module that is still building.
      majorModuleSaveData.Health = majorModule.IsBuilding ? float.PositiveInfinity : majorModule.HealthCpnt.GetHealth();
      majorModuleSaveData.OwnerPlayerID = majorModule.NetSyncElement.OwnerPlayerID;
      serializedObjectData.MajorModules[majorModuleIndex++] = majorModuleSaveData;
    }
    Diagnostics.Log("Saving module slots");
    ModuleSlot[] moduleSlots = this.staticContainer.GetComponentsInChildren<ModuleSlot>();
    // Only slots that remember a destroyed module (non-null DestroyedModuleConfigName) are saved;
    // untouched slots produce no record.
    moduleSlots = Enumerable.ToArray<ModuleSlot>(Enumerable.Where<ModuleSlot>((IEnumerable<ModuleSlot>) moduleSlots, (Func<ModuleSlot, bool>) (s => s.DestroyedModuleConfigName != null)));
    serializedObjectData.ModuleSlots = new ModuleSlotSaveData[moduleSlots.Length];
    int moduleSlotIndex = 0;
    foreach (ModuleSlot moduleSlot in moduleSlots)
    {
      ModuleSlotSaveData moduleSlotSaveData = new ModuleSlotSaveData();
      moduleSlotSaveData.SlotID = moduleSlot.UniqueID.ID;
      // Both the slot's own category from its UniqueID and the category of the destroyed module
      // are kept, along with the module's config name and level.
      moduleSlotSaveData.SlotCategory = moduleSlot.UniqueID.GetCategory();
      moduleSlotSaveData.ModuleCategory = moduleSlot.DestroyedModuleCategory;
      moduleSlotSaveData.ModuleConfigName = moduleSlot.DestroyedModuleConfigName;
      moduleSlotSaveData.ModuleLevel = moduleSlot.DestroyedModuleLevel;
      Diagnostics.Log("Saving module slot #" + moduleSlotSaveData.SlotID + " bp=" + moduleSlotSaveData.ModuleCategory);
      serializedObjectData.ModuleSlots[moduleSlotIndex++] = moduleSlotSaveData;
    }
    Diagnostics.Log("Saving artifacts");
    Artifact[] artifacts = this.dynamicContainer.GetComponentsInChildren<Artifact>();
    ArtifactSaveData artifactSaveData = new ArtifactSaveData();
    serializedObjectData.Artifacts = new ArtifactSaveData[artifacts.Length];
    int artifactIndex = 0;
    foreach (Artifact artifact in artifacts)
    {
      artifactSaveData.RoomID = artifact.RoomElement.ParentRoom.UniqueID.ID;
      artifactSaveData.Health = artifact.HealthCpnt.GetHealth();
      // An artifact with no researched blueprint saves a null blueprint name.
      artifactSaveData.ResearchedBPName = artifact.ResearchedBP == null ? (StaticString) null : artifact.ResearchedBP.Name;
      // The research start turn is stored alongside, as a turn number comparable with the dungeon
      // Turn saved earlier.
      artifactSaveData.ResearchStartTurn = artifact.ResearchStartTurn;
      serializedObjectData.Artifacts[artifactIndex++] = artifactSaveData;
    }
    Diagnostics.Log("Saving steles");
    Stele[] steles = this.dynamicContainer.GetComponentsInChildren<Stele>();
    SteleSaveData steleSaveData = new SteleSaveData();
    serializedObjectData.Steles = new SteleSaveData[steles.Length];
    int steleIndex = 0;
    foreach (Stele stele in steles)
    {
      steleSaveData.RoomID = stele.RoomElement.ParentRoom.UniqueID.ID;
      steleSaveData.Health = stele.HealthCpnt.GetHealth();
      // Steles are identified on reload by room ID and the name of their TypeEventConfig.
      steleSaveData.SteleTypeName = (string) stele.TypeEventConfig.Name;
      serializedObjectData.Steles[steleIndex++] = steleSaveData;
    }
    Diagnostics.Log("Saving merchants");
    NPCMerchant[] merchants = this.dynamicContainer.GetComponentsInChildren<NPCMerchant>();
    serializedObjectData.Merchants = new MerchantSaveData[merchants.Length];
    int merchantIndex = 0;
    foreach (NPCMerchant npcMerchant in merchants)
    {
      MerchantSaveData merchantSaveData = new MerchantSaveData();
      merchantSaveData.Position = npcMerchant.transform.position;
      merchantSaveData.ParentRoomID = npcMerchant.RoomElement.ParentRoom.UniqueID.ID;
      merchantSaveData.Health = npcMerchant.HealthCpnt.GetHealth();
      merchantSaveData.CurrencyConfig = npcMerchant.CurrencyCfg;
      // A merchant counts as in a shop when it has a LinkedModule.
      merchantSaveData.IsInShop = (Object) npcMerchant.LinkedModule != (Object) null;
      merchantSaveData.ConfigName = (string) npcMerchant.Config.Name;
      // The merchant's gift cost is kept, and each item below also records whether it is a gift.
      merchantSaveData.GiftCost = npcMerchant.GiftCost;
      // Sized to the merchant's current inventory before filling, following its enumeration order.
      merchantSaveData.Items = new InventoryItemData[npcMerchant.CurrentInventory.Items.Count];
      int itemIndex = 0;
      foreach (InventoryItem inventoryItem in (IEnumerable<InventoryItem>) npcMerchant.CurrentInventory.Items)
      {
        itemData = new InventoryItemData();
        itemData.ItemDescName = inventoryItem.ItemConfig.Name;
        itemData.RarityDescName = inventoryItem.RarityCfg == null ? (StaticString) null : inventoryItem.RarityCfg.Name;
        itemData.IsGift = inventoryItem.IsGift;
        merchantSaveData.Items[itemIndex++] = itemData;
      }
      serializedObjectData.Merchants[merchantIndex++] = merchantSaveData;
    }
    Diagnostics.Log("Saving lootable items");
    Item[] lootItems = this.dynamicContainer.GetComponentsInChildren<Item>();
    List<LootItemSaveData> lootItemSaveDataList = new List<LootItemSaveData>();
    LootItemSaveData lootItemSaveData = new LootItemSaveData();
    foreach (Item lootItem in lootItems)
    {
      // Items already acquired are not saved as loot; only items still lying in the dungeon are
      // written.
      if (!lootItem.IsAcquired)
      {
        lootItemSaveData.Position = lootItem.transform.position;
        lootItemSaveData.ItemName = lootItem.ItemName;
        lootItemSaveData.Type = lootItem.Type;
        lootItemSaveData.ParentRoomID = lootItem.RoomElement.ParentRoom.UniqueID.ID;
        // Both ItemHero and Chest types are cast to ItemHero, so any Item with either type must be
        // an ItemHero instance.
        if (lootItem.Type == ItemType.ItemHero || lootItem.Type == ItemType.Chest)
        {
          ItemHero itemHero = (ItemHero) lootItem;
          // ChestItems is filled only when the element list exists and is non-empty.
          if (itemHero.ItemElements != null && itemHero.ItemElements.Count > 0)
          {
            lootItemSaveData.ChestItems = new InventoryItemData[itemHero.ItemElements.Count];
            int chestItemIndex = 0;
            foreach (ItemHeroElement itemElement in itemHero.ItemElements)
            {
              lootItemSaveData.ChestItems[chestItemIndex] = new InventoryItemData();
              lootItemSaveData.ChestItems[chestItemIndex].ItemDescName = itemElement.ItemHeroCfg.Name;
              lootItemSaveData.ChestItems[chestItemIndex].RarityDescName = itemElement.RarityCfg == null ? (StaticString) null : itemElement.RarityCfg.Name;
              ++chestItemIndex;
            }
          }
        }
        lootItemSaveDataList.Add(lootItemSaveData);
      }
    }
    serializedObjectData.LootItems = lootItemSaveDataList.ToArray();
    Diagnostics.Log("Saving dust loots");
    MobDustLoot[] dustLoots = this.dynamicContainer.GetComponentsInChildren<MobDustLoot>();
    serializedObjectData.DustLoots = new DustLootSaveData[dustLoots.Length];
    DustLootSaveData dustLootSaveData = new DustLootSaveData();
    int dustLootIndex = 0;
    foreach (MobDustLoot mobDustLoot in dustLoots)
    {
      dustLootSaveData.Position = mobDustLoot.transform.position;
      dustLootSaveData.Amount = mobDustLoot.DustAmount;
      // Dust loot reads its ParentRoom directly rather than through a RoomElement as the other
      // objects do.
      dustLootSaveData.ParentRoomID = mobDustLoot.ParentRoom.UniqueID.ID;
      serializedObjectData.DustLoots[dustLootIndex++] = dustLootSaveData;
    }
    Diagnostics.Log("Saving exit crystal slots");
    CrystalModuleSlot[] crystalModuleSlots = this.dynamicContainer.GetComponentsInChildren<CrystalModuleSlot>();
    // The array length is the number of crystal slots minus one, or zero when there are none; only
    // slots flagged IsExitSlot are written, each taking the next index.
    serializedObjectData.Exits = new ExitSaveData[crystalModuleSlots.Length >= 1 ? crystalModuleSlots.Length - 1 : 0];
    ExitSaveData exitSaveData = new ExitSaveData();
    int exitIndex = 0;
    foreach (CrystalModuleSlot crystalModuleSlot in crystalModuleSlots)
    {
      if (crystalModuleSlot.IsExitSlot)
      {
        // Exits are saved as room IDs only.
        exitSaveData.RoomID = crystalModuleSlot.ParentRoom.UniqueID.ID;
        serializedObjectData.Exits[exitIndex++] = exitSaveData;
      }
    }
    Diagnostics.Log("Saving probability config occurence counts");
    List<ProbabilityConfigOccurrenceCountData> occurrenceCountDataList = new List<ProbabilityConfigOccurrenceCountData>();
    // Flattens the nested occurrence table into rows of (type name, element name, count), skipping
    // the whole section when the table is null. For example, an entry for a type "A" holding {"x":
    // 2, "y": 0} produces one row (A, x, 2); zero counts are not saved.
    if (ProbabilityConfig.OccurrenceCounts != null)
    {
      foreach (KeyValuePair<StaticString, Dictionary<StaticString, int>> occurrenceCount in ProbabilityConfig.OccurrenceCounts)
      {
        foreach (KeyValuePair<StaticString, int> keyValuePair in occurrenceCount.Value)
        {
          if (keyValuePair.Value != 0)
          {
            ProbabilityConfigOccurrenceCountData occurrenceCountData = new ProbabilityConfigOccurrenceCountData();
            occurrenceCountData.TypeName = (string) occurrenceCount.Key;
            occurrenceCountData.Name = (string) keyValuePair.Key;
            occurrenceCountData.Count = keyValuePair.Value;
            occurrenceCountDataList.Add(occurrenceCountData);
          }
        }
      }
    }
    serializedObjectData.ProbabilityConfigOccurrenceCounts = occurrenceCountDataList.ToArray();
    List<MaxedProbabilityConfigPickedElementCountData> elementCountDataList = new List<MaxedProbabilityConfigPickedElementCountData>();
    // Same flattening for the maxed picked-element counts, with zero counts dropped; here the
    // element name stays a StaticString while the type name is converted to string.
    if (MaxedProbabilityConfig.PickedElementCounts != null)
    {
      foreach (KeyValuePair<StaticString, Dictionary<StaticString, int>> pickedElementCount in MaxedProbabilityConfig.PickedElementCounts)
      {
        foreach (KeyValuePair<StaticString, int> keyValuePair in pickedElementCount.Value)
        {
          if (keyValuePair.Value != 0)
          {
            MaxedProbabilityConfigPickedElementCountData elementCountData = new MaxedProbabilityConfigPickedElementCountData();
            elementCountData.TypeName = (string) pickedElementCount.Key;
            elementCountData.Name = keyValuePair.Key;
            elementCountData.Count = keyValuePair.Value;
            elementCountDataList.Add(elementCountData);
          }
        }
      }
    }
    serializedObjectData.MaxedProbabilityConfigPickedElementCounts = elementCountDataList.ToArray();
    // One slot per room event; the loop writes RoomEvent and Count into each array element in
    // place, following the dictionary's enumeration order.
    serializedObjectData.DynamicRoomEventCounts = new DynamicRoomEventCountData[this.DynamicRoomEventCounts.Count];
    int roomEventIndex = 0;
    foreach (KeyValuePair<RoomEvent, int> dynamicRoomEventCount in this.DynamicRoomEventCounts)
    {
      serializedObjectData.DynamicRoomEventCounts[roomEventIndex].RoomEvent = dynamicRoomEventCount.Key;
      serializedObjectData.DynamicRoomEventCounts[roomEventIndex].Count = dynamicRoomEventCount.Value;
      ++roomEventIndex;
    }
    // The story manager is optional; without it LastStoryPlayed keeps its default value.
    StoryDialogManager storyDialogManager = SingletonManager.Get<StoryDialogManager>(true);
    if ((Object) storyDialogManager != (Object) null)
      serializedObjectData.LastStoryPlayed = storyDialogManager.LastStoryPlayed;
    // Scans every StoryDialogConfig in the database and saves those with a non-negative
    // CurrentStepIndex, storing the story name and the step index it has reached.
    StoryDialogConfig[] storiesInProgress = Enumerable.ToArray<StoryDialogConfig>(Enumerable.Where<StoryDialogConfig>((IEnumerable<StoryDialogConfig>) Databases.GetDatabase<StoryDialogConfig>(false).GetValues(), (Func<StoryDialogConfig, bool>) (story => story.CurrentStepIndex >= 0)));
    serializedObjectData.StoriesInProgress = new StorySaveData[storiesInProgress.Length];
    for (int storyIndex = 0; storyIndex < storiesInProgress.Length; ++storyIndex)
    {
      StorySaveData storySaveData = new StorySaveData();
      storySaveData.StoryName = (string) storiesInProgress[storyIndex].Name;
      storySaveData.StepIndex = storiesInProgress[storyIndex].CurrentStepIndex;
      serializedObjectData.StoriesInProgress[storyIndex] = storySaveData;
    }
    Diagnostics.Log("Saving temporary simulation descriptors");
    // A null temporary-descriptor list is saved as an empty array.
    serializedObjectData.TempSimDescs = SimMonoBehaviour.TempSimDescs != null ? SimMonoBehaviour.TempSimDescs.ToArray() : new TemporarySimDescriptor[0];
    // Also keeps whether the log panel is currently in its reduced state.
    serializedObjectData.ReducedLogPanel = SingletonManager.Get<LogPanel>(true).IsReduced;
    Diagnostics.Log("User save");
    // Player IDs are fetched again here and passed with the multiplayer flag and the caller's key;
    // this write is the only place the assembled data leaves the method.
    GameSave.WriteUserSaveToFile<GameSaveData>(serializedObjectData, Player.GetPlayerIDs(), this.gameNetManager.IsMultiplayerSession(), saveKey);
  }
}
