/*
 * Runs the events that follow the opening of a dungeon room and spawns what those events produce.
 * TriggerEvents is a coroutine with several steps. It gives out the room's dust loot and updates
 * the level difficulty. It then picks an event combination by weighted random. Next it picks a
 * room event, which is the room's static event, a weighted pick or a forced positive event. Last,
 * it may run a dungeon event such as mob waves. The Spawn methods choose content locally and
 * broadcast an RPC, and each peer's RPC_ handler then instantiates the object, queues a
 * notification and raises CurrentLevelDifficulty. Exit mob waves reschedule themselves through
 * Invoke for as long as spawnExitWaves stays set.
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
using UnityEngine;

public partial class Dungeon : SimMonoBehaviour
{
	/// <summary>
	/// Coroutine, so callers must run it through StartCoroutine. Passing false for
	/// canTriggerDungeonEvent limits a run to the room event. The early exit below happens before
	/// eventTriggeringCount is raised, so the counter stays balanced.
	/// </summary>
	public IEnumerator TriggerEvents(Room openingRoom, HeroMobCommon opener, bool canTriggerDungeonEvent = true)
	{
		if (this.CurrentCrystalState == CrystalState.PluggedOnExitSlot)
		{
			Diagnostics.LogError("{0} > Room.TriggerEvents: shouldn't be called when crystal has been plugged on exit slot)!", new object[]
			{
				base.name
			});
			yield break;
		}
		// Raised here and lowered at the end, each time followed by UpdateGamePhase. The counter
		// stays raised across every yield in between, so the game phase can see that events are
		// still running.
		this.eventTriggeringCount++;
		this.UpdateGamePhase();
		// Dust loot is only given the first time a room opens.
		if (!openingRoom.WasAlreadyOpen)
		{
			int dustLootAmount = openingRoom.DustLootAmount;
			if (dustLootAmount > 0)
			{
				openingRoom.PlayDustLootVFX(dustLootAmount);
				SingletonManager.Get<MainGameScreen>(true).DisplayFIDSGameFeedback((float)dustLootAmount, SimulationProperties.Dust, openingRoom.transform);
				// Each room that gives dust adds the same base difficulty value, whatever the dust
				// amount.
				this.CurrentLevelDifficulty += this.gameConfig.RoomDustLootLevelDifficultyBaseValue;
				float heroRoomDustBonus = 0f;
				if (opener != null && opener is Hero)
				{
					heroRoomDustBonus = opener.GetSimPropertyValue(SimulationProperties.RoomDustBonus);
					if (heroRoomDustBonus > 0f)
					{
						SingletonManager.Get<MainGameScreen>(true).DisplayFIDSGameFeedback(heroRoomDustBonus, SimulationProperties.Dust, opener.transform);
					}
				}
				// Example: a room worth 10 dust opened by a hero with RoomDustBonus 3 adds 13 dust
				// and 13 to totalDustLootAmount. A Mob opener or a null opener gets no bonus.
				float totalDustLoot = (float)dustLootAmount + heroRoomDustBonus;
				this.AddDust(totalDustLoot, true, true);
				this.totalDustLootAmount += totalDustLoot;
			}
		}
		// Example: current difficulty 4, target 10 and multiplier 0.5 give
		// ShouldDifficultyIncrease true and EventProbBonus 3. A current difficulty of 16 gives the
		// same bonus but false.
		this.ShouldDifficultyIncrease = (this.CurrentLevelDifficulty < this.gameConfig.DifficultyTarget);
		this.EventProbBonus = Mathf.Abs(this.CurrentLevelDifficulty - this.gameConfig.DifficultyTarget) * this.gameConfig.EventProbWeightBonusMultiplier;
		// The room's static event is used first and is only replaced by a pick when it is None.
		RoomEvent roomEvent = openingRoom.StaticRoomEvent;
		bool forbidDungeonEvent = openingRoom.ForbidDungeonEvent;
		// Only the forced positive event path below can turn this off.
		bool recruitableHero = true;
		Diagnostics.Log(string.Concat(new object[]
		{
			"Dungeon.TriggerEvents: StaticRoomEvent=",
			roomEvent,
			" (ForbidDungeonEvent=",
			forbidDungeonEvent,
			")"
		}), new object[0]);
		// Each combination config gets a weight evaluated for this room. If GetWeightedRandom
		// returns null, no room event, dungeon event or TriggerRoomEventFinished follows, and the
		// run only updates the counter.
		Dictionary<DynamicEventCombinationConfig, float> eventCombinationCfgWeights = new Dictionary<DynamicEventCombinationConfig, float>();
		int eventCombinationCfgsCount = this.gameConfig.DynamicEventCombinationConfigs.Length;
		for (int i = 0; i < eventCombinationCfgsCount; i++)
		{
			DynamicEventCombinationConfig eventCombinationCfg = this.gameConfig.DynamicEventCombinationConfigs[i];
			eventCombinationCfgWeights.Add(eventCombinationCfg, eventCombinationCfg.ProbWeight.GetValue(openingRoom));
		}
		DynamicEventCombinationConfig pickedEventCombinationCfg = eventCombinationCfgWeights.GetWeightedRandom<DynamicEventCombinationConfig>();
		if (pickedEventCombinationCfg != null)
		{
			// The picked config's Name must parse as an EventCombination member.
			EventCombination eventCombination = pickedEventCombinationCfg.Name.ToEnum<EventCombination>();
			Diagnostics.Log("Dungeon.TriggerEvents: eventCombination=" + eventCombination, new object[0]);
			if (!openingRoom.WasAlreadyOpen)
			{
				// A room event runs when the combination includes one, or whenever the room has a
				// static event, whatever the combination.
				if (eventCombination == EventCombination.RoomEventOnly || eventCombination == EventCombination.DungeonAndRoomEvent || roomEvent != RoomEvent.None)
				{
					if (roomEvent == RoomEvent.None)
					{
						// While UpcomingPositiveEvents is above zero, the weighted pick is skipped
						// and a random entry of forcedPositiveEvents is used instead.
						if (this.GetSimPropertyValue(SimulationProperties.UpcomingPositiveEvents) <= 0f)
						{
							Dictionary<DynamicRoomEventConfig, float> roomEventCfgWeights = new Dictionary<DynamicRoomEventConfig, float>();
							int roomEventCfgsCount = this.gameConfig.DynamicRoomEventConfigs.Length;
							for (int j = 0; j < roomEventCfgsCount; j++)
							{
								DynamicRoomEventConfig roomEventCfg = this.gameConfig.DynamicRoomEventConfigs[j];
								// Only event configs available under the DLC controller join the
								// pool. If none join, the pick is null and roomEvent stays None.
								if (this.steamDLCController.IsObjectAvailable(DLCObjectType.Event, roomEventCfg.Name))
								{
									roomEventCfgWeights.Add(roomEventCfg, roomEventCfg.GetProbWeightValue(openingRoom));
								}
							}
							DynamicRoomEventConfig pickedRoomEventCfg = roomEventCfgWeights.GetWeightedRandom<DynamicRoomEventConfig>();
							if (pickedRoomEventCfg != null)
							{
								roomEvent = pickedRoomEventCfg.Name.ToEnum<RoomEvent>();
								forbidDungeonEvent = pickedRoomEventCfg.ForbidDungeonEvent;
							}
						}
						else
						{
							// The integer Random.Range excludes its upper bound, so the index is
							// always within the array. Forcing DungeonAndRoomEvent and clearing
							// forbidDungeonEvent lets a dungeon event follow.
							DynamicRoomEventConfig forcedRoomEventCfg = this.forcedPositiveEvents[UnityEngine.Random.Range(0, this.forcedPositiveEvents.Length)];
							roomEvent = forcedRoomEventCfg.Name.ToEnum<RoomEvent>();
							forbidDungeonEvent = false;
							eventCombination = EventCombination.DungeonAndRoomEvent;
							// On the two ship configs named here, the forced event's hero is not
							// recruitable, and the recruitment dialog is suppressed as well.
							recruitableHero = (this.ShipConfig.Name != "Armory" && this.ShipConfig.Name != "Refreezerator");
						}
					}
					Diagnostics.Log(string.Concat(new object[]
					{
						"Dungeon.TriggerEvents: roomEvent=",
						roomEvent,
						" (forbidDungeonEvent=",
						forbidDungeonEvent,
						")"
					}), new object[0]);
					string roomEventStr = roomEvent.ToString();
					// Dialogs are shown only when the room was opened by a non-Mob opener.
					bool displayDialog = opener != null && !(opener is Mob);
					// Broadcast so that every peer's DynamicRoomEventCounts records the event
					// through RPC_IncrementDynamicRoomEventCount.
					this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_IncrementDynamicRoomEventCount, new object[]
					{
						roomEvent
					});
					switch (roomEvent)
					{
					case RoomEvent.Mobs:
					{
						// The mob budget is a random value between the room-dependent min and max.
						// The coroutine waits here until SpawnMobs finishes.
						float roomDifficultyValue = RandomGenerator.RangeFloat(this.gameConfig.RoomDifficultyMin.GetValue(openingRoom), this.gameConfig.RoomDifficultyMax.GetValue(openingRoom));
						yield return base.StartCoroutine(this.SpawnMobs(openingRoom, roomDifficultyValue, MobSpawnType.Room, roomEventStr, this.LevelSelectedMobs, null));
						break;
					}
					case RoomEvent.Item:
						this.SpawnItem(openingRoom, roomEventStr);
						break;
					case RoomEvent.Hero:
						this.SpawnHero(openingRoom, roomEventStr, displayDialog && recruitableHero, recruitableHero);
						break;
					case RoomEvent.Merchant:
					case RoomEvent.DeathMerchant:
						this.SpawnNPC(openingRoom, roomEventStr, displayDialog);
						break;
					case RoomEvent.Exit:
						this.SpawnExit(openingRoom);
						break;
					case RoomEvent.Artifact:
						this.SpawnArtifact(openingRoom, roomEventStr);
						break;
					case RoomEvent.Stele:
						this.SpawnStele(openingRoom, roomEventStr);
						break;
					case RoomEvent.DustFactory:
						this.SpawnDustFactory(openingRoom, roomEventStr);
						break;
					case RoomEvent.CryoCapsule:
						this.SpawnCryoCapsule(openingRoom, roomEventStr);
						break;
					case RoomEvent.ToxicCloud:
						this.SpawnToxicCloud(openingRoom, roomEventStr);
						break;
					case RoomEvent.AutoPower:
						openingRoom.AutoPower(true, true, this.gameNetManager.GetLocalPlayerID());
						break;
					case RoomEvent.EMP:
						this.SpawnEMP(openingRoom);
						break;
					default:
						Diagnostics.LogError("Unknown room event: " + roomEvent, new object[0]);
						break;
					}
					// The jingle plays only when an EventConfig exists under the event's name and
					// has a non-empty path.
					EventConfig eventCfg = Databases.GetDatabase<EventConfig>(false).GetValue(roomEventStr);
					if (eventCfg != null && !string.IsNullOrEmpty(eventCfg.SFXJinglePath))
					{
						this.audioEventManager.Play2DEvent(eventCfg.SFXJinglePath);
					}
				}
			}
			// Fires whenever a combination was picked, even for an already open room or when no
			// room event ran.
			this.gameEventManager.TriggerRoomEventFinished();
			// The delay separates the room event from any dungeon event and is waited out even
			// when no dungeon event follows.
			yield return new WaitForSeconds(this.dungeonEventDelay);
			// A dungeon event needs four conditions: the caller allows it, the room is opening for
			// the first time, neither the static nor the picked room event forbids it, and the
			// combination includes a dungeon event.
			if (canTriggerDungeonEvent && !openingRoom.WasAlreadyOpen && !forbidDungeonEvent && (eventCombination == EventCombination.DungeonEventOnly || eventCombination == EventCombination.DungeonAndRoomEvent))
			{
				Dictionary<DynamicDungeonEventConfig, float> dungeonEventCfgWeights = new Dictionary<DynamicDungeonEventConfig, float>();
				int dungeonEventCfgsCount = this.gameConfig.DynamicDungeonEventConfigs.Length;
				for (int k = 0; k < dungeonEventCfgsCount; k++)
				{
					DynamicDungeonEventConfig dungeonEventCfg = this.gameConfig.DynamicDungeonEventConfigs[k];
					dungeonEventCfgWeights.Add(dungeonEventCfg, dungeonEventCfg.GetProbWeightValue(openingRoom));
				}
				DynamicDungeonEventConfig pickedDungeonEventCfg = dungeonEventCfgWeights.GetWeightedRandom<DynamicDungeonEventConfig>();
				if (pickedDungeonEventCfg != null)
				{
					DungeonEvent dungeonEvent = pickedDungeonEventCfg.Name.ToEnum<DungeonEvent>();
					Diagnostics.Log("Dungeon.TriggerEvents: dungeonEvent=" + dungeonEvent, new object[0]);
					// Only MobWaves spawns anything here; any other picked dungeon event is just
					// logged.
					if (pickedDungeonEventCfg.Name.ToEnum<DungeonEvent>() == DungeonEvent.MobWaves)
					{
						yield return base.StartCoroutine(this.SpawnMobWaves(openingRoom, pickedDungeonEventCfg.Name));
					}
				}
			}
		}
		// Pairs with the increment at the start of the run.
		this.eventTriggeringCount--;
		this.UpdateGamePhase();
		yield break;
	}

	/// <summary>
	/// Returns the first prefab whose Type matches. When the array is null or has no match, it logs
	/// an error and returns null.
	/// </summary>
	public GameObject GetItemPrefab(ItemType itemType)
	{
		if (this.itemsPfb != null)
		{
			for (int i = 0; i < this.itemsPfb.Length; i++)
			{
				if (this.itemsPfb[i].Type == itemType)
				{
					return this.itemsPfb[i].Prefab;
				}
			}
		}
		Diagnostics.LogError("Unable to find item prefab for {0} type", new object[]
		{
			itemType
		});
		return null;
	}

	/// <summary>
	/// Unlike items, a missing match or a null config falls back to npcPfb without logging.
	/// </summary>
	private GameObject GetNPCPrefab(NPCConfig npcConfig)
	{
		if (this.npcsPfb != null && npcConfig != null)
		{
			for (int i = 0; i < this.npcsPfb.Length; i++)
			{
				if (this.npcsPfb[i].Type == npcConfig.NPCType)
				{
					return this.npcsPfb[i].Prefab;
				}
			}
		}
		return this.npcPfb;
	}

	/// <summary>
	/// AssertKeyDefined with 0 runs first so that the first count for an event has an entry to
	/// increment.
	/// </summary>
	private void RPC_IncrementDynamicRoomEventCount(RoomEvent roomEvent)
	{
		this.DynamicRoomEventCounts.AssertKeyDefined(roomEvent, 0);
		this.DynamicRoomEventCounts[roomEvent]++;
	}

	/// <summary>
	/// The item is picked only on the sending side, then sent as names and a room ID so that every
	/// peer rebuilds it from its own databases. Items are filtered by DLC availability and by the
	/// ship's UnavailableItems list. A null pick means every limited item is used up, and nothing
	/// is sent.
	/// </summary>
	private void SpawnItem(Room spawnRoom, StaticString eventType)
	{
		DLCController dlcManager = SingletonManager.Get<DLCController>(true);
		ItemConfig[] limitedItemConfigs = Databases.GetDatabase<ItemConfig>(false).GetValues().Where((ItemConfig item) => dlcManager.IsObjectAvailable(DLCObjectType.Item, item.Name) && !this.ShipConfig.UnavailableItems.Contains(item.Name.ToString())).ToArray<ItemConfig>();
		ItemConfig itemConfig = MaxedProbabilityConfig.PickLimitedRandomElement<ItemConfig>(spawnRoom.OpeningIndex, spawnRoom.FloorSurface, this.Level, limitedItemConfigs);
		if (itemConfig == null)
		{
			Diagnostics.LogWarning("SpawnItem > All limited items already spawned", new object[0]);
			return;
		}
		RarityConfig rarityConfig = null;
		if (itemConfig is ItemHeroConfig)
		{
			ItemHeroConfig itemHeroConfig = itemConfig as ItemHeroConfig;
			// The floor surface is rounded half away from zero, so 12.5 becomes 13. Only hero
			// items get a rarity; other items send a null rarity name.
			rarityConfig = itemHeroConfig.PickRandomRarityParameters(spawnRoom.Depth, GenericUtilities.RoundHalfAwayFromZeroToInt(spawnRoom.FloorSurface), this.Level);
		}
		this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoSpawnItem, new object[]
		{
			this.gameNetManager.GetLocalPlayerID(),
			itemConfig.Name,
			(rarityConfig != null) ? rarityConfig.Name : null,
			spawnRoom.UniqueID.ID,
			eventType
		});
	}

	/// <summary>
	/// Runs on every peer, so the room ID and the config name must resolve locally. Difficulty
	/// rises per item type. For FIDS, the base value is multiplied by the amount: a base of 0.1
	/// with an amount of 20 adds 2.
	/// </summary>
	private void RPC_DoSpawnItem(ulong ownerPlayerID, StaticString itemConfigName, StaticString rarityConfigName, int spawnRoomID, StaticString eventType)
	{
		Room room = UniqueIDManager.Get<Room>(spawnRoomID);
		ItemConfig itemConfig = Databases.GetDatabase<ItemConfig>(false).GetValue(itemConfigName);
		GameObject itemObject = UnityEngine.Object.Instantiate(this.GetItemPrefab(itemConfig.Type), room.CenterPosition, Quaternion.identity) as GameObject;
		this.AddDynamicElementForScaling(itemObject.transform, null);
		Item item = itemObject.GetComponent<Item>();
		item.Init(ownerPlayerID, itemConfigName, rarityConfigName, room, itemConfig.Type);
		this.EnqueueEventNotification(eventType, item.GetSpawnNotificationDescription(itemConfig));
		switch (itemConfig.Type)
		{
		case ItemType.FIDS:
			this.audioEventManager.Play2DEvent("Master/Jingles/Ressource");
			break;
		case ItemType.Chest:
		case ItemType.ItemHero:
			this.audioEventManager.Play2DEvent("Master/Jingles/Treasure");
			break;
		}
		switch (itemConfig.Type)
		{
		case ItemType.FIDS:
		{
			StaticString propertyName;
			this.CurrentLevelDifficulty += this.gameConfig.FIDSItemSpawnLevelDifficultyBaseValue * (float)item.GetFIDSAmount(out propertyName);
			break;
		}
		case ItemType.Chest:
		case ItemType.ItemHero:
		{
			// Chest items are cast to ItemHero as well, so a Chest prefab's Item component must be
			// an ItemHero or the cast throws InvalidCastException.
			ItemHero itemHero = (ItemHero)item;
			this.CurrentLevelDifficulty += this.gameConfig.HeroItemSpawnLevelDifficultyBaseValue * (float)itemHero.GetCost(true, null);
			break;
		}
		}
	}

	/// <summary>
	/// Picks from the discoverable hero pool. A null name logs a warning and spawns nothing. The
	/// hero is placed one unit above the room centre.
	/// </summary>
	private void SpawnHero(Room spawnRoom, StaticString eventType, bool displayRecruitmentDialog = true, bool recruitable = true)
	{
		StaticString heroConfigName = this.PickRandomHeroFromDiscoverablePool();
		if (heroConfigName == null)
		{
			Diagnostics.LogWarning("SpawnHero > Empty hero config pool", new object[0]);
			return;
		}
		this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoSpawnHero, new object[]
		{
			this.gameNetManager.GetLocalPlayerID(),
			heroConfigName,
			spawnRoom.UniqueID.ID,
			spawnRoom.CenterPosition + Vector3.up,
			eventType,
			displayRecruitmentDialog,
			recruitable
		});
	}

	private void RPC_DoSpawnHero(ulong ownerPlayerID, StaticString heroConfigName, int spawnRoomID, Vector3 spawnPosition, StaticString eventType, bool displayRecruitmentDialog, bool recruitable)
	{
		Room room = UniqueIDManager.Get<Room>(spawnRoomID);
		GameObject heroObject = UnityEngine.Object.Instantiate(this.heroPfb, spawnPosition, Quaternion.identity) as GameObject;
		this.AddDynamicElementForScaling(heroObject.transform, null);
		int heroLevel = RandomGenerator.RangeInt((int)this.gameConfig.FreeHeroMinLevel.GetValue(room), (int)this.gameConfig.FreeHeroMaxLevel.GetValue(room) + 1);
		Hero hero = heroObject.GetComponent<Hero>();
		hero.InitForEvent(ownerPlayerID, heroConfigName, room, displayRecruitmentDialog, heroLevel, recruitable);
		GuiElement eventGuiElement;
		GuiElement heroGuiElement;
		// The notification is queued only when both GUI elements are found. In the event title,
		// $HeroName is replaced by the localized hero name.
		if (this.guiService.GuiPanelHelper.TryGetGuiElement(eventType, out eventGuiElement) && this.guiService.GuiPanelHelper.TryGetGuiElement(heroConfigName, out heroGuiElement))
		{
			this.EnqueueEventNotification(eventType, AgeLocalizer.Instance.LocalizeString(eventGuiElement.Title).Replace("$HeroName", AgeLocalizer.Instance.LocalizeString(heroGuiElement.Title)));
		}
		this.audioEventManager.Play2DEvent("Master/Jingles/Hero");
		this.CurrentLevelDifficulty += this.gameConfig.HeroSpawnLevelDifficultyValue;
	}

	/// <summary>
	/// The NPC config is looked up as "NPC_" plus the event type, so Merchant becomes
	/// "NPC_Merchant". The currency is a weighted pick for this room, and its name goes out with
	/// the RPC.
	/// </summary>
	private void SpawnNPC(Room spawnRoom, StaticString eventType, bool displayDialog = true)
	{
		NPCConfig npcConfig = Databases.GetDatabase<NPCConfig>(false).GetValue("NPC_" + eventType);
		IDatabase<CurrencyConfig> currencyDatabase = Databases.GetDatabase<CurrencyConfig>(false);
		CurrencyConfig[] currencyConfigs = currencyDatabase.GetValues();
		int currencyCount = currencyConfigs.Length;
		Dictionary<CurrencyConfig, float> currencyWeights = new Dictionary<CurrencyConfig, float>();
		for (int i = 0; i < currencyCount; i++)
		{
			CurrencyConfig currencyConfig = currencyConfigs[i];
			currencyWeights.Add(currencyConfig, currencyConfig.MerchantProbWeight.GetValue(spawnRoom));
		}
		CurrencyConfig pickedCurrency = currencyWeights.GetWeightedRandom<CurrencyConfig>();
		this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoSpawnNPC, new object[]
		{
			this.gameNetManager.GetLocalPlayerID(),
			npcConfig.Name,
			spawnRoom.UniqueID.ID,
			spawnRoom.CenterPosition + Vector3.up,
			eventType,
			displayDialog,
			pickedCurrency.Name
		});
	}

	private void RPC_DoSpawnNPC(ulong ownerPlayerID, StaticString npcConfigName, int spawnRoomID, Vector3 spawnPosition, StaticString eventType, bool displayDialog, StaticString currencyName)
	{
		Room room = UniqueIDManager.Get<Room>(spawnRoomID);
		NPCConfig npcConfig = Databases.GetDatabase<NPCConfig>(false).GetValue(npcConfigName);
		CurrencyConfig currencyConfig = Databases.GetDatabase<CurrencyConfig>(false).GetValue(currencyName);
		GameObject npcObject = UnityEngine.Object.Instantiate(this.GetNPCPrefab(npcConfig), spawnPosition, Quaternion.identity) as GameObject;
		this.AddDynamicElementForScaling(npcObject.transform, null);
		NPCMerchant merchant = npcObject.GetComponent<NPCMerchant>();
		merchant.InitForEvent(ownerPlayerID, npcConfig, room, currencyConfig, displayDialog);
		string npcName = string.Empty;
		// The shared cachedGUIElement field is the out target of both lookups. A failed lookup
		// leaves its string empty, so the name or the title can end up blank.
		if (this.guiService.GuiPanelHelper.TryGetGuiElement(npcConfig.Name, out this.cachedGUIElement))
		{
			npcName = AgeLocalizer.Instance.LocalizeString(this.cachedGUIElement.Title);
		}
		string eventTitle = string.Empty;
		if (this.guiService.GuiPanelHelper.TryGetGuiElement(eventType, out this.cachedGUIElement))
		{
			eventTitle = AgeLocalizer.Instance.LocalizeString(this.cachedGUIElement.Title);
		}
		this.EnqueueEventNotification(eventType, AgeLocalizer.Instance.LocalizeString(eventTitle).Replace("$NPCName", npcName));
		// Both merchant kinds add the same MerchantSpawnLevelDifficultyValue.
		this.CurrentLevelDifficulty += this.gameConfig.MerchantSpawnLevelDifficultyValue;
	}

	/// <summary>
	/// Entry point called by name through Invoke at the end of SpawnExitMobWavesCoroutine. The
	/// coroutine repeats these same checks before doing any work.
	/// </summary>
	private void SpawnExitMobWaves()
	{
		if (!this.spawnExitWaves)
		{
			return;
		}
		if (this.CurrentCrystalState == CrystalState.PluggedOnExitSlot)
		{
			Diagnostics.LogError("Dungeon.SpawnExitMobWaves: shouldn't be called when crystal has been plugged on exit slot!", new object[0]);
			return;
		}
		base.StartCoroutine(this.SpawnExitMobWavesCoroutine());
	}

	private IEnumerator SpawnExitMobWavesCoroutine()
	{
		if (!this.spawnExitWaves)
		{
			yield break;
		}
		if (this.CurrentCrystalState == CrystalState.PluggedOnExitSlot)
		{
			Diagnostics.LogError("Dungeon.SpawnExitMobWavesCoroutine: shouldn't be called when crystal has been plugged on exit slot!", new object[0]);
			yield break;
		}
		StaticString eventType = DungeonEvent.MobWaves.ToString();
		// The wave count is rounded from a random float, so 1.5 becomes 2. A count below 1 spawns
		// nothing, but ExitWaveNumber still increments and the next run is still scheduled.
		int totalWaveCount = GenericUtilities.RoundHalfAwayFromZeroToInt(RandomGenerator.RangeFloat(this.gameConfig.ExitWaveCountMin.GetValue(null), this.gameConfig.ExitWaveCountMax.GetValue(null)));
		if (totalWaveCount >= 1)
		{
			int waveCount = 0;
			// The in-place shuffle randomizes which opened rooms host waves. Only rooms that are
			// fully opened, unoccupied and unpowered qualify.
			this.openedRooms.Shuffle<Room>();
			for (int roomIndex = 0; roomIndex < this.openedRooms.Count; roomIndex++)
			{
				Room room = this.openedRooms[roomIndex];
				if (room.IsFullyOpened && !room.IsOccupied() && !room.IsPowered)
				{
					float exitWaveDifficultyValue = RandomGenerator.RangeFloat(this.gameConfig.ExitWaveDifficultyMin.GetValue(null), this.gameConfig.ExitWaveDifficultyMax.GetValue(null));
					IDatabase<MobClassConfig> mobClassCfgDB = Databases.GetDatabase<MobClassConfig>(false);
					int spawnedMobCount = 0;
					List<SelectedMob> selectedMobs = new List<SelectedMob>();
					int selMobIndex;
					// Only mobs whose class is eligible for exit waves are kept. The list is
					// rebuilt for each candidate room.
					for (selMobIndex = 0; selMobIndex < this.LevelSelectedMobs.Count; selMobIndex++)
					{
						if (mobClassCfgDB.GetValue(this.LevelSelectedMobs[selMobIndex].MobCfg.Name).IsElligibleForExitWave)
						{
							selectedMobs.Add(this.LevelSelectedMobs[selMobIndex]);
						}
					}
					// The callback reports how many mobs spawned. A room where none spawned does
					// not count toward the wave total.
					yield return base.StartCoroutine(this.SpawnMobs(room, exitWaveDifficultyValue, MobSpawnType.ExitWave, null, selectedMobs, delegate(int result)
					{
						spawnedMobCount = result;
					}));
					if (spawnedMobCount > 0)
					{
						room.DisplayWaveOffscreenMarker();
						waveCount++;
						if (waveCount >= totalWaveCount)
						{
							break;
						}
					}
				}
			}
			// Every peer is told how many waves actually spawned, as the $WaveCount value. That
			// number can be lower than totalWaveCount when qualifying rooms run out.
			if (waveCount > 0 && this.guiService.GuiPanelHelper.TryGetGuiElement(eventType, out this.cachedGUIElement))
			{
				this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_EnqueueEventNotification, new object[]
				{
					eventType,
					this.cachedGUIElement.Title,
					new string[]
					{
						"$WaveCount"
					},
					new string[]
					{
						waveCount.ToString()
					}
				});
			}
		}
		// Scheduling the next run here keeps exit waves repeating until spawnExitWaves is cleared.
		this.ExitWaveNumber++;
		if (this.spawnExitWaves)
		{
			base.Invoke("SpawnExitMobWaves", this.GetNextExitWaveDelay());
		}
		yield break;
	}

	private IEnumerator SpawnMobWaves(Room openingRoom, StaticString eventType)
	{
		if (this.CurrentCrystalState == CrystalState.PluggedOnExitSlot)
		{
			Diagnostics.LogError("Dungeon.SpawnMobWaves: shouldn't be called when crystal has been plugged on exit slot!", new object[0]);
			yield break;
		}
		// Count and difficulty ranges are evaluated against the opening room, even for waves
		// spawned in other rooms.
		int totalWaveCount = GenericUtilities.RoundHalfAwayFromZeroToInt(RandomGenerator.RangeFloat(this.gameConfig.WaveCountMin.GetValue(openingRoom), this.gameConfig.WaveCountMax.GetValue(openingRoom)));
		if (totalWaveCount < 1)
		{
			yield break;
		}
		int waveCount = 0;
		this.openedRooms.Shuffle<Room>();
		// The loop walks an array copy, so a change to openedRooms during a yield does not break
		// the enumeration.
		Room[] spawnRooms = this.openedRooms.ToArray();
		foreach (Room room in spawnRooms)
		{
			// The room that triggered the event never hosts a wave itself.
			if (room != openingRoom)
			{
				if (room.IsFullyOpened && !room.IsOccupied() && !room.IsPowered)
				{
					float waveDifficultyValue = RandomGenerator.RangeFloat(this.gameConfig.WaveDifficultyMin.GetValue(openingRoom), this.gameConfig.WaveDifficultyMax.GetValue(openingRoom));
					int spawnedMobCount = 0;
					yield return base.StartCoroutine(this.SpawnMobs(room, waveDifficultyValue, MobSpawnType.Wave, eventType, this.LevelSelectedMobs, delegate(int result)
					{
						spawnedMobCount = result;
					}));
					if (spawnedMobCount > 0)
					{
						room.DisplayWaveOffscreenMarker();
						waveCount++;
						if (waveCount >= totalWaveCount)
						{
							break;
						}
					}
				}
			}
		}
		if (waveCount > 0 && this.guiService.GuiPanelHelper.TryGetGuiElement(eventType, out this.cachedGUIElement))
		{
			this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_EnqueueEventNotification, new object[]
			{
				eventType,
				this.cachedGUIElement.Title,
				new string[]
				{
					"$WaveCount"
				},
				new string[]
				{
					waveCount.ToString()
				}
			});
		}
		yield break;
	}
}
