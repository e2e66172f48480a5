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
	public DungeonGenerationSaveData GetLevelPersistentData()
	{
		Diagnostics.Log("Saving level persistent data");
		DungeonGenerationSaveData dungeonGenerationSaveData = new DungeonGenerationSaveData();
		ulong[] playerIDs = Player.GetPlayerIDs();
		dungeonGenerationSaveData.Players = new PlayerSaveData[playerIDs.Length];
		dungeonGenerationSaveData.DustStock = Mathf.Min(this.DustStock * base.GetSimPropertyValue(SimulationProperties.InitDustStockPctBonus), base.GetSimPropertyValue(SimulationProperties.InitDustStockBonusMax));
		for (int i = 0; i < playerIDs.Length; i++)
		{
			ulong num = playerIDs[i];
			Player playerByID = Player.GetPlayerByID(num, true);
			dungeonGenerationSaveData.Players[i] = new PlayerSaveData
			{
				ID = num,
				FoodStock = playerByID.FoodStock,
				IndustryStock = playerByID.IndustryStock,
				ScienceStock = playerByID.ScienceStock,
				IsStillConnected = playerByID.IsStillConnected()
			};
		}
		dungeonGenerationSaveData.StatisticsKeys = (from i in Statistics.Statistics.Keys
		select i).ToArray<StaticString>();
		dungeonGenerationSaveData.StatisticsValues = (from i in Statistics.Statistics.Values
		select i).ToArray<float>();
		dungeonGenerationSaveData.ResetResearchesCount = this.ResetResearchesCount;
		BluePrintSaveData bluePrintSaveData = default(BluePrintSaveData);
		List<BluePrintSaveData> list = new List<BluePrintSaveData>();
		using (Dictionary<ModuleCategory, List<BluePrintConfig>>.ValueCollection.Enumerator enumerator = this.unlockedBPsByCategory.Values.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				List<BluePrintConfig> list2 = enumerator.Current;
				foreach (BluePrintConfig bluePrintConfig in list2)
				{
					bluePrintSaveData.BluePrintName = bluePrintConfig.Name;
					list.Add(bluePrintSaveData);
				}
			}
		}
		dungeonGenerationSaveData.UnlockedBluePrints = list.ToArray();
		dungeonGenerationSaveData.LockedBluePrints = this.lockedBluePrints.ToArray();
		dungeonGenerationSaveData.ResearchableBluePrints = new BluePrintSaveData[this.researchableBPByCategory.Keys.Count];
		int num2 = 0;
		BluePrintSaveData bluePrintSaveData2 = default(BluePrintSaveData);
		foreach (BluePrintConfig bluePrintConfig2 in this.researchableBPByCategory.Values)
		{
			bluePrintSaveData2.BluePrintName = bluePrintConfig2.Name;
			dungeonGenerationSaveData.ResearchableBluePrints[num2++] = bluePrintSaveData2;
		}
		List<InventoryItemData> list3 = new List<InventoryItemData>();
		foreach (InventoryItem inventoryItem in this.BackpackInventory.Items)
		{
			InventoryItemData inventoryItemData = new InventoryItemData
			{
				ItemDescName = inventoryItem.ItemConfig.Name,
				RarityDescName = ((!(inventoryItem.RarityCfg != null)) ? null : inventoryItem.RarityCfg.Name),
				OwnerPlayerID = inventoryItem.OwnerPlayerID
			};
			list3.Add(inventoryItemData);
		}
		dungeonGenerationSaveData.BackpackInventoryItems = list3.ToArray();
		HeroPersistentData heroPersistentData = default(HeroPersistentData);
		HeroItemData heroItemData;
		List<HeroItemData> list4;
		List<HeroPersistentData> list5 = new List<HeroPersistentData>();
		List<Hero> list6 = new List<Hero>();
		list6.AddRange(Hero.LocalPlayerActiveRecruitedHeroes);
		list6.AddRange(Hero.RemotePlayersActiveRecruitedHeroes);
		foreach (Hero hero in list6)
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
				list4 = new List<HeroItemData>();
				foreach (EquipmentSlot equipmentSlot in hero.EquipmentSlots)
				{
					if (equipmentSlot.EquippedItem != null)
					{
						heroItemData = default(HeroItemData);
						heroItemData.CategoryName = equipmentSlot.CategoryParameters.CategoryName;
						heroItemData.ItemDescName = equipmentSlot.EquippedItem.ItemConfig.Name;
						heroItemData.RarityDescName = ((!(equipmentSlot.EquippedItem.RarityCfg != null)) ? null : equipmentSlot.EquippedItem.RarityCfg.Name);
						list4.Add(heroItemData);
					}
				}
				heroPersistentData.Items = list4.ToArray();
				MobSaveData tamedMobData = new MobSaveData();
				if (hero.TamedMob != null && !hero.TamedMob.Config.Immobile && hero.TamedMob.HealthCpnt.IsAlive())
				{
					tamedMobData.SimDescName = hero.TamedMob.Config.Name;
					tamedMobData.Level = hero.TamedMob.TameLevel;
					tamedMobData.HealthValue = hero.TamedMob.HealthCpnt.GetHealth();
					tamedMobData.TameKillCount = hero.TamedMob.TameKillCount;
				}
				heroPersistentData.TamedMobData = tamedMobData;
				list5.Add(heroPersistentData);
			}
		}
		dungeonGenerationSaveData.HeroesPersistent = list5.ToArray();
		this.AssertDiscoverableHeroPoolIsInitialized();
		dungeonGenerationSaveData.HeroConfigNamePool = this.discoverableHeroPool.ToArray();
		if (this.LevelSelectedMobs != null)
		{
			dungeonGenerationSaveData.PreviousLevelSelectedMobNames = new StaticString[this.LevelSelectedMobs.Count];
			for (int j = 0; j < this.LevelSelectedMobs.Count; j++)
			{
				dungeonGenerationSaveData.PreviousLevelSelectedMobNames[j] = this.LevelSelectedMobs[j].MobCfg.Name;
			}
		}
		dungeonGenerationSaveData.TotalMissedDoorCount = this.TotalMissedDoorCount + Door.OpenableDoors.Count;
		dungeonGenerationSaveData.HeroGroups = this.gameControlManager.HeroGroups;
		StoryDialogManager service = SingletonManager.Get<StoryDialogManager>(true);
		if (service != null)
		{
			dungeonGenerationSaveData.LastStoryPlayed = service.LastStoryPlayed;
		}
		StoryDialogConfig[] array = (from story in Databases.GetDatabase<StoryDialogConfig>(false).GetValues()
		where story.CurrentStepIndex >= 0
		select story).ToArray<StoryDialogConfig>();
		dungeonGenerationSaveData.StoriesInProgress = new StorySaveData[array.Length];
		for (int k = 0; k < array.Length; k++)
		{
			StorySaveData storySaveData = default(StorySaveData);
			storySaveData.StoryName = (string)array[k].Name;
			storySaveData.StepIndex = array[k].CurrentStepIndex;
			dungeonGenerationSaveData.StoriesInProgress[k] = storySaveData;
		}
		dungeonGenerationSaveData.Level = this.Level;
		dungeonGenerationSaveData.ShipName = this.ShipName;
		dungeonGenerationSaveData.GameDifficulty = this.Difficulty;
		dungeonGenerationSaveData.Version = global::Cyrotor.Unity.Framework.Application.Version;
		dungeonGenerationSaveData.SteamUserID = (ulong)SteamAPI.SteamUser.SteamID;
		return dungeonGenerationSaveData;
	}

	private bool LoadLevelPersistentData(DungeonGenerationSaveData levelPersistentData)
	{
		Diagnostics.Log("Loading level persistent data");
		ulong localPlayerID = this.gameNetManager.GetLocalPlayerID();
		if (!this.gameNetManager.IsMultiplayerSession() || MultiplayerConfig.SplitFIS || this.gameNetManager.IsServerOrSinglePlayer())
		{
			for (int i = 0; i < levelPersistentData.Players.Length; i++)
			{
				ulong iD = levelPersistentData.Players[i].ID;
				if (iD == localPlayerID)
				{
					Player playerByID = Player.GetPlayerByID(iD, true);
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
		Statistics.ImportStatistics(levelPersistentData.StatisticsKeys, levelPersistentData.StatisticsValues);
		foreach (BluePrintSaveData bluePrintSaveData in levelPersistentData.UnlockedBluePrints)
		{
			this.UnlockBluePrintForSaveRestore(bluePrintSaveData.BluePrintName);
		}
		this.lockedBluePrints = levelPersistentData.LockedBluePrints.ToList<string>();
		this.SetResearchableBluePrintsFromSave(levelPersistentData.ResearchableBluePrints);
		this.ResetResearchesCount = levelPersistentData.ResetResearchesCount;
		foreach (InventoryItemData inventoryItemData in levelPersistentData.BackpackInventoryItems)
		{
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
		this.discoverableHeroPool = levelPersistentData.HeroConfigNamePool.ToList<StaticString>();
		this.TotalMissedDoorCount = levelPersistentData.TotalMissedDoorCount;
		if (levelPersistentData.StoriesInProgress != null)
		{
			StoryDialogConfig[] values = Databases.GetDatabase<StoryDialogConfig>(false).GetValues();
			StorySaveData[] storiesInProgress = levelPersistentData.StoriesInProgress;
			for (int j = 0; j < storiesInProgress.Length; j++)
			{
				StorySaveData savedStory = storiesInProgress[j];
				StoryDialogConfig storyDialogConfig = values.FirstOrDefault((StoryDialogConfig s) => s.Name == (StaticString)savedStory.StoryName);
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
		if (levelPersistentData.HeroGroups != null)
		{
			this.gameControlManager.HeroGroups = levelPersistentData.HeroGroups;
		}
		Diagnostics.Log("Level persistant data load success!");
		return true;
	}

	private void RPC_BuildBackpackInventoryItem(StaticString itemCfgName, StaticString rarityCfgName, ulong buyerPlayerID)
	{
		InventoryItem.BuildInventoryItem(itemCfgName, rarityCfgName, this.BackpackInventory, buyerPlayerID, true, false);
	}

	private void RPC_InstantiateLevelPersistentHero(ulong ownerPlayerID, StaticString heroConfigName, int level, int unlockLevel, bool hasOperatingBonus, int spawnRoomID, Vector3 spawnPosition, HeroItemData[] items, int floorRecruited, StaticString[] permanentDescriptors, bool isStartingHero, MobSaveData tamedMobData, int currentRespawnRoomCount)
	{
		this.DoInstantiateSavedHero(ownerPlayerID, heroConfigName, level, unlockLevel, hasOperatingBonus, spawnRoomID, spawnPosition, items, true, floorRecruited, permanentDescriptors, isStartingHero, tamedMobData, currentRespawnRoomCount, true);
	}

	private void RPC_InstantiateSavedHero(ulong ownerPlayerID, StaticString heroConfigName, int level, int unlockLevel, bool hasOperatingBonus, int spawnRoomID, Vector3 spawnPosition, HeroItemData[] items, bool isRecruited, int floorRecruited, StaticString[] permanentDescriptors, bool isStartingHero, HeroActiveSkillData[] activeSkills, float healthValue, float permanantHealthMalus, MobSaveData tamedMobData, int currentRespawnRoomCount, bool recruitable)
	{
		try
		{
			Hero hero = this.DoInstantiateSavedHero(ownerPlayerID, heroConfigName, level, unlockLevel, hasOperatingBonus, spawnRoomID, spawnPosition, items, isRecruited, floorRecruited, permanentDescriptors, isStartingHero, tamedMobData, currentRespawnRoomCount, recruitable);
			if (ownerPlayerID == this.gameNetManager.GetLocalPlayerID())
			{
				hero.HealthCpnt.PermanantHealthMalus = permanantHealthMalus;
				hero.HealthCpnt.SetHealth(healthValue, false, false);
				foreach (HeroActiveSkillData args in activeSkills)
				{
					hero.FilteredActiveSkills.First((ActiveSkill s) => s.Config.Name == args.SkillName).LastActivityTurn = args.LastActivityTurn;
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
				if (spawnRoomID == 0 && spawnPosition.x == 0 && spawnPosition.y == 0)
				{
					spawnRoomID = hero.RoomElement.ParentRoom.UniqueID.ID;
					spawnPosition = (Int2Position)hero.RoomElement.ParentRoom.CenterPosition;
				}
				Mob mob = this.DoInstantiateMob(ownerPlayerID, mobClassName, spawnPosition, spawnRoomID, string.Empty);
				if (mob != null)
				{
					hero.DoTameMob(mob, false);
					for (int i = 1; i < level; i++)
					{
						mob.TameLevelUp(true);
					}
					mob.TameKillCount = tameKillCount;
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

	private Hero DoInstantiateSavedHero(ulong ownerPlayerID, StaticString heroConfigName, int level, int unlockLevel, bool hasOperatingBonus, int spawnRoomID, Vector3 spawnPosition, HeroItemData[] items, bool isRecruited, int floorRecruited, StaticString[] permanentDescriptors, bool isStartingHero, MobSaveData tamedMobData, int currentRespawnRoomCount, bool recruitable)
	{
		Room room = UniqueIDManager.Get<Room>(spawnRoomID);
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(this.heroPfb, spawnPosition, Quaternion.identity);
		this.AddDynamicElementForScaling(gameObject.transform, null);
		Hero component = gameObject.GetComponent<Hero>();
		Dictionary<StaticString, List<ItemPersistentData>> dictionary = new Dictionary<StaticString, List<ItemPersistentData>>();
		foreach (HeroItemData heroItemData in items)
		{
			ItemPersistentData item = new ItemPersistentData
			{
				ItemDescName = heroItemData.ItemDescName,
				RarityDescName = heroItemData.RarityDescName
			};
			if (!dictionary.ContainsKey(heroItemData.CategoryName))
			{
				dictionary[heroItemData.CategoryName] = new List<ItemPersistentData>();
			}
			dictionary[heroItemData.CategoryName].Add(item);
		}
		component.InitForSaveRestore(ownerPlayerID, heroConfigName, room, isRecruited, level, unlockLevel, hasOperatingBonus, dictionary, floorRecruited, permanentDescriptors, isStartingHero, currentRespawnRoomCount, recruitable);
		if (!string.IsNullOrEmpty((string)tamedMobData.SimDescName) && component.NetSyncElement.IsOwnedByLocalPlayer())
		{
			this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_InstantiateTamedMob, new object[]
			{
				ownerPlayerID,
				component.UniqueID.ID,
				component.UniqueID.GetCategory(),
				tamedMobData.SimDescName,
				(Int2Position)tamedMobData.Position,
				tamedMobData.ParentRoomID,
				tamedMobData.HealthValue,
				tamedMobData.Level,
				tamedMobData.TameKillCount
			});
		}
		return component;
	}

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
	public Vector3 ContainerScale { get { return this.containerScale;} }
	public List<Room> PoweredRooms { get { return this.dustPoweredRooms; } }
    public GameObject PowerPulseMinorModuleAlternativeVFXPfb { get { return this.powerPulseMinorModuleAlternativeVFXPfb; } }
    public GameObject PowerPulseMajorModuleAlternativeVFXPfb { get { return this.powerPulseMajorModuleAlternativeVFXPfb; } }

    public bool IsLevelOver { get; private set; }
    public int Level { get; private set; }
    public GameDifficulty Difficulty { get; private set; }
    public int Turn { get; private set; }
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
        for (int i = 0; i < GameControlManager.HeroGroupCount; i++)
		{
			Control value = ("SelectHero" + i).ToEnum<Control>();
			this.selectHeroControlByIndex.Add(i, value);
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
    public void AssertDiscoverableHeroPoolIsInitialized()
    {
        if (this.discoverableHeroPool != null)
        {
            return;
        }
        this.discoverableHeroPool = new List<StaticString>();
        HeroConfig[] values = Databases.GetDatabase<HeroConfig>(false).GetValues();
        foreach (HeroConfig config in values)
        {
            this.AddToDiscoverableHeroPool(config);
        }
    }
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
		int num = UserProfile.Data.HeroesGameStats.FindIndex((HeroGameStatsData h) => h.ConfigName == config.Name);
		if (num < 0)
		{
			Diagnostics.LogError(config.Name + " not found in game stats!");
			return;
		}
		if (hero.NetSyncElement.IsOwnedByLocalPlayer())
		{
			HeroGameStatsData value = UserProfile.Data.HeroesGameStats[num];
			if (value.Status == HeroStatus.Undiscovered)
			{
				Diagnostics.Log(value.ConfigName + " discovered!");
				value.Status = HeroStatus.Discovered;
				UserProfile.Data.HeroesGameStats[num] = value;
				UserProfile.SaveToFile();
			}


            if (value.Status != HeroStatus.Unlocked)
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
	private void IncrementHeroStat(Hero hero, int recruitCountInc = 0, int deathCountInc = 0, int victoryCountInc = 0)
	{
		HeroConfig config = hero.Config;
		int num = UserProfile.Data.HeroesGameStats.FindIndex((HeroGameStatsData h) => h.ConfigName == config.Name);
		if (num < 0)
		{
			Diagnostics.LogError("No game stats for " + config.Name + "!");
			return;
		}
		HeroGameStatsData heroGameStatsData = UserProfile.Data.HeroesGameStats[num];
		if (heroGameStatsData.Status != HeroStatus.Discovered && heroGameStatsData.Status != HeroStatus.Unlocked && !config.IsHidden())
		{
			Diagnostics.LogError(config.Name + " not discovered (" + heroGameStatsData.Status + ")!");
			return;
		}
		heroGameStatsData.RecruitCount += recruitCountInc;
		heroGameStatsData.DeathCount += deathCountInc;
		heroGameStatsData.VictoryCount += victoryCountInc;
		UserProfile.Data.HeroesGameStats[num] = heroGameStatsData;
		UserProfile.SaveToFile();
	}
	public List<StaticString> GetUnlockedHeroes()
	{
		if (this.steamDLCController == null)
		{
			this.steamDLCController = SingletonManager.Get<DLCController>(true);
		}
		List<StaticString> list = new List<StaticString>();
		for (int i = 0; i < UserProfile.Data.HeroesGameStats.Count; i++)
		{
			HeroGameStatsData heroGameStatsData = UserProfile.Data.HeroesGameStats[i];
			HeroConfig value = Databases.GetDatabase<HeroConfig>(false).GetValue(heroGameStatsData.ConfigName);
			if (value != null)
			{
				if (heroGameStatsData.Status == HeroStatus.Unlocked || value.IsHidden())
				{
					if (this.steamDLCController.IsObjectAvailable(DLCObjectType.Hero, heroGameStatsData.ConfigName))
					{
						list.Add(heroGameStatsData.ConfigName);
					}
				}
			}
		}
		return list;
	}
	private void RPC_EnqueueEventNotification(StaticString eventType, string eventTitle, string[] replaceTargets, string[] replaceContents)
	{
		string text = AgeLocalizer.Instance.LocalizeString(eventTitle);
		if (replaceTargets != null && replaceContents != null)
		{
			for (int i = 0; i < replaceTargets.Length; i++)
			{
				text = text.Replace(replaceTargets[i], replaceContents[i]);
			}
		}
		this.EnqueueEventNotification(eventType, text);
	}
	public void EnqueueEventNotification(RoomEvent roomEvent)
	{
		this.EnqueueEventNotification((StaticString)roomEvent.ToString());
	}
	public void EnqueueEventNotification(StaticString eventName)
	{
		if (this.guiService.GuiPanelHelper.TryGetGuiElement(eventName, out this.cachedGUIElement))
		{
			this.EnqueueEventNotification(eventName, AgeLocalizer.Instance.LocalizeString(this.cachedGUIElement.Title));
		}
	}
	public void EnqueueEventNotification(StaticString eventType, string message)
	{
		SingletonManager.Get<LogPanel>(true).AddLog(message, NotificationType.Event, eventType);
	}
	public void EnqueueNotification(string message, NotificationClickHandler onClick = null, StaticString eventType = null, bool foreGround = false, string notificationInformation = null)
	{
		SingletonManager.Get<NotificationPanel>(true).EnqueueNotification(message, NotificationType.Message, onClick, foreGround, notificationInformation);
		SingletonManager.Get<LogPanel>(true).AddLog(message, NotificationType.Message, eventType);
	}
	public void EnqueueUnlockNotification(string message, NotificationType notificationType, NotificationClickHandler onClick = null, StaticString eventType = null, bool foreGround = false, string notificationInformation = null)
	{
		SingletonManager.Get<NotificationPanel>(true).EnqueueNotification(message, notificationType, onClick, foreGround, notificationInformation);
		SingletonManager.Get<LogPanel>(true).AddLog(message, notificationType, eventType);
		this.audioEventManager.Play2DEvent("Master/Jingles/Unlock");
	}
}
