/*
 * Base Unity component for a buildable, levelled module that sits in a room slot and ties its
 * power, effects, health and AI to that room. Awake caches sibling components and hooks health
 * events, and Init must run afterwards. Init either starts a timed build, which BuildingUpdate
 * advances, or completes it at once. Build completion and level changes are broadcast as RPCs.
 * Each peer then runs RPC_DoOnBuildComplete and DoUpdateLevelToBP itself. A static registry keyed
 * by config name holds the locally owned modules that have finished building, so
 * UpdateBPModulesLevel can push a blueprint upgrade to all of them.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public abstract class Module : SimMonoBehaviour
{
	protected Module()
	{
	}

	public ModuleConfig Config { get; protected set; }

	public BluePrintConfig BPConfig { get; protected set; }

	public bool IsPowered { get; protected set; }

	public float RepairingDist
	{
		get
		{
			return this.repairingDist;
		}
	}

	public Health HealthCpnt { get; protected set; }

	public bool IsBuilding { get; protected set; }

	/// <summary>
	/// False whenever the GameObject has no Attacker component; otherwise it mirrors the attacker's
	/// flag, which Power sets.
	/// </summary>
	public bool CanAttack
	{
		get
		{
			return this.attackerCpnt != null && this.attackerCpnt.CanAttack;
		}
	}

	public ModuleSlot Slot { get; protected set; }

	public int Level { get; protected set; }

	public RoomElement RoomElement { get; protected set; }

	public UniqueIDNetSyncElement NetSyncElement { get; private set; }

	/// <summary>
	/// Does nothing if no registered module uses this blueprint's module name. The registry holds
	/// only modules the local player owns and that finished building, so each call sends one RPC
	/// per such module.
	/// </summary>
	public static void UpdateBPModulesLevel(BluePrintConfig bpConfig)
	{
		if (!Module.ownedActiveModulesByName.ContainsKey(bpConfig.ModuleName))
		{
			return;
		}
		foreach (Module module in Module.ownedActiveModulesByName[bpConfig.ModuleName])
		{
			module.UpdateLevelToBP(bpConfig, true);
		}
	}

	/// <summary>
	/// Ignored while building; RPC_DoOnBuildComplete clears IsBuilding before it calls this. A
	/// room-powering module switched on auto-powers its parent room if the room is not already
	/// auto-powered. IsPowered is updated last, whichever branch ran.
	/// </summary>
	public virtual void Power(bool on)
	{
		if (this.IsBuilding)
		{
			return;
		}
		if (on && this.Config.PowersRoom && !this.RoomElement.ParentRoom.IsAutoPowered)
		{
			this.RoomElement.ParentRoom.DoAutoPower(true, false, this.NetSyncElement.OwnerPlayerID, true);
		}
		if (this.attackerCpnt != null)
		{
			this.attackerCpnt.CanAttack = on;
		}
		if (this.Config.NeedRoomPower)
		{
			this.ActivateVFXAndLights(on);
			// A null or empty descriptor name turns off descriptor handling. The flag stops a
			// second unpowered descriptor being stacked, which only logs a warning. Powering on
			// removes the descriptor and clears the flag whatever its state.
			if (!string.IsNullOrEmpty(this.unpowerSimDescName))
			{
				if (on)
				{
					this.RemoveSimDescriptor(this.unpowerSimDescName, true);
					this.unpoweredDescriptorApplied = false;
				}
				else if (!this.unpoweredDescriptorApplied)
				{
					this.AddSimDescriptor(this.unpowerSimDescName, true);
					this.unpoweredDescriptorApplied = true;
				}
				else
				{
					Diagnostics.LogWarning("Trying to apply '{0}' multiple time to {1}", new object[]
					{
						this.unpowerSimDescName,
						base.name
					});
				}
			}
		}
		else if (this.forceVFX)
		{
			// Modules that need no room power touch their effects here only when forceVFX is set.
			this.ActivateVFXAndLights(on);
		}
		this.IsPowered = on;
	}

	/// <summary>
	/// Needs the components cached by Awake. Example: buildDuration 10 and max health 200 give
	/// buildHealingRate 20 per second of build time. Non-owning peers set IsBuilding but keep no
	/// build timer, so they leave the building state only through the completion RPC.
	/// </summary>
	public virtual void Init(ulong ownerPlayerID, BluePrintConfig bpConfig, Room parentRoom, ModuleSlot slot, float buildDuration, bool playAppearanceAnimations = true, bool instantBuild = false, bool restoration = false, bool checkOwnershipForBuildComplete = true)
	{
		this.dungeon = SingletonManager.Get<Dungeon>(true);
		this.NetSyncElement.SetOwner(ownerPlayerID);
		this.NetSyncElement.OnOwnerChanged += this.OnOwnerChanged;
		this.Level = 1;
		this.BPConfig = bpConfig;
		this.Config = this.BPConfig.GetModuleConfig();
		this.playAppearanceAnimations = playAppearanceAnimations;
		// Prefixes the existing GameObject name, so calling Init twice would add the prefix twice.
		base.name = this.Config.Name + "_" + base.name;
		this.RoomElement.SetParentRoom(parentRoom);
		this.Slot = slot;
		if (this.Slot != null)
		{
			this.Slot.PlugModule(this);
		}
		this.InitAnims();
		// Must follow the Config and Level assignments, since the effect path is built from both.
		this.SetVFXAndLights(null);
		if (this.playAppearanceAnimations)
		{
			if (this.buildingSpriteAnim != null)
			{
				this.buildingSpriteAnim.Play(true);
			}
		}
		else
		{
			// Without appearance animations the base and face animations start at once and the
			// building animation never plays.
			this.baseSpriteAnim.Play(true);
			this.faceSpriteAnim.Play(true);
		}
		SimulationDescriptor dbdescriptorByName = SimMonoBehaviour.GetDBDescriptorByName(this.Config.Name);
		if (dbdescriptorByName == null)
		{
			Diagnostics.LogError("Unable to find \"" + this.Config.Name + "\" module simulation descriptor", new object[0]);
		}
		else
		{
			this.AddSimDescriptor(dbdescriptorByName, true);
		}
		// Modules needing room power join the room's simulation only when RPC_DoOnBuildComplete
		// runs.
		if (!this.Config.NeedRoomPower)
		{
			this.RoomElement.ParentRoom.AddSimChild(this, true);
		}
		if (this.attackerCpnt != null)
		{
			this.attackerCpnt.Init(this.Config.AttackType);
		}
		if (this.aiCpnt != null && this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			this.aiCpnt.Init(this.Config.Name, false);
		}
		if (!instantBuild && buildDuration > 0f)
		{
			this.IsBuilding = true;
			if (this.NetSyncElement.IsOwnedByLocalPlayer())
			{
				// Only the owner drives the build. Health starts at a token 0.001, and
				// BuildingUpdate adds buildHealingRate per second until remainingBuildDuration
				// runs out, which lands near max health.
				this.HealthCpnt.AddHealth(0.001f, 0UL, true, false, true);
				this.remainingBuildDuration = buildDuration;
				this.buildHealingRate = this.HealthCpnt.GetMaxHealth() / buildDuration;
			}
		}
		else
		{
			this.HealthCpnt.InitHealth(false);
			// Passing checkOwnershipForBuildComplete as false lets a non-owner trigger the
			// completion broadcast.
			if (!checkOwnershipForBuildComplete || this.NetSyncElement.IsOwnedByLocalPlayer())
			{
				this.OnBuildComplete(instantBuild);
			}
		}
		this.HealthCpnt.OnHealthChanged += this.OnHealthChanged;
		if (this.moduleSelectable != null)
		{
			this.moduleSelectable.Register(SelectionCategory.Module, parentRoom.UniqueID.ID);
		}
		// Special modules are not reported to analytics.
		if (this.BPConfig != null && this.BPConfig.ModuleCategory != ModuleCategory.SpecialModule)
		{
			GoogleAnalyticsManager googleAnalyticsManager = SingletonManager.Get<GoogleAnalyticsManager>(true);
			if (googleAnalyticsManager != null)
			{
				googleAnalyticsManager.RegisterBuiltModule(this.Config.Name);
			}
		}
	}

	/// <summary>
	/// A new local owner restarts the AI with the second Init argument true. A change to a remote
	/// owner only deactivates the AI.
	/// </summary>
	private void OnOwnerChanged()
	{
		if (this.aiCpnt != null)
		{
			if (this.NetSyncElement.IsOwnedByLocalPlayer())
			{
				this.aiCpnt.Init(this.Config.Name, true);
			}
			else
			{
				this.aiCpnt.IsActive = false;
			}
		}
	}

	public string GetSimDescriptorName()
	{
		return this.Config.Name;
	}

	/// <summary>
	/// The teardown itself is in OnDeath, which Awake attaches to HealthCpnt.OnDeath.
	/// </summary>
	public virtual void DoRemove(bool checkOwnership = true)
	{
		this.HealthCpnt.Kill(checkOwnership);
		if (this.baseSpriteAnim != null)
		{
			this.baseSpriteAnim.Stop(true);
		}
	}

	private void RPC_DoRemove(bool checkOwnership = true)
	{
		this.DoRemove(checkOwnership);
	}

	/// <summary>
	/// Stores the repairer, then copies its RepairWit into this module's ReparatorWit and refreshes
	/// the simulation.
	/// </summary>
	public void Repair(SimMonoBehaviour reparatorSimMB)
	{
		this.reparatorSimMB = reparatorSimMB;
		this.UpdateReparatorWit(this.reparatorSimMB);
	}

	public void UpdateReparatorWit(SimMonoBehaviour reparatorSimMB)
	{
		// Only the stored repairer may update the value; any other caller is logged as an error
		// and ignored.
		if (reparatorSimMB != this.reparatorSimMB)
		{
			Diagnostics.LogError(base.name + " > UpdateReparatorWit: " + reparatorSimMB + " is not current reparator (" + this.reparatorSimMB + ")", new object[0]);
			return;
		}
		this.SetSimPropertyBaseValue(SimulationProperties.ReparatorWit, this.reparatorSimMB.GetSimPropertyValue(SimulationProperties.RepairWit), false);
		this.RefreshSim(false, false);
	}

	public void StopRepairing(SimMonoBehaviour reparatorSimMB)
	{
		// A mismatched caller only warns and leaves the current repairer in place. The matching
		// caller clears it and zeroes ReparatorWit.
		if (reparatorSimMB != this.reparatorSimMB)
		{
			Diagnostics.LogWarning(base.name + " > StopRepairing: " + reparatorSimMB + " is not current reparator (" + this.reparatorSimMB + ") -> repair/operate switch?", new object[0]);
			return;
		}
		this.reparatorSimMB = null;
		this.SetSimPropertyBaseValue(SimulationProperties.ReparatorWit, 0f, false);
		this.RefreshSim(false, false);
	}

	public void UpdateLevelToBP(BluePrintConfig bpConfig, bool playerLevelUpVFX = true)
	{
		// Sends the blueprint's name rather than the object; RPC_DoUpdateLevelToBP turns the name
		// back into a config through the database.
		this.NetSyncElement.SendRPCToAll(base.GetType(), "DoUpdateLevelToBP", new object[]
		{
			bpConfig.Name,
			playerLevelUpVFX
		});
	}

	protected void RPC_DoUpdateLevelToBP(StaticString bpConfigName, bool playerLevelUpVFX)
	{
		BluePrintConfig bpConfig = Databases.GetDatabase<BluePrintConfig>(false).GetValue(bpConfigName);
		this.DoUpdateLevelToBP(bpConfig, playerLevelUpVFX);
	}

	public virtual void DoUpdateLevelToBP(BluePrintConfig bpConfig, bool playerLevelUpVFX = true)
	{
		// Keeps the health ratio across the level change and restores it on the owner afterwards.
		// Ratios of 0.99 or more snap to 1, so a nearly full module stays full.
		float healthRatio = this.HealthCpnt.GetHealthRatio();
		if (healthRatio >= 0.99f)
		{
			healthRatio = 1f;
		}
		// Raises the level one step at a time and adds each step's descriptor, e.g. going from 1
		// to 3 adds "<Name>_LVL2" and then "<Name>_LVL3". It stops at the first missing
		// descriptor. It never lowers the level, yet BPConfig is replaced either way.
		while (this.Level < bpConfig.ModuleLevel)
		{
			this.Level++;
			SimulationDescriptor levelSimDesc = this.GetLevelSimDesc(this.Level);
			if (levelSimDesc != null)
			{
				this.AddSimDescriptor(levelSimDesc, true);
			}
			else
			{
				Diagnostics.LogError(base.name + " > UpdateLevelToBP(" + bpConfig.Name + "): Unable to get sim descriptor for level " + this.Level, new object[0]);
				break;
			}
		}
		this.BPConfig = bpConfig;
		if (this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			this.HealthCpnt.SetHealthRatio(healthRatio, true, false, false);
		}
		this.HealthCpnt.HealthBar.UpdateHealthBarHeight();
		// Category default clips for the level are applied first, then clips from the module's own
		// folder for the same level.
		this.faceSpriteAnim.OverrideClipsFromPath(string.Concat(new object[]
		{
			"SpriteAnimations/Modules/Default_",
			this.BPConfig.ModuleCategory,
			"/LVL",
			this.Level
		}), false);
		this.faceSpriteAnim.OverrideClipsFromPath(string.Concat(new object[]
		{
			"SpriteAnimations/Modules/",
			this.GetConfigName(),
			"/LVL",
			this.Level
		}), false);
		// Modules with a special base stop the slot's animation instead of re-skinning their own
		// base.
		if (this.Config.HasSpecialBase)
		{
			this.Slot.SpriteAnim.Stop(true);
		}
		else
		{
			this.baseSpriteAnim.OverrideClipsFromPath(string.Concat(new object[]
			{
				"SpriteAnimations/Modules/Default_",
				this.BPConfig.ModuleCategory,
				"/LVL",
				this.Level
			}), false);
			this.baseSpriteAnim.OverrideClipsFromPath(string.Concat(new object[]
			{
				"SpriteAnimations/Modules/",
				this.GetConfigName(),
				"/LVL",
				this.Level
			}), false);
		}
		this.SetVFXAndLights(null);
		this.UpdateAttackerLevel();
		if (playerLevelUpVFX && this.levelUpVFX != null)
		{
			this.levelUpVFX.Play();
		}
	}

	public virtual GameObject InstantiatePfb(GameObject pfb)
	{
		// The instance is taken from the pool and parented to this module's transform at its
		// position and rotation.
		GameObject result = this.goPoolManager.Instantiate(pfb, this.tfm.position, this.tfm.rotation, this.tfm);
		return result;
	}

	public void ApplyEMP(bool emp)
	{
		// An EMP always cuts power. Clearing it repowers the module only if the parent room is
		// powered; otherwise the module stays unpowered.
		if (emp || this.RoomElement.ParentRoom.IsPowered)
		{
			this.Power(!emp);
		}
		if (this.iconSpriteAnim != null)
		{
			if (emp)
			{
				this.iconSpriteAnim.Play(true);
				this.audioEmitter.PlayEvent("Master/Events/EMP_Module", new object[0]);
			}
			else
			{
				this.iconSpriteAnim.Stop(true);
			}
		}
	}

	protected virtual void SetVFXAndLights(string vfxNameSuffix = null)
	{
		// The previous effect is recycled before loading
		// "VFX/Modules/<Config.Name>/LVL<Level><suffix>". For example, Level 2 with no suffix
		// loads ".../LVL2". A missing prefab is only logged.
		if (this.moduleVFX != null)
		{
			this.goPoolManager.Recycle(this.moduleVFX.gameObject);
		}
		string vfxName = "LVL" + this.Level;
		if (vfxNameSuffix != null)
		{
			vfxName += vfxNameSuffix;
		}
		string vfxPath = "VFX/Modules/" + this.Config.Name + "/" + vfxName;
		GameObject vfxPfb = (GameObject)Resources.Load(vfxPath, typeof(GameObject));
		if (vfxPfb != null)
		{
			GameObject vfxInstance = this.InstantiatePfb(vfxPfb);
			this.moduleVFX = vfxInstance.GetComponent<ParticleSystem>();
			this.vfxLights = this.moduleVFX.GetComponentsInChildren<Light>();
		}
		else
		{
			Diagnostics.Log(string.Concat(new string[]
			{
				"No VFX found for ",
				vfxName,
				" (path=",
				vfxPath,
				")"
			}), new object[0]);
		}
		MinorModuleAttacker minorModuleAttacker = this.attackerCpnt as MinorModuleAttacker;
		if (minorModuleAttacker != null)
		{
			minorModuleAttacker.UpdateOverheatingVFX(this.Level);
		}
		// Effects run if the module needs no room power, if forceVFX is set, or if the room is
		// powered and not under EMP.
		this.ActivateVFXAndLights(!this.Config.NeedRoomPower || this.forceVFX || (this.RoomElement.ParentRoom.IsPowered && !this.RoomElement.ParentRoom.SuffersEMP));
	}

	protected virtual void InitAnims()
	{
		// Same two-layer clip loading as DoUpdateLevelToBP, fixed to level 1.
		this.baseSpriteAnim.OverrideClipsFromPath("SpriteAnimations/Modules/Default_" + this.BPConfig.ModuleCategory + "/LVL1", false);
		this.baseSpriteAnim.OverrideClipsFromPath("SpriteAnimations/Modules/" + this.GetConfigName() + "/LVL1", false);
		this.faceSpriteAnim.OverrideClipsFromPath("SpriteAnimations/Modules/Default_" + this.BPConfig.ModuleCategory + "/LVL1", false);
		this.faceSpriteAnim.OverrideClipsFromPath("SpriteAnimations/Modules/" + this.GetConfigName() + "/LVL1", false);
		if (this.iconSpriteAnim != null)
		{
			this.iconSpriteAnim.Stop(true);
		}
	}

	/// <summary>
	/// Health event handlers are attached here once, so they are in place before Init or DoRemove
	/// can run.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.tfm = base.GetComponent<Transform>();
		this.attackerCpnt = base.GetComponent<Attacker>();
		this.aiCpnt = base.GetComponent<ModuleAI>();
		this.HealthCpnt = base.GetComponent<Health>();
		this.audioEmitter = base.GetComponent<AudioEmitter>();
		this.RoomElement = base.GetComponent<RoomElement>();
		this.NetSyncElement = base.GetComponent<UniqueIDNetSyncElement>();
		this.moduleSelectable = base.GetComponent<ModuleSelectable>();
		this.gameEventManager = Services.GetService<IGameEventService>();
		this.gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
		this.goPoolManager = SingletonManager.Get<GameObjectPoolManager>(true);
		this.HealthCpnt.OnDeath += this.OnDeath;
		this.HealthCpnt.OnDanger += this.OnDanger;
	}

	/// <summary>
	/// Tears the module down and asks the slot to show its destroyed image. Unregistering is
	/// limited to built, locally owned modules, the same conditions under which
	/// RPC_DoOnBuildComplete registered it. Unity's Object.Destroy takes effect at the end of the
	/// frame, so the pooled effect below is still recycled.
	/// </summary>
	protected virtual void OnDeath(ulong attackerOwnerPlayerID)
	{
		if (this.buildingSpriteAnim != null)
		{
			this.buildingSpriteAnim.Stop(true);
		}
		this.faceSpriteAnim.ResetAllTriggers();
		this.faceSpriteAnim.Stop(true);
		if (this.Config.HasSpecialBase)
		{
			this.Slot.SpriteAnim.Play(true);
			this.baseSpriteAnim.Stop(true);
		}
		else
		{
			this.baseSpriteAnim.ResetAllTriggers();
			this.baseSpriteAnim.Stop(true);
		}
		this.Slot.DisplayDestroyedModule(this.BPConfig.ModuleCategory, this.GetConfigName(), this.Level);
		this.ActivateVFXAndLights(false);
		this.RoomElement.ParentRoom.RemoveSimChild(this, true);
		if (!this.IsBuilding && this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			Module.UnregisterOwnedActiveModule(this);
		}
		if (this.destructionVFX != null)
		{
			this.destructionVFX.Play();
		}
		if (this.iconSpriteAnim != null)
		{
			this.iconSpriteAnim.Stop(true);
		}
		if (this.dangerIcon != null)
		{
			this.dangerIcon.Hide();
		}
		if (this.Config.PowersRoom)
		{
			// A room-powering module turns the room's auto power off when it dies.
			this.RoomElement.ParentRoom.DoAutoPower(false, false, 0UL, true);
		}
		if (this.moduleSelectable != null)
		{
			this.moduleSelectable.Unregister();
		}
		this.Slot.UnplugModule();
		UnityEngine.Object.Destroy(base.gameObject);
		if (this.moduleVFX != null)
		{
			this.goPoolManager.Recycle(this.moduleVFX.gameObject);
		}
	}

	protected virtual void OnDanger()
	{
		// The marker is kept so OnDeath can hide it.
		this.dangerIcon = this.RoomElement.ParentRoom.DisplayOffscreenMarker(this.moduleDangerIconData);
	}

	public void OnBuildComplete(bool instantBuild = false)
	{
		// Every peer, this one included, runs the completion through the broadcast RPC.
		this.NetSyncElement.SendRPCToAll(base.GetType(), "DoOnBuildComplete", new object[]
		{
			instantBuild
		});
	}

	protected virtual void RPC_DoOnBuildComplete(bool instantBuild = false)
	{
		this.IsBuilding = false;
		MajorModule majorModule = base.GetComponent<MajorModule>();
		bool isCrystal = majorModule != null && majorModule.IsCrystal;
		// Crystals and modules with zero max health skip the check for a module destroyed during
		// building.
		if (!isCrystal && !this.HealthCpnt.IsAlive() && this.HealthCpnt.GetMaxHealth() > 0f)
		{
			Diagnostics.LogError("Module building completed but module has been destroyed during building!", new object[0]);
			return;
		}
		this.RoomElement.ParentRoom.AddSimChild(this, true);
		if (this.aiCpnt != null && this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			this.aiCpnt.StartAI();
		}
		if (this.repairTargetCpnt != null)
		{
			this.repairTargetCpnt.SetActive(this.HealthCpnt.IsAlive() && !this.HealthCpnt.IsFullLive());
		}
		// A room under EMP gets the EMP treatment instead of the room's power state.
		if (this.RoomElement.ParentRoom.SuffersEMP)
		{
			this.ApplyEMP(true);
		}
		else
		{
			this.Power(this.RoomElement.ParentRoom.IsPowered);
			if (this.Config.PowersRoom)
			{
				this.RoomElement.ParentRoom.DoAutoPower(true, false, this.NetSyncElement.OwnerPlayerID, true);
			}
		}
		if (this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			Module.RegisterOwnedActiveModule(this);
		}
		BluePrintConfig bluePrintConfig = this.BPConfig;
		if (this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			// The owner looks up the blueprint currently unlocked for this module. If that
			// blueprint is at level 3 and the module at 1, DoUpdateLevelToBP catches it up without
			// the level-up effect. Other peers keep their own BPConfig.
			bluePrintConfig = this.dungeon.GetModuleUnlockedBluePrint(this.BPConfig.ModuleCategory, this.BPConfig.ModuleName);
			if (bluePrintConfig == null)
			{
				bluePrintConfig = this.BPConfig;
			}
		}
		if (bluePrintConfig.ModuleLevel > this.Level)
		{
			this.DoUpdateLevelToBP(bluePrintConfig, false);
		}
		else
		{
			this.UpdateAttackerLevel();
		}
		if (this.HealthCpnt != null && this.HealthCpnt.HealthBar != null)
		{
			this.HealthCpnt.HealthBar.UpdateHealthBarHeight();
		}
		if (this.playAppearanceAnimations)
		{
			if (this.buildingSpriteAnim != null)
			{
				this.buildingSpriteAnim.Stop(true);
			}
			this.faceSpriteAnim.Trigger(SpriteAnimationTrigger.OnAppear, true, true);
			if (!this.Config.HasSpecialBase)
			{
				this.baseSpriteAnim.Trigger(SpriteAnimationTrigger.OnAppear, true, true);
			}
			else
			{
				this.Slot.SpriteAnim.Stop(true);
			}
			// The statistic counts only owned, non-crystal modules built over time with appearance
			// animations.
			if ((majorModule == null || !majorModule.IsCrystal) && !instantBuild && this.NetSyncElement.IsOwnedByLocalPlayer())
			{
				SingletonManager.Get<AchievementManagerDOTE>(true).IncrementStatistic(StatisticName.MODULES_BUILT_CURRENT_FLOOR, false);
			}
		}
		if (TutorialManager.IsEnable)
		{
			IGameEventService gameEventService = Services.GetService<IGameEventService>();
			if (gameEventService != null)
			{
				gameEventService.TriggerBuiltModuleTutorialEvent();
			}
		}
		if (this.BPConfig.ModuleCategory == ModuleCategory.MinorModule_Support)
		{
			this.RoomElement.ParentRoom.UpdateSupportEffectVFXs();
		}
	}

	public void OnLeftClickUp(ClickUpInfo clickInfo)
	{
		if (clickInfo.Dragged)
		{
			return;
		}
		MajorModule majorModule = base.GetComponent<MajorModule>();
		// Removal by click needs destruction mode and a finished, living, removable, non-crystal
		// module; dragged clicks are ignored.
		if (!this.IsBuilding && (majorModule == null || !majorModule.IsCrystal) && !this.Config.Unremovable && this.HealthCpnt.IsAlive() && Services.GetService<IGameControlService>().ModuleDestructionMode)
		{
			this.DoRemove(false);
		}
	}

	/// <summary>
	/// Changes are ignored while building. Otherwise the repair target is active only while the
	/// module is alive and below full health.
	/// </summary>
	protected virtual void OnHealthChanged()
	{
		if (this.IsBuilding)
		{
			return;
		}
		if (this.repairTargetCpnt != null)
		{
			this.repairTargetCpnt.SetActive(this.HealthCpnt.IsAlive() && !this.HealthCpnt.IsFullLive());
		}
	}

	/// <summary>
	/// Advances the build only on the owner and only while the module is alive. During the Strategy
	/// phase deltaTime is scaled by instantBuildSpeedMultiplier.
	/// </summary>
	public void BuildingUpdate(float deltaTime)
	{
		if (!this.IsBuilding)
		{
			return;
		}
		if (!this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			return;
		}
		if (!this.HealthCpnt.IsAlive())
		{
			return;
		}
		if (this.dungeon.CurrentGamePhase == GamePhase.Strategy)
		{
			deltaTime *= this.instantBuildSpeedMultiplier;
		}
		// The last step heals only the time that remains. Example: remaining 0.5, deltaTime 1 and
		// rate 20 heal 10, leaving -0.5, which triggers completion.
		this.HealthCpnt.AddHealth(Mathf.Min(this.remainingBuildDuration, deltaTime) * this.buildHealingRate, 0UL, true, false, false);
		this.remainingBuildDuration -= deltaTime;
		if (this.remainingBuildDuration <= 0f)
		{
			this.OnBuildComplete(false);
		}
	}

	public virtual string GetConfigName()
	{
		return this.Config.Name;
	}

	/// <summary>
	/// Creates the list the first time a config name is registered; a second call adds the module
	/// again.
	/// </summary>
	private static void RegisterOwnedActiveModule(Module module)
	{
		if (!Module.ownedActiveModulesByName.ContainsKey(module.Config.Name))
		{
			Module.ownedActiveModulesByName.Add(module.Config.Name, new List<Module>());
		}
		Module.ownedActiveModulesByName[module.Config.Name].Add(module);
	}

	/// <summary>
	/// Refuses modules not owned locally, and expects a list to exist for the module's config name.
	/// </summary>
	private static void UnregisterOwnedActiveModule(Module module)
	{
		if (!module.NetSyncElement.IsOwnedByLocalPlayer())
		{
			Diagnostics.LogError("Module.UnregisterActiveModule: {0} is not owned by local player!", new object[]
			{
				module.name
			});
			return;
		}
		Module.ownedActiveModulesByName[module.Config.Name].Remove(module);
	}

	public static void ClearOwnedActiveModules()
	{
		if (Module.ownedActiveModulesByName != null && Module.ownedActiveModulesByName.Count > 0)
		{
			Module.ownedActiveModulesByName.Clear();
		}
	}

	private void ActivateVFXAndLights(bool on)
	{
		// Does nothing until SetVFXAndLights has found an effect prefab.
		if (this.moduleVFX == null)
		{
			return;
		}
		if (on)
		{
			this.moduleVFX.Play(true);
		}
		else
		{
			this.moduleVFX.Stop(true);
		}
		foreach (Light light in this.vfxLights)
		{
			light.enabled = on;
		}
	}

	private void UpdateAttackerLevel()
	{
		if (this.attackerCpnt != null)
		{
			this.attackerCpnt.Level = this.Level;
		}
	}

	private SimulationDescriptor GetLevelSimDesc(int level)
	{
		// Level descriptors are named "<Config.Name>_LVL<level>".
		return SimMonoBehaviour.GetDBDescriptorByName(this.Config.Name + "_LVL" + level);
	}

	private void OnDestroy()
	{
		// Fetches the manager if Awake never cached it, then clears AI targets cached for this
		// module.
		if (this.gameNetManager == null)
		{
			this.gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
		}
		if (this.gameNetManager != null)
		{
			this.gameNetManager.ClearCachedAITargets(this);
		}
	}

	[SerializeField]
	protected float repairingDist;

	[SerializeField]
	protected SpriteAnimationRuntime2 baseSpriteAnim;

	[SerializeField]
	protected SpriteAnimationRuntime2 faceSpriteAnim;

	[SerializeField]
	protected SpriteAnimationRuntime2 buildingSpriteAnim;

	[SerializeField]
	protected SpriteAnimationRuntime2 iconSpriteAnim;

	[SerializeField]
	protected AITarget attackTargetCpnt;

	[SerializeField]
	protected AITarget repairTargetCpnt;

	/// <summary>
	/// Build speed factor, applied only during the Strategy phase.
	/// </summary>
	[SerializeField]
	protected float instantBuildSpeedMultiplier;

	[SerializeField]
	protected ParticleSystem levelUpVFX;

	[SerializeField]
	protected ParticleSystem destructionVFX;

	[SerializeField]
	protected OffscreenMarker.OffscreenMarkerData moduleDangerIconData;

	protected Transform tfm;

	protected Attacker attackerCpnt;

	protected ModuleAI aiCpnt;

	protected AudioEmitter audioEmitter;

	protected Dungeon dungeon;

	protected GameNetworkManager gameNetManager;

	protected IGameEventService gameEventManager;

	/// <summary>
	/// When set, effects follow the module's power even if it needs no room power, and
	/// SetVFXAndLights turns them on regardless of the room.
	/// </summary>
	protected bool forceVFX;

	protected StaticString unpowerSimDescName;

	protected GameObjectPoolManager goPoolManager;

	/// <summary>
	/// Build timing state, set only on the owner when a timed build starts.
	/// </summary>
	private float buildHealingRate;

	private float remainingBuildDuration;

	private bool playAppearanceAnimations;

	private ParticleSystem moduleVFX;

	private Light[] vfxLights;

	private OffscreenMarker dangerIcon;

	private SimMonoBehaviour reparatorSimMB;

	private ModuleSelectable moduleSelectable;

	/// <summary>
	/// Records whether the unpowered descriptor is currently added, so Power never adds it twice.
	/// </summary>
	private bool unpoweredDescriptorApplied;

	/// <summary>
	/// Static registry shared by all modules, keyed by config name; ClearOwnedActiveModules empties
	/// it.
	/// </summary>
	private static Dictionary<StaticString, List<Module>> ownedActiveModulesByName = new Dictionary<StaticString, List<Module>>();
}
