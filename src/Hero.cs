using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class Hero : HeroMobCommon
{
	public static event Action OnActiveHeroDeath;

	public static event Hero.HeroRecruitedEventHandler OnHeroRecruited;

	public static event Action OnLocalActiveHeroesChange;

	public event Action<bool> OnHasCrystalChanged;

	public event Action<Mob, Mob> OnMobTamed;

	public event Action OnSkillsChanged;

	public static List<Hero> SelectedHeroes
	{
		get
		{
			return Hero.selectedHeroes;
		}
	}

	public static List<Hero> LocalPlayerActiveRecruitedHeroes
	{
		get
		{
			return Hero.localPlayerActiveRecruitedHeroes;
		}
	}

	public static List<Hero> RemotePlayersActiveRecruitedHeroes
	{
		get
		{
			return Hero.remotePlayersActiveRecruitedHeroes;
		}
	}

	public static List<Hero> DeadHeroes
	{
		get
		{
			return Hero.deadHeroes;
		}
	}

	public static List<Hero> RecentlyDeceasedHeroes
	{
		get
		{
			return Hero.recentlyDeceasedHeroes;
		}
	}

	public HeroConfig Config { get; private set; }

	public HeroAI AICpnt { get; private set; }

	public Mover MoverCpnt { get; private set; }

	public EquipmentSlot[] EquipmentSlots { get; private set; }

	public List<ActiveSkill> FilteredActiveSkills { get; private set; }

	public List<PassiveSkill> FilteredPassiveSkills { get; private set; }

	public List<SimulationDescriptor> PermanentDescriptors { get; private set; }

	public bool IsRecruited { get; private set; }

	public bool IsRecruitable { get; private set; }

	public bool IsStartingHero { get; private set; }

	public bool IsDismissing { get; private set; }

	public bool IsInteracting { get; private set; }

	public bool IsUsable { get; set; }

	public bool HasCrystal { get; private set; }

	public bool HasOperatingBonus { get; private set; }

	public int FloorRecruited { get; private set; }

	public int UnlockLevel { get; set; }

	public int CurrentRespawnRoomCount { get; private set; }

	public Mob TamedMob { get; private set; }

	public Module OperatingModule { get; private set; }

	public Module PreviousOperatedModule { get; set; }

	public Module RepairingModule { get; private set; }

	public string LocalizedName
	{
		get
		{
			GuiElement guiElement;
			if (Services.GetService<IGuiService>().GuiPanelHelper.TryGetGuiElement(this.Config.Name, out guiElement))
			{
				return AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			}
			return this.Config.Name;
		}
	}

	public float LowHealthValue
	{
		get
		{
			return GameConfig.GetGameConfig().WoundedDialogTriggerHealthRatio;
		}
	}

	public static List<Hero> GetAllPlayersActiveRecruitedHeroes()
	{
		List<Hero> heroes = new List<Hero>(Hero.LocalPlayerActiveRecruitedHeroes);
		heroes.AddRange(Hero.RemotePlayersActiveRecruitedHeroes);
		return heroes;
	}

	public static List<Hero> GetLevelWinningHeroes()
	{
		return Hero.GetAllPlayersActiveRecruitedHeroes().FindAll((Hero hero) => hero.WasInExitRoomAtExitTime);
	}

	public static void SelectAllHeroes()
	{
		Hero.SelectedHeroes.Clear();
		foreach (Hero hero in Hero.LocalPlayerActiveRecruitedHeroes)
		{
			if (hero.IsUsable && hero.HealthCpnt.IsAlive())
			{
				Hero.SelectedHeroes.Add(hero);
			}
		}
		Hero.RefreshSelectionDisplay();
		Services.GetService<IGameEventService>().TriggerHeroSelectionEvent();
	}

	private static void RefreshSelectionDisplay()
	{
		foreach (Hero hero in Hero.GetAllPlayersActiveRecruitedHeroes())
		{
			bool selected = Hero.SelectedHeroes.Contains(hero);
			if (hero.selectorRenderer != null)
			{
				hero.selectorRenderer.enabled = selected;
			}
			if (hero.TamedMob != null)
			{
				hero.TamedMob.Select(selected);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.MoverCpnt = base.GetComponent<Mover>();
		this.AICpnt = base.GetComponent<HeroAI>();
		this.attackTargetCpnt = base.GetComponent<MovableAITarget>();
		this.dungeon = SingletonManager.Get<Dungeon>(true);
		this.gameEventManager = Services.GetService<IGameEventService>();
		this.FilteredActiveSkills = new List<ActiveSkill>();
		this.FilteredPassiveSkills = new List<PassiveSkill>();
		this.PermanentDescriptors = new List<SimulationDescriptor>();
		this.EquipmentSlots = new EquipmentSlot[0];
		this.HealthCpnt.OnDeath += new Health.DeathHandler(this.OnDeath);
		this.Level = 1;
		this.IsUsable = true;
	}

	public void InitForGameStart(ulong ownerPlayerID, StaticString heroConfigName, Room startRoom)
	{
		this.Init(ownerPlayerID, heroConfigName, startRoom, 1);
		this.IsStartingHero = true;
		this.IsRecruitable = true;
		this.dungeon.RegisterHeroSpawn(this, true);
		this.DoRecruit(false, true);
	}

	public void InitForEvent(ulong ownerPlayerID, StaticString heroConfigName, Room room, bool displayRecruitmentDialog, int heroLevel, bool recruitable)
	{
		this.Init(ownerPlayerID, heroConfigName, room, heroLevel);
		this.IsRecruitable = recruitable;
		this.dungeon.RegisterHeroSpawn(this, true);
		if (displayRecruitmentDialog && recruitable && this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			this.DisplayRecruitmentDialog();
		}
	}

	public void InitForSaveRestore(ulong ownerPlayerID, StaticString heroConfigName, Room room, bool isRecruited, int level, int unlockLevel, bool hasOperatingBonus, Dictionary<StaticString, List<ItemPersistentData>> items, int floorRecruited, StaticString[] permanentDescriptors, bool isStartingHero, int currentRespawnRoomCount, bool recruitable)
	{
		this.Init(ownerPlayerID, heroConfigName, room, level);
		this.UnlockLevel = unlockLevel;
		this.HasOperatingBonus = hasOperatingBonus;
		this.IsStartingHero = isStartingHero;
		this.IsRecruitable = recruitable;
		if (permanentDescriptors != null)
		{
			foreach (StaticString descriptorName in permanentDescriptors)
			{
				this.AddPermanentDescriptor(descriptorName);
			}
		}
		foreach (KeyValuePair<StaticString, List<ItemPersistentData>> category in items)
		{
			int itemIndex = 0;
			foreach (EquipmentSlot slot in this.EquipmentSlots)
			{
				if (slot.CategoryParameters.CategoryName == category.Key && itemIndex < category.Value.Count)
				{
					ItemPersistentData itemData = category.Value[itemIndex++];
					InventoryItem item = InventoryItem.BuildInventoryItem(itemData.ItemDescName, itemData.RarityDescName, null, ownerPlayerID, true, false);
					if (item != null)
					{
						slot.DoEquipItem(item, false, false, false);
					}
				}
			}
		}
		this.dungeon.RegisterHeroSpawn(this, false);
		if (isRecruited)
		{
			this.DoRecruit(false, false);
			this.FloorRecruited = floorRecruited;
		}
		if (currentRespawnRoomCount > 0)
		{
			this.StartRespawnWait(currentRespawnRoomCount);
		}
	}

	private void Init(ulong ownerPlayerID, StaticString heroConfigName, Room room, int level)
	{
		this.UniqueID.RequestUniqueIDForPlayer(ownerPlayerID);
		this.Config = Databases.GetDatabase<HeroConfig>(false).GetValue(heroConfigName);
		this.AddSimDescriptor("Hero", false);
		this.AddSimDescriptor(SimMonoBehaviour.GetDBDescriptorByName(heroConfigName), true);
		base.Init(ownerPlayerID);
		this.NetSyncElement.OnOwnerChanged += new NetSyncElement.OwnerChangedHandler(this.OnOwnerChanged);
		this.name = heroConfigName + "_" + this.name;
		EquipmentSlotConfig[] slotConfigs = this.Config.EquipmentSlots ?? new EquipmentSlotConfig[0];
		this.EquipmentSlots = new EquipmentSlot[slotConfigs.Length];
		for (int i = 0; i < slotConfigs.Length; i++)
		{
			this.EquipmentSlots[i] = new EquipmentSlot(i, slotConfigs[i], this);
			this.EquipmentSlots[i].OnItemChanged += new EquipmentSlot.ItemChangedHandler(this.OnEquipmentChanged);
		}
		if (!string.IsNullOrEmpty(this.Config.SpriteAnimationsPath))
		{
			this.spriteAnim.OverrideClipsFromPath(this.Config.SpriteAnimationsPath, false);
		}
		this.spriteAnim.Play(false);
		this.attackerCpnt.Init(this.Config.AttackType);
		if (this.attackTargetCpnt != null)
		{
			this.attackTargetCpnt.Init(true, this.Config.AITargetType);
		}
		this.gameEventManager.OnDungeonTurnChanged += new DungeonTurnChangedEventHandler(this.OnDungeonTurnChanged);
		room.OnHeroEnter(this);
		this.AddLevelSkills(this.GetLevelConfig(1));
		while (this.Level < level && this.GetNextLevelConfig() != null)
		{
			this.RPC_DoLevelUp(false);
		}
		this.RefreshSkills();
		this.HealthCpnt.InitHealth(false);
	}

	public override string GetLevelDescriptorName(int level)
	{
		return this.Config.Name + "_LVL" + level;
	}

	public void ChangeCurrentRoom(Room newRoom)
	{
		this.RoomElement.SetParentRoom(newRoom);
		if (this.OperatingModule != null && this.OperatingModule.RoomElement.ParentRoom != newRoom)
		{
			this.StopModuleInteraction();
		}
		if (this.RepairingModule != null && this.RepairingModule.RoomElement.ParentRoom != newRoom)
		{
			this.StopModuleInteraction();
		}
		this.UpdateSupportEffectVFXs(newRoom.IsPowered);
	}

	public void Select(bool addToGroup = true, bool notify = true, bool triggerEvents = true)
	{
		if (!this.IsRecruited || !this.IsUsable || !this.HealthCpnt.IsAlive() || !this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			return;
		}
		if (!addToGroup || (notify && !Services.GetService<IInputService>().GetControl(Control.MultiHeroSelection)))
		{
			Hero.SelectedHeroes.Clear();
		}
		if (!Hero.SelectedHeroes.Contains(this))
		{
			Hero.SelectedHeroes.Add(this);
		}
		Hero.RefreshSelectionDisplay();
		if (triggerEvents)
		{
			this.gameEventManager.TriggerHeroSelectionEvent();
		}
	}

	public void Focus()
	{
		Services.GetService<IGameCameraService>().Focus(base.transform.position, LerpType.Linear, -1f);
	}

	public void MoveToRoom(Room room, bool silent = false, bool forceMove = false, bool forceCrystalCarryingWarning = false, bool forbidAutoExplore = false)
	{
		if (!this.CanReceiveOrders() || room == null)
		{
			return;
		}
		if (room == this.RoomElement.ParentRoom && !forceMove)
		{
			return;
		}
		if (this.HasCrystal && forceCrystalCarryingWarning && !silent)
		{
			Diagnostics.LogWarning("{0} > carries the crystal to {1}", this.name, room.name);
		}
		this.StopCurrentActions();
		this.autoExplore = !forbidAutoExplore;
		this.OrderMove(room, room.CenterPosition, 0f, null);
		if (!silent)
		{
			this.gameEventManager.TriggerHeroMovedToRoomTutorialEvent();
		}
	}

	public void MoveToRoomInteractibleElement(Room room)
	{
		if (!this.CanReceiveOrders())
		{
			return;
		}
		this.StopCurrentActions();
		this.OrderMove(room, room.CenterPosition, 0f, new MoveTargetReachedHandler(room.InteractWithRoomInteractible));
	}

	public void MoveToDoor(Door door, bool silent = false, Room openingRoom = null, bool forceMove = false)
	{
		if (!this.CanReceiveOrders() || door == null || door.IsOpening)
		{
			return;
		}
		if (this.HasCrystal)
		{
			if (!silent)
			{
				Diagnostics.LogWarning("{0} > cannot open a door while carrying the crystal", this.name);
			}
			return;
		}
		if (openingRoom == null)
		{
			openingRoom = (door.Room1 == this.RoomElement.ParentRoom || door.Room2 == null || !door.Room2.IsFullyOpened) ? door.Room1 : door.Room2;
		}
		this.StopCurrentActions();
		this.targetDoor = door;
		this.OrderMove(openingRoom, door.transform.position, this.InteractionDist, new MoveTargetReachedHandler(this.OnDoorReached));
	}

	public void MoveToNPC(NPCMerchant npc)
	{
		if (!this.CanReceiveOrders() || npc == null)
		{
			return;
		}
		this.StopCurrentActions();
		this.targetNPC = npc;
		this.OrderMove(npc.RoomElement.ParentRoom, npc.transform.position, this.InteractionDist, new MoveTargetReachedHandler(this.OnNPCReached));
	}

	public void MoveToSpecialMajorModule(SpecialMajorModule specialMajorModule)
	{
		if (!this.CanReceiveOrders() || specialMajorModule == null)
		{
			return;
		}
		this.StopCurrentActions();
		this.targetSpecialModule = specialMajorModule;
		this.OrderMove(specialMajorModule.RoomElement.ParentRoom, specialMajorModule.transform.position, specialMajorModule.OperatingDist, new MoveTargetReachedHandler(this.OnSpecialModuleReached));
	}

	public void MoveToHero(Hero hero)
	{
		if (!this.CanReceiveOrders() || hero == null || hero == this)
		{
			return;
		}
		this.StopCurrentActions();
		this.OrderMove(hero.RoomElement.ParentRoom, hero.transform.position, this.InteractionDist, null);
	}

	public void MoveToCrystal(MajorModule crystal)
	{
		if (!this.CanReceiveOrders() || crystal == null || !crystal.IsCrystal || this.HasCrystal)
		{
			return;
		}
		if (this.GetSimPropertyValue(SimulationProperties.NoCrystalCarryDescriptor) > 0f)
		{
			Diagnostics.LogWarning("{0} > cannot carry the crystal", this.name);
			return;
		}
		this.StopCurrentActions();
		this.targetCrystal = crystal;
		this.OrderMove(crystal.RoomElement.ParentRoom, crystal.transform.position, crystal.OperatingDist, new MoveTargetReachedHandler(this.OnCrystalReached));
	}

	public void MoveToCrystalSlot(CrystalModuleSlot crystalSlot)
	{
		if (!this.HasCrystal || crystalSlot == null || !this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			return;
		}
		this.targetCrystalSlot = crystalSlot;
		this.StopCurrentActions();
		this.MoverCpnt.CanMove = true;
		this.MoverCpnt.MoveToPosition(crystalSlot.transform.position, new MoveTargetReachedHandler(this.OnCrystalSlotReached), true, 0f);
	}

	public void MoveToItem(Item item)
	{
		if (item == null || item == this.targetItem || !item.CanBeGathered || !this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			return;
		}
		this.CancelItemGathering();
		this.targetItem = item;
		this.MoverCpnt.MoveToPosition(item.GetGatheringPosition(), new MoveTargetReachedHandler(this.OnItemReached), false, 0f);
	}

	public void OperateModule(MajorModule module)
	{
		if (module == null || this.OperatingModule == module)
		{
			return;
		}
		this.StopModuleInteraction();
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_StartModuleOperating, new object[]
		{
			module.UniqueID.GetCategory(),
			module.UniqueID.ID
		});
	}

	public void RepairModule(Module module)
	{
		if (module == null || this.RepairingModule == module)
		{
			return;
		}
		this.StopModuleInteraction();
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_StartModuleRepairing, new object[]
		{
			module.UniqueID.GetCategory(),
			module.UniqueID.ID
		});
	}

	public void EndNPCInteraction()
	{
		this.IsInteracting = false;
		this.targetNPC = null;
	}

	public void DisplayDialogPanel(string message, float duration)
	{
		SingletonManager.Get<DialogPanel>(true).Display(message, base.transform, Vector2.zero, this.RoomElement.ParentRoom.CenterPosition, duration);
	}

	public void DisplayRecruitmentDialog()
	{
		string speech = string.Empty;
		if (this.Config.IntroDialogs != null && this.Config.IntroDialogs.Length > 0)
		{
			speech = AgeLocalizer.Instance.LocalizeString(this.Config.IntroDialogs[RandomGenerator.RangeInt(0, this.Config.IntroDialogs.Length)].Text);
		}
		SingletonManager.Get<HeroRecruitmentPanel>(true).Display(this, speech);
	}

	public HeroLevelConfig GetNextLevelConfig()
	{
		return this.GetLevelConfig(this.Level + 1);
	}

	public Dictionary<StaticString, float> GetLevelUpModifiers()
	{
		SimulationDescriptor levelDescriptor = SimMonoBehaviour.GetDBDescriptorByName(this.GetLevelDescriptorName(this.Level + 1));
		if (levelDescriptor == null)
		{
			return null;
		}
		Dictionary<StaticString, float> modifiers = new Dictionary<StaticString, float>();
		foreach (SimulationModifierDescriptor modifier in levelDescriptor.SimulationModifierDescriptors)
		{
			StaticString propertyName = modifier.TargetPropertyName;
			float value = modifier.ComputeValue(this.GetSimObj(), this.GetSimObj(), SimulationPropertyRefreshContext.GetContext(-1));
			float previous;
			modifiers.TryGetValue(propertyName, out previous);
			modifiers[propertyName] = previous + value;
		}
		return modifiers;
	}

	public void LevelUp(bool consumeFood, bool playFeedback)
	{
		HeroLevelConfig nextLevelConfig = this.GetNextLevelConfig();
		if (nextLevelConfig == null || !this.IsRecruited || !this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			return;
		}
		if (consumeFood && !Player.LocalPlayer.ConsumeFood(nextLevelConfig.FoodCost))
		{
			Diagnostics.Log("{0} > not enough food to level up ({1})", this.name, nextLevelConfig.FoodCost);
			return;
		}
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_DoLevelUp, new object[]
		{
			playFeedback
		});
	}

	public float GetHealFoodCost()
	{
		return Mathf.Ceil(this.GetSimPropertyValue(SimulationProperties.HealFoodCostCoeff) * (float)this.Level);
	}

	public void Heal()
	{
		if (!this.HealthCpnt.IsAlive() || this.HealthCpnt.IsFullLive() || !this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			return;
		}
		if (!Player.LocalPlayer.ConsumeFood(this.GetHealFoodCost()))
		{
			return;
		}
		this.HealthCpnt.AddHealth(this.HealthCpnt.GetMaxHealth() * GameConfig.GetGameConfig().HeroHealPct, 0UL, true, false, false);
	}

	public float GetRestScienceCost()
	{
		float cost = 0f;
		foreach (ActiveSkill skill in this.FilteredActiveSkills)
		{
			if (!skill.IsActivated && skill.GetRemainingTurns() > 0)
			{
				cost += GameConfig.GetGameConfig().SkillLevelScienceCoef * (float)skill.Config.Level;
			}
		}
		return cost;
	}

	public void Rest()
	{
		float cost = this.GetRestScienceCost();
		if (cost <= 0f || !this.NetSyncElement.IsOwnedByLocalPlayer() || !Player.LocalPlayer.ConsumeScience(cost))
		{
			return;
		}
		foreach (ActiveSkill skill in this.FilteredActiveSkills)
		{
			if (!skill.IsActivated && skill.GetRemainingTurns() > 0)
			{
				skill.EndCooldown();
			}
		}
	}

	public float GetHiringFoodCost()
	{
		return this.Config.RecruitmentFoodCost + GameConfig.GetGameConfig().HiringFoodCoef * (float)(this.Level - 1);
	}

	public void Recruit(bool consumeFood, bool checkMaxHeroCount, bool playFeedback)
	{
		if (this.IsRecruited || !this.IsRecruitable)
		{
			return;
		}
		if (checkMaxHeroCount && (float)Hero.LocalPlayerActiveRecruitedHeroes.Count >= GameConfig.GetGameConfig().PlayerMaxHeroCount.GetValue(null))
		{
			Diagnostics.Log("{0} > cannot be recruited: too many heroes", this.name);
			return;
		}
		if (consumeFood && !Player.LocalPlayer.ConsumeFood(this.GetHiringFoodCost()))
		{
			Diagnostics.Log("{0} > cannot be recruited: not enough food", this.name);
			return;
		}
		this.NetSyncElement.SendRPCToServer(UniqueIDRPC.Hero_RequestRecruit, new object[]
		{
			this.gameNetManager.GetLocalPlayerID(),
			playFeedback
		});
	}

	public void Dismiss()
	{
		if (!this.IsRecruited || this.IsDismissing || this.dungeon.CurrentGamePhase != GamePhase.Strategy || !this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			return;
		}
		Player.LocalPlayer.AddFood((float)(this.Level * this.Level) + GameConfig.GetGameConfig().DismissingFoodCoef, true, true, true, false);
		foreach (EquipmentSlot slot in this.EquipmentSlots)
		{
			if (slot.EquippedItem != null && slot.CanUnequipItem(true))
			{
				slot.UnequipItem(true, true);
			}
		}
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_DoDismiss, new object[0]);
	}

	public void GiveToPlayer(ulong playerID, bool refreshSelection = false)
	{
		if (playerID == this.NetSyncElement.OwnerPlayerID || !this.IsRecruited)
		{
			return;
		}
		this.StopCurrentActions();
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_GiveToPlayer, new object[]
		{
			playerID
		});
		if (refreshSelection && Hero.SelectedHeroes.Count == 0 && Hero.LocalPlayerActiveRecruitedHeroes.Count > 0)
		{
			Hero.LocalPlayerActiveRecruitedHeroes[0].Select(false, false, true);
		}
	}

	public bool CanEquipItem(InventoryItem item)
	{
		return item != null && EquipmentSlot.GetBestEquipmentSlotForItem(this.EquipmentSlots, item) != null;
	}

	public void EquipItemOnSlot(int slotIndex, InventoryItem item, bool removeFromInventory, bool netSync, bool checkItemInventory)
	{
		if (!netSync)
		{
			this.EquipmentSlots[slotIndex].DoEquipItem(item, removeFromInventory, false, checkItemInventory);
			return;
		}
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_EquipItemOnSlot, new object[]
		{
			item.UniqueIDCategory,
			item.UniqueID,
			slotIndex,
			removeFromInventory,
			checkItemInventory
		});
	}

	public void UnequipItemFromSlot(int slotIndex, bool netSync, bool checkConfig)
	{
		if (!netSync)
		{
			this.EquipmentSlots[slotIndex].DoUnequipItem(checkConfig);
			return;
		}
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_UnequipItemFromSlot, new object[]
		{
			slotIndex,
			checkConfig
		});
	}

	public ActiveSkill ActiveSkillLesserThan(SkillConfig skillConfig)
	{
		return this.FilteredActiveSkills.Find((ActiveSkill skill) => skill.Config.BaseName == skillConfig.BaseName && skill.Config.Level < skillConfig.Level);
	}

	public PassiveSkill PassiveSkillLesserThan(SkillConfig skillConfig)
	{
		return this.FilteredPassiveSkills.Find((PassiveSkill skill) => skill.Config.BaseName == skillConfig.BaseName && skill.Config.Level < skillConfig.Level);
	}

	public void ActivateActiveSkill(int index)
	{
		if (index < 0 || index >= this.FilteredActiveSkills.Count || this.HasCrystal || !this.IsUsable || !this.HealthCpnt.IsAlive() || !this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			return;
		}
		this.FilteredActiveSkills[index].Activate();
	}

	public void AddPermanentDescriptor(string descriptorName)
	{
		SimulationDescriptor descriptor = SimMonoBehaviour.GetDBDescriptorByName(descriptorName);
		if (descriptor == null)
		{
			Diagnostics.LogError("{0} > unknown permanent descriptor {1}", this.name, descriptorName);
			return;
		}
		this.PermanentDescriptors.Add(descriptor);
		this.AddSimDescriptor(descriptor, true);
	}

	public void DoTameMob(Mob mob, bool ownerChanged)
	{
		Mob previousMob = this.TamedMob;
		if (previousMob != null)
		{
			previousMob.OnMobDeath -= new Mob.MobDeathHandler(this.OnTamedMobDeath);
		}
		this.TamedMob = mob;
		mob.Tame(this, ownerChanged);
		mob.OnMobDeath += new Mob.MobDeathHandler(this.OnTamedMobDeath);
		if (this.OnMobTamed != null)
		{
			this.OnMobTamed(previousMob, mob);
		}
	}

	public void RegisterAttackingMob(Mob mob)
	{
		if (!this.attackingMobs.Contains(mob))
		{
			this.attackingMobs.Add(mob);
		}
		this.SetSimPropertyBaseValue(SimulationProperties.IsAttackedByOneMob, (this.attackingMobs.Count == 1) ? 1f : 0f, true);
	}

	public void UnregisterAttackingMob(Mob mob)
	{
		this.attackingMobs.Remove(mob);
		this.SetSimPropertyBaseValue(SimulationProperties.IsAttackedByOneMob, (this.attackingMobs.Count == 1) ? 1f : 0f, true);
	}

	public void UpdateSupportEffectVFXs(bool roomPowered)
	{
		this.ToggleVFX(this.supportHealingVFX, roomPowered && this.GetSimPropertyValue(SimulationProperties.SupportHealingEffect) > 0f);
		this.ToggleVFX(this.supportBoosterVFX, roomPowered && this.GetSimPropertyValue(SimulationProperties.SupportBoosterEffect) > 0f);
		this.ToggleVFX(this.supportSonarVFX, roomPowered && this.GetSimPropertyValue(SimulationProperties.SupportSonarEffect) > 0f);
	}

	public bool RespawnStart()
	{
		int respawnRoomCount = (int)this.GetSimPropertyValue(SimulationProperties.RespawnRoomCount);
		if (respawnRoomCount <= 0 || !this.IsRecruited || this.CurrentRespawnRoomCount > 0 || !this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			return false;
		}
		if (!Player.LocalPlayer.ConsumeFood(GameConfig.GetGameConfig().RespawnFoodCoef * (float)this.Level))
		{
			return false;
		}
		this.StartRespawnWait(respawnRoomCount);
		return true;
	}

	private void StartRespawnWait(int roomCount)
	{
		this.CurrentRespawnRoomCount = roomCount;
		this.StopCurrentActions();
		this.HealthCpnt.IsInvincible = true;
		this.IsUsable = false;
		this.AICpnt.IsActive = false;
		this.MoverCpnt.CanMove = false;
		Hero.SelectedHeroes.Remove(this);
		Hero.RefreshSelectionDisplay();
		this.spriteAnim.Trigger(SpriteAnimationTrigger.OnDeath, true, true);
		this.gameEventManager.TriggerHeroSelectionEvent();
	}

	private void Respawn()
	{
		this.CurrentRespawnRoomCount = 0;
		this.HealthCpnt.IsInvincible = false;
		this.HealthCpnt.SetHealthRatio(Mathf.Max(this.GetSimPropertyValue(SimulationProperties.LifeHealPctOnRespawn), 0.01f), true, true, true);
		this.IsUsable = true;
		this.MoverCpnt.CanMove = true;
		if (this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			this.AICpnt.IsActive = true;
		}
		this.spriteAnim.Trigger(SpriteAnimationTrigger.OnRespawn, true, true);
		this.gameEventManager.TriggerHeroListChangedEvent();
	}

	protected override void Update()
	{
		base.Update();
		foreach (ActiveSkill skill in this.FilteredActiveSkills)
		{
			skill.Update();
		}
		if (this.isDisplayingDoorOpening && this.NetSyncElement.IsOwnedByLocalPlayer() && (this.targetDoor == null || !this.targetDoor.IsOpening))
		{
			this.targetDoor = null;
			this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_DisplayDoorOpeningStop, new object[0]);
		}
	}

	private float InteractionDist
	{
		get
		{
			return this.interactionTileDist * this.dungeon.GetTileSize().x;
		}
	}

	private bool CanReceiveOrders()
	{
		return this.IsRecruited && this.IsUsable && !this.IsDismissing && this.HealthCpnt.IsAlive() && this.NetSyncElement.IsOwnedByLocalPlayer() && !this.dungeon.IsLevelOver;
	}

	private void OrderMove(Room targetRoom, Vector3 targetPosition, float approachDistance, MoveTargetReachedHandler onArrival)
	{
		this.targetRoom = targetRoom;
		this.onArrival = onArrival;
		// The AI may take over a move once in its room, but not an order with something to do on arrival (a door, a merchant...).
		this.AICpnt.AllowMoveInterruption(false, onArrival == null ? targetRoom : null);
		this.MoverCpnt.MoveToPosition(targetPosition, new MoveTargetReachedHandler(this.OnMoveTargetReached), true, approachDistance);
	}

	private void OnMoveTargetReached()
	{
		if (this.targetRoom != null && this.RoomElement.ParentRoom != this.targetRoom)
		{
			this.targetRoom.OnHeroEnter(this);
		}
		this.targetRoom = null;
		this.AICpnt.AllowMoveInterruption(true, null);
		if (!this.autoExplore)
		{
			this.AICpnt.IsActive = false;
			this.autoExplore = true;
		}
		MoveTargetReachedHandler arrival = this.onArrival;
		this.onArrival = null;
		if (arrival != null)
		{
			arrival();
		}
	}

	private void StopCurrentActions()
	{
		this.onArrival = null;
		this.targetCrystal = null;
		this.targetSpecialModule = null;
		this.CancelItemGathering();
		this.StopModuleInteraction();
		if (this.targetNPC != null)
		{
			this.targetNPC.CancelInteraction(this);
			this.EndNPCInteraction();
		}
		if (!this.HasCrystal && this.IsUsable && this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			this.AICpnt.IsActive = true;
		}
	}

	private void StopModuleInteraction()
	{
		if (this.OperatingModule != null)
		{
			this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_StopModuleOperating, new object[0]);
		}
		if (this.RepairingModule != null)
		{
			this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_StopModuleRepairing, new object[0]);
		}
	}

	private void CancelItemGathering()
	{
		if (this.targetItem != null)
		{
			this.targetItem = null;
			if (this.gatheringItem != null)
			{
				this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_DoCancelItemGathering, new object[0]);
			}
		}
	}

	private void OnDoorReached()
	{
		Door door = this.targetDoor;
		if (door == null || door.IsOpening)
		{
			return;
		}
		door.NetSyncElement.SendRPCToServer(typeof(Door), "RequestOpenByHeroOrMob", new object[]
		{
			this.UniqueID.GetCategory(),
			this.UniqueID.ID
		});
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_DisplayDoorOpening, new object[0]);
	}

	private void OnNPCReached()
	{
		if (this.targetNPC == null)
		{
			return;
		}
		this.IsInteracting = true;
		this.targetNPC.BeginInteraction(this);
	}

	private void OnSpecialModuleReached()
	{
		SpecialMajorModule specialModule = this.targetSpecialModule;
		this.targetSpecialModule = null;
		if (specialModule != null && specialModule.HealthCpnt.IsAlive())
		{
			specialModule.Interact(this);
		}
	}

	private void OnCrystalReached()
	{
		MajorModule crystal = this.targetCrystal;
		this.targetCrystal = null;
		if (crystal == null || crystal.IsBeingDestroyed)
		{
			return;
		}
		this.NetSyncElement.SendRPCToServer(UniqueIDRPC.Hero_RequestUnplugCrystal, new object[]
		{
			crystal.UniqueID.GetCategory(),
			crystal.UniqueID.ID
		});
	}

	private void OnCrystalSlotReached()
	{
		CrystalModuleSlot crystalSlot = this.targetCrystalSlot;
		this.targetCrystalSlot = null;
		if (crystalSlot == null || !this.HasCrystal)
		{
			return;
		}
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_DoPlugCrystal, new object[]
		{
			crystalSlot.UniqueID.GetCategory(),
			crystalSlot.UniqueID.ID
		});
	}

	private void OnItemReached()
	{
		if (this.targetItem == null || !this.targetItem.CanBeGathered)
		{
			this.targetItem = null;
			return;
		}
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_DoStartItemGathering, new object[]
		{
			this.targetItem.UniqueID.GetCategory(),
			this.targetItem.UniqueID.ID
		});
	}

	private IEnumerator GatherItem(Item item)
	{
		yield return new WaitForSeconds(this.itemGatheringDuration);
		if (this.gatheringItem == item && item != null && !item.IsAcquired)
		{
			this.gatheringItem = null;
			this.targetItem = null;
			item.Acquire(this);
			this.spriteAnim.Trigger(SpriteAnimationTrigger.OnGathered, true, true);
		}
	}

	private void SetHasCrystal(bool hasCrystal)
	{
		this.HasCrystal = hasCrystal;
		if (hasCrystal)
		{
			this.AddSimDescriptor(SimulationProperties.SimDescHeroHasCrystal, true);
		}
		else
		{
			this.RemoveSimDescriptor(SimulationProperties.SimDescHeroHasCrystal, true);
		}
		this.attackerCpnt.CanAttack = !hasCrystal;
		this.attackTargetCpnt.UpdateType(hasCrystal ? AITargetType.HeroWithCrystal : this.Config.AITargetType);
		if (this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			this.AICpnt.IsActive = !hasCrystal;
		}
		if (this.OnHasCrystalChanged != null)
		{
			this.OnHasCrystalChanged(hasCrystal);
		}
	}

	private void DoRecruit(bool registerRecruitment, bool newRecruit)
	{
		this.IsRecruited = true;
		if (newRecruit)
		{
			this.FloorRecruited = this.dungeon.Level;
		}
		this.RefreshOwnerLists();
		if (this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			this.AICpnt.Init("Hero", true);
			if (registerRecruitment)
			{
				this.dungeon.RegisterHeroRecruitment(this);
			}
		}
		if (this.RoomElement.ParentRoom != null)
		{
			this.RoomElement.ParentRoom.UpdateLightsOnHeroEnter();
		}
		if (Hero.OnHeroRecruited != null)
		{
			Hero.OnHeroRecruited();
		}
	}

	private void RefreshOwnerLists()
	{
		Hero.LocalPlayerActiveRecruitedHeroes.Remove(this);
		Hero.RemotePlayersActiveRecruitedHeroes.Remove(this);
		if (this.IsRecruited && !this.IsDismissing && this.HealthCpnt.IsAlive())
		{
			if (this.NetSyncElement.IsOwnedByLocalPlayer())
			{
				Hero.LocalPlayerActiveRecruitedHeroes.Add(this);
			}
			else
			{
				Hero.RemotePlayersActiveRecruitedHeroes.Add(this);
				Hero.SelectedHeroes.Remove(this);
			}
		}
		else
		{
			Hero.SelectedHeroes.Remove(this);
		}
		Hero.RefreshSelectionDisplay();
		if (Hero.OnLocalActiveHeroesChange != null)
		{
			Hero.OnLocalActiveHeroesChange();
		}
		this.gameEventManager.TriggerHeroListChangedEvent();
		this.gameEventManager.TriggerHeroSelectionEvent();
	}

	private void OnOwnerChanged()
	{
		if (this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			if (this.IsRecruited)
			{
				this.AICpnt.Init("Hero", true);
			}
		}
		else
		{
			this.AICpnt.IsActive = false;
		}
		if (this.TamedMob != null)
		{
			this.TamedMob.Tame(this, true);
		}
		this.RefreshOwnerLists();
	}

	private HeroLevelConfig GetLevelConfig(int level)
	{
		HeroLevelConfig levelConfig;
		if (!Databases.GetDatabase<HeroLevelConfig>(false).TryGetValue(this.GetLevelDescriptorName(level), out levelConfig))
		{
			return null;
		}
		if (levelConfig.Skills != null && !levelConfig.HasActiveSkills && !levelConfig.HasPassiveSkills)
		{
			foreach (SkillConfig skillConfig in this.GetSkillConfigs(levelConfig.Skills))
			{
				levelConfig.HasActiveSkills |= skillConfig.IsActive;
				levelConfig.HasPassiveSkills |= !skillConfig.IsActive;
			}
		}
		return levelConfig;
	}

	private List<SkillConfig> GetSkillConfigs(string[] skillNames)
	{
		List<SkillConfig> skillConfigs = new List<SkillConfig>();
		if (skillNames == null)
		{
			return skillConfigs;
		}
		IDatabase<SkillConfig> skillConfigDB = Databases.GetDatabase<SkillConfig>(false);
		foreach (string skillName in skillNames)
		{
			SkillConfig skillConfig = skillConfigDB.GetValue(skillName);
			if (skillConfig == null)
			{
				Diagnostics.LogError("{0} > unknown skill {1}", this.name, skillName);
				continue;
			}
			skillConfig.Init();
			skillConfigs.Add(skillConfig);
		}
		return skillConfigs;
	}

	private void AddLevelSkills(HeroLevelConfig levelConfig)
	{
		if (levelConfig != null && levelConfig.Skills != null)
		{
			this.levelSkillNames.AddRange(levelConfig.Skills);
		}
	}

	private void RefreshSkills()
	{
		List<string> skillNames = new List<string>(this.levelSkillNames);
		foreach (EquipmentSlot slot in this.EquipmentSlots)
		{
			if (slot.EquippedItem != null && slot.EquippedItem.ItemConfig.Skills != null)
			{
				skillNames.AddRange(slot.EquippedItem.ItemConfig.Skills);
			}
		}
		Dictionary<string, SkillConfig> bestByBaseName = new Dictionary<string, SkillConfig>();
		List<string> baseNames = new List<string>();
		foreach (SkillConfig skillConfig in this.GetSkillConfigs(skillNames.ToArray()))
		{
			SkillConfig best;
			if (!bestByBaseName.TryGetValue(skillConfig.BaseName, out best))
			{
				baseNames.Add(skillConfig.BaseName);
				bestByBaseName[skillConfig.BaseName] = skillConfig;
			}
			else if (skillConfig.Level > best.Level)
			{
				bestByBaseName[skillConfig.BaseName] = skillConfig;
			}
		}
		List<ActiveSkill> activeSkills = new List<ActiveSkill>();
		List<PassiveSkill> passiveSkills = new List<PassiveSkill>();
		foreach (string baseName in baseNames)
		{
			SkillConfig skillConfig = bestByBaseName[baseName];
			if (skillConfig.IsActive)
			{
				ActiveSkill activeSkill = this.FilteredActiveSkills.Find((ActiveSkill skill) => skill.Config.Name == skillConfig.Name) ?? new ActiveSkill(this, skillConfig);
				activeSkills.Add(activeSkill);
			}
			else
			{
				passiveSkills.Add(this.FilteredPassiveSkills.Find((PassiveSkill skill) => skill.Config.Name == skillConfig.Name) ?? new PassiveSkill(this, skillConfig));
			}
		}
		foreach (ActiveSkill skill in this.FilteredActiveSkills)
		{
			if (!activeSkills.Contains(skill))
			{
				skill.Deactivate();
			}
		}
		foreach (PassiveSkill skill in this.FilteredPassiveSkills)
		{
			if (!passiveSkills.Contains(skill) && skill.OwnerSimDesc != null)
			{
				this.RemoveSimDescriptor(skill.OwnerSimDesc, false);
			}
		}
		foreach (PassiveSkill skill in passiveSkills)
		{
			if (!this.FilteredPassiveSkills.Contains(skill) && skill.OwnerSimDesc != null)
			{
				this.AddSimDescriptor(skill.OwnerSimDesc, false);
			}
		}
		this.FilteredActiveSkills = activeSkills;
		this.FilteredPassiveSkills = passiveSkills;
		this.RefreshSim(true, false);
		if (this.OnSkillsChanged != null)
		{
			this.OnSkillsChanged();
		}
	}

	private void OnEquipmentChanged(EquipmentSlot sender, InventoryItem item, bool equip)
	{
		if (item.ItemConfig.Skills != null && item.ItemConfig.Skills.Length > 0)
		{
			this.RefreshSkills();
		}
	}

	private void OnDungeonTurnChanged()
	{
		foreach (ActiveSkill skill in this.FilteredActiveSkills)
		{
			skill.OnNewTurn(this.dungeon.Turn);
		}
		if (this.CurrentRespawnRoomCount > 0)
		{
			this.CurrentRespawnRoomCount--;
			if (this.CurrentRespawnRoomCount == 0)
			{
				this.Respawn();
			}
		}
	}

	private void OnTamedMobDeath(Mob mob)
	{
		mob.OnMobDeath -= new Mob.MobDeathHandler(this.OnTamedMobDeath);
		if (this.TamedMob == mob)
		{
			this.TamedMob = null;
			if (this.OnMobTamed != null)
			{
				this.OnMobTamed(mob, null);
			}
		}
	}

	private void ToggleVFX(ParticleSystem vfx, bool on)
	{
		if (vfx == null)
		{
			return;
		}
		if (on && !vfx.isPlaying)
		{
			vfx.Play(true);
		}
		else if (!on && vfx.isPlaying)
		{
			vfx.Stop(true);
		}
	}

	private void OnDeath(ulong attackerOwnerPlayerID)
	{
		this.StopCurrentActions();
		this.targetDoor = null;
		this.MoverCpnt.StopMove(false);
		bool wasActive = Hero.LocalPlayerActiveRecruitedHeroes.Contains(this) || Hero.RemotePlayersActiveRecruitedHeroes.Contains(this);
		if (wasActive)
		{
			Hero.DeadHeroes.Add(this);
			Hero.RecentlyDeceasedHeroes.Add(this);
		}
		if (this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			List<InventoryItemData> lootItems = new List<InventoryItemData>();
			foreach (EquipmentSlot slot in this.EquipmentSlots)
			{
				if (slot.EquippedItem != null && !slot.EquippedItem.ItemConfig.DestroyOnDeath)
				{
					lootItems.Add(new InventoryItemData(slot.EquippedItem.ItemConfig.Name, (slot.EquippedItem.RarityCfg != null) ? slot.EquippedItem.RarityCfg.Name : null, this.NetSyncElement.OwnerPlayerID, false));
				}
			}
			if (lootItems.Count > 0)
			{
				this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_InstantiateDeadHeroItem, new object[]
				{
					lootItems.ToArray()
				});
			}
			if (this.IsRecruited)
			{
				this.dungeon.RegisterHeroDeath(this);
			}
		}
		if (this.HasCrystal)
		{
			this.SetHasCrystal(false);
			if (this.NetSyncElement.IsOwnedByLocalPlayer())
			{
				this.dungeon.LevelOver(false);
			}
		}
		this.RefreshOwnerLists();
		this.RoomElement.ParentRoom.OnHeroExit(this);
		this.spriteAnim.ResetAllTriggers();
		this.spriteAnim.Trigger(SpriteAnimationTrigger.OnDeath, true, true);
		this.dungeon.UpdateGamePhase();
		if (wasActive && Hero.OnActiveHeroDeath != null)
		{
			Hero.OnActiveHeroDeath();
		}
	}

	private void OnLeftClickDown(ClickDownInfo clickInfo)
	{
		if (!this.IsRecruited || !this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			return;
		}
		this.Select(true, true, true);
		Services.GetService<IInputService>().StopClickEventPropagation();
	}

	private void OnRightClickDown(ClickDownInfo clickInfo)
	{
		if (Hero.SelectedHeroes.Count == 0)
		{
			return;
		}
		foreach (Hero hero in Hero.SelectedHeroes.ToArray())
		{
			if (this.IsRecruited)
			{
				hero.MoveToHero(this);
			}
			else
			{
				hero.MoveToRoomInteractibleElement(this.RoomElement.ParentRoom);
			}
		}
		Services.GetService<IInputService>().StopClickEventPropagation();
	}

	private void OnDestroy()
	{
		Hero.SelectedHeroes.Remove(this);
		Hero.LocalPlayerActiveRecruitedHeroes.Remove(this);
		Hero.RemotePlayersActiveRecruitedHeroes.Remove(this);
		if (this.gameEventManager != null)
		{
			this.gameEventManager.OnDungeonTurnChanged -= new DungeonTurnChangedEventHandler(this.OnDungeonTurnChanged);
		}
		if (this.gameNetManager != null)
		{
			this.gameNetManager.ClearCachedAITargets(this);
		}
	}

	private void RPC_DoLevelUp(bool playFeedback)
	{
		HeroLevelConfig levelConfig = this.GetNextLevelConfig();
		if (levelConfig == null)
		{
			Diagnostics.LogError("{0} > no config for level {1}", this.name, this.Level + 1);
			return;
		}
		base.ApplyLevelUp();
		this.AddLevelSkills(levelConfig);
		this.RefreshSkills();
		if (playFeedback)
		{
			if (this.levelUpSpriteAnim != null)
			{
				this.levelUpSpriteAnim.Trigger(SpriteAnimationTrigger.OnLevelUp, true, true);
			}
			this.HealthCpnt.HealthBar.UpdateHealthBarHeight();
		}
	}

	private void RPC_RequestRecruit(ulong recruiterPlayerID, bool playFeedback)
	{
		if (!this.gameNetManager.IsServerOrSinglePlayer())
		{
			Diagnostics.LogError(this.name + " > Hero.RPC_RequestRecruit should only be called on server side!");
			return;
		}
		if (this.IsRecruited)
		{
			return;
		}
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_DoRecruit, new object[]
		{
			recruiterPlayerID,
			playFeedback
		});
	}

	private void RPC_DoRecruit(ulong recruiterPlayerID, bool playFeedback)
	{
		if (this.IsRecruited)
		{
			return;
		}
		if (this.NetSyncElement.OwnerPlayerID != recruiterPlayerID)
		{
			this.NetSyncElement.ChangeOwner(recruiterPlayerID);
		}
		this.DoRecruit(true, true);
		if (playFeedback)
		{
			this.spriteAnim.Trigger(SpriteAnimationTrigger.OnSalute, true, true);
		}
	}

	private void RPC_DoDismiss()
	{
		this.IsDismissing = true;
		this.StopCurrentActions();
		this.RefreshOwnerLists();
		this.RoomElement.ParentRoom.OnHeroExit(this);
		this.dungeon.UpdateGamePhase();
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void RPC_GiveToPlayer(ulong playerID)
	{
		this.NetSyncElement.ChangeOwner(playerID);
	}

	private void RPC_StartModuleOperating(StaticString moduleCategory, int moduleID)
	{
		MajorModule module = UniqueIDManager.Get(moduleCategory, moduleID) as MajorModule;
		if (module == null)
		{
			return;
		}
		this.OperatingModule = module;
		this.PreviousOperatedModule = module;
		module.Operate(this);
		this.spriteAnim.Trigger(this.HasOperatingBonus ? SpriteAnimationTrigger.OnOperateBonus : SpriteAnimationTrigger.OnOperate, true, true);
	}

	private void RPC_StopModuleOperating()
	{
		if (this.OperatingModule != null)
		{
			((MajorModule)this.OperatingModule).StopOperating(this);
			this.OperatingModule = null;
			this.spriteAnim.Trigger(SpriteAnimationTrigger.OnIdle, true, true);
		}
	}

	private void RPC_StartModuleRepairing(StaticString moduleCategory, int moduleID)
	{
		Module module = UniqueIDManager.Get(moduleCategory, moduleID) as Module;
		if (module == null)
		{
			return;
		}
		this.RepairingModule = module;
		module.Repair(this);
		this.spriteAnim.Trigger(SpriteAnimationTrigger.OnRepair, true, true);
	}

	private void RPC_StopModuleRepairing()
	{
		if (this.RepairingModule != null)
		{
			this.RepairingModule.StopRepairing(this);
			this.RepairingModule = null;
			this.spriteAnim.Trigger(SpriteAnimationTrigger.OnIdle, true, true);
		}
	}

	private void RPC_DoStartItemGathering(StaticString itemCategory, int itemID)
	{
		Item item = UniqueIDManager.Get(itemCategory, itemID) as Item;
		if (item == null || !item.CanBeGathered)
		{
			return;
		}
		this.gatheringItem = item;
		item.StartGathering(this);
		this.spriteAnim.Trigger(SpriteAnimationTrigger.OnGatheringStart, true, true);
		base.StartCoroutine(this.GatherItem(item));
	}

	private void RPC_DoCancelItemGathering()
	{
		if (this.gatheringItem != null)
		{
			this.gatheringItem.StopGathering();
			this.gatheringItem = null;
			this.spriteAnim.Trigger(SpriteAnimationTrigger.OnGatheringStop, true, true);
		}
	}

	private void RPC_DisplayDoorOpening()
	{
		this.isDisplayingDoorOpening = true;
		this.spriteAnim.Trigger(SpriteAnimationTrigger.OnInteractionStart, true, true);
	}

	private void RPC_DisplayDoorOpeningStop()
	{
		this.isDisplayingDoorOpening = false;
		this.spriteAnim.Trigger(SpriteAnimationTrigger.OnInteractionEnd, true, true);
	}

	private void RPC_RequestUnplugCrystal(StaticString crystalCategory, int crystalID)
	{
		if (!this.gameNetManager.IsServerOrSinglePlayer())
		{
			Diagnostics.LogError(this.name + " > Hero.RPC_RequestUnplugCrystal should only be called on server side!");
			return;
		}
		MajorModule crystal = UniqueIDManager.Get(crystalCategory, crystalID) as MajorModule;
		if (crystal == null || crystal.IsBeingDestroyed || this.dungeon.CurrentCrystalState != CrystalState.Plugged)
		{
			return;
		}
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_DoUnplugCrystal, new object[]
		{
			crystalCategory,
			crystalID
		});
	}

	private void RPC_DoUnplugCrystal(StaticString crystalCategory, int crystalID)
	{
		MajorModule crystal = UniqueIDManager.Get(crystalCategory, crystalID) as MajorModule;
		if (crystal == null)
		{
			return;
		}
		crystal.RemoveCrystal();
		this.SetHasCrystal(true);
		this.dungeon.OnCrystalUnplugged(true);
	}

	private void RPC_DoPlugCrystal(StaticString slotCategory, int slotID)
	{
		CrystalModuleSlot crystalSlot = UniqueIDManager.Get(slotCategory, slotID) as CrystalModuleSlot;
		if (crystalSlot != null)
		{
			crystalSlot.CloseSlot();
		}
		this.SetHasCrystal(false);
		this.dungeon.OnCrystalPlugged();
	}

	private void RPC_EquipItemOnSlot(StaticString itemCategory, int itemID, int slotIndex, bool removeFromInventory, bool checkItemInventory)
	{
		InventoryItem item = InventoryItem.GetItem(itemCategory, itemID);
		if (item != null)
		{
			this.EquipmentSlots[slotIndex].DoEquipItem(item, removeFromInventory, false, checkItemInventory);
		}
	}

	private void RPC_UnequipItemFromSlot(int slotIndex, bool checkConfig)
	{
		this.EquipmentSlots[slotIndex].DoUnequipItem(checkConfig);
	}

	private void RPC_RequestEquipItemFromEquipmentSlot(StaticString itemCategory, int itemID, int slotIndex, bool removeFromInventory, bool netSync, bool checkItemInventory)
	{
		InventoryItem item = InventoryItem.GetItem(itemCategory, itemID);
		if (item != null)
		{
			this.EquipmentSlots[slotIndex].RequestEquipItem(item, removeFromInventory, netSync, checkItemInventory);
		}
	}

	private void RPC_RequestBuyItemFromEquipmentSlot(StaticString itemCategory, int itemID, int slotIndex, ulong buyerPlayerID)
	{
		InventoryItem item = InventoryItem.GetItem(itemCategory, itemID);
		if (item != null && this.dungeon.RequestBuyItem(item))
		{
			this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Hero_DoBuyItemFromEquipmentSlot, new object[]
			{
				itemCategory,
				itemID,
				slotIndex,
				buyerPlayerID
			});
		}
	}

	private void RPC_DoBuyItemFromEquipmentSlot(StaticString itemCategory, int itemID, int slotIndex, ulong buyerPlayerID)
	{
		InventoryItem item = InventoryItem.GetItem(itemCategory, itemID);
		if (item == null)
		{
			return;
		}
		NPCMerchant merchant = (item.CurrentInventory != null) ? (item.CurrentInventory.ParentSimMB as NPCMerchant) : null;
		bool isBuyer = buyerPlayerID == this.gameNetManager.GetLocalPlayerID();
		if (isBuyer && merchant != null && !this.gameNetManager.IsMultiplayerSession() && !Player.LocalPlayer.ConsumeFIDS(item.GetCostForCurrency(merchant.CurrencyCfg.Currency), merchant.CurrencyCfg.Currency))
		{
			Diagnostics.LogError("Hero.RPC_DoBuyItemFromEquipmentSlot: not enough resources!");
			return;
		}
		item.MoveToInventory(this.dungeon.GetBestAvailableInventoryForPlayer(buyerPlayerID), false);
		item.OwnerPlayerID = buyerPlayerID;
		if (isBuyer)
		{
			this.EquipmentSlots[slotIndex].DoBuyCurrentItem(item);
		}
	}

	private void RPC_InstantiateDeadHeroItem(InventoryItemData[] items)
	{
		GameObject chestObject = (GameObject)UnityEngine.Object.Instantiate(this.dungeon.GetItemPrefab(ItemType.Chest), base.transform.position, Quaternion.identity);
		this.dungeon.AddDynamicElementForScaling(chestObject.transform, null);
		chestObject.GetComponent<ItemHero>().InitForDeadHeroLoot(this.NetSyncElement.OwnerPlayerID, items, this.RoomElement.ParentRoom);
	}

	private static List<Hero> selectedHeroes = new List<Hero>();

	private static List<Hero> localPlayerActiveRecruitedHeroes = new List<Hero>();

	private static List<Hero> remotePlayersActiveRecruitedHeroes = new List<Hero>();

	private static List<Hero> deadHeroes = new List<Hero>();

	private static List<Hero> recentlyDeceasedHeroes = new List<Hero>();

	[SerializeField]
	private Renderer selectorRenderer = null;

	[SerializeField]
	private ParticleSystem supportHealingVFX = null;

	[SerializeField]
	private ParticleSystem supportBoosterVFX = null;

	[SerializeField]
	private ParticleSystem supportSonarVFX = null;

	[SerializeField]
	private float itemGatheringDuration = 1f;

	[SerializeField]
	private float interactionTileDist = 1f;

	private Dungeon dungeon;

	private IGameEventService gameEventManager;

	private MovableAITarget attackTargetCpnt;

	private List<string> levelSkillNames = new List<string>();

	private List<Mob> attackingMobs = new List<Mob>();

	private Room targetRoom;

	private MoveTargetReachedHandler onArrival;

	private bool autoExplore = true;

	private Door targetDoor;

	private bool isDisplayingDoorOpening;

	private NPCMerchant targetNPC;

	private SpecialMajorModule targetSpecialModule;

	private MajorModule targetCrystal;

	private CrystalModuleSlot targetCrystalSlot;

	private Item targetItem;

	private Item gatheringItem;

	public delegate void HeroRecruitedEventHandler();
}
