/*
 * Manages a major module from setup through operation by a hero to its death, with extra handling
 * when the module is the dungeon's crystal. Init detects the crystal, prepares the AI target
 * components, notes whether the module produces any resources and counts it among the dungeon's
 * live major modules. Operate, UpdateOperatorWit and StopOperating track one hero operator and
 * copy its wit into the module's properties. RPC_DoOnBuildComplete and OnDeath handle build
 * completion, merchant linking and the end of the level. A crystal is unplugged through
 * RemoveCrystal and destroyed only when its face animation reports that it has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class MajorModule : Module
{	
	/// <summary>
	/// Holds modules whose merchant link was reported missing through UpdateMerchantLink(false).
	/// Entries are removed when the link is reported, including on death.
	/// </summary>
	public static List<MajorModule> UnlinkedShopModules = new List<MajorModule>();
	public bool IsCrystal { get; private set; }
	public float OperatingDist => this.operatingDist;
	public bool IsBeingDestroyed { get; set; }
	public bool CanReceiveMerchant { get; set; }
	
	[SerializeField]
	protected float operatingDist;
	[SerializeField]
	protected AITarget operateTargetCpnt;
	[SerializeField]
	protected OffscreenMarker.OffscreenMarkerData crystalDangerIconData;

	/// <summary>
	/// Set once in Init when any food, industry, dust or science production is above zero. Level
	/// changes do not recompute it.
	/// </summary>
	bool isProducingFIDS = false;
	/// <summary>
	/// Current operating hero, or null. It is the only hero that UpdateOperatorWit and
	/// StopOperating accept.
	/// </summary>
	Hero heroOperator;

	public override void Init(ulong ownerPlayerID, BluePrintConfig bpConfig, Room parentRoom, ModuleSlot slot, float buildDuration, bool playAppearanceAnimations = true,
		bool instantBuild = false, bool restoration = false, bool checkOwnershipForBuildComplete = true)
	{
		// Set before base.Init and before any crystal-specific setup, because the code below
		// branches on it.
		this.IsCrystal = (StaticString)bpConfig.ModuleName == SimulationProperties.SpecialModule_Crystal;
		this.IsBeingDestroyed = false;
		this.CanReceiveMerchant = true;
		AITargetType _AttackTargetType = bpConfig.GetModuleConfig().AITargetType;

		if (attackTargetCpnt != null)
			attackTargetCpnt.Init(true, _AttackTargetType);
		if (repairTargetCpnt != null)
			repairTargetCpnt.Init(false, _AttackTargetType);
		if (operateTargetCpnt != null)
			operateTargetCpnt.Init(false, _AttackTargetType);

		base.Init(ownerPlayerID, bpConfig, parentRoom, slot, buildDuration, playAppearanceAnimations, instantBuild, restoration, checkOwnershipForBuildComplete);

		// Read after base.Init so that the sim property values come from the initialised module.
		this.isProducingFIDS = this.GetSimPropertyValue(SimulationProperties.FoodProd) > 0f || this.GetSimPropertyValue(SimulationProperties.IndustryProd) > 0f || 
			this.GetSimPropertyValue(SimulationProperties.DustProd) > 0f || this.GetSimPropertyValue(SimulationProperties.ScienceProd) > 0f;

		if (IsCrystal)
		{
			faceSpriteAnim.MonitorAnimEvent((StaticString)"OnAnimFinished", OnAnimFinishedAnimEvent);
			baseSpriteAnim.gameObject.SetActive(false);

			// The descriptor name is the module's descriptor name, an underscore and the dungeon's
			// crystal type. For example, "X" with type "Y" gives "X_Y". It is added only if the
			// database has an entry with that name.
			var CrystalTfmDescriptor = SimMonoBehaviour.GetDBDescriptorByName((StaticString)(this.GetSimDescriptorName() + "_" + this.dungeon.CrystalType));
			if (CrystalTfmDescriptor != null)
				this.AddSimDescriptor(CrystalTfmDescriptor, true);
		}

		// Only Default-category modules are counted. OnDeath decrements under the same test so
		// that the count stays paired.
		if (BPConfig.ModuleCategory == ModuleCategory.Default)
			dungeon!.AliveMajorModuleCount++;
	}

	public override void Power(bool on)
	{
		base.Power(on);
		
		// The operate target is left alone while building. RPC_DoOnBuildComplete refreshes it when
		// building ends.
		if (!IsBuilding && operateTargetCpnt != null)
			this.UpdateOperateTarget();
	}

	public void Operate(Hero heroOperator)
	{
		this.heroOperator = heroOperator;
		// Called after the field is assigned, because UpdateOperatorWit rejects any hero other
		// than the stored one.
		this.UpdateOperatorWit(this.heroOperator);
		var controller = this.GetComponentInChildren<OperateSubVfxController>();
		if (controller != null)
			controller.Play();
	}

	public void UpdateOperatorWit(Hero heroOperator)
	{
		if (heroOperator != this.heroOperator)
		{
			Diagnostics.LogError($"{this.name} > UpdateOperatorWit: {heroOperator} is not current operator ({this.heroOperator})");
			return;
		}
		// If the hero has no operating bonus, the previous OperatorWit base value stays in place.
		// A dungeon resource change event fires either way.
		if (this.heroOperator.HasOperatingBonus)
			this.SetSimPropertyBaseValue(SimulationProperties.OperatorWit, this.heroOperator.GetSimPropertyValue(SimulationProperties.OperateWit), true);
		gameEventManager.TriggerDungeonFIDSChangedEvent();
	}

	public void UpdateOperateTarget()
	{
		if (this.operateTargetCpnt != null)
		{
			// Operable only while powered and alive, and not while it attracts merchants and can
			// still receive one. For example, a merchant-attracting module with CanReceiveMerchant
			// set to true is never an operate target.
			this.operateTargetCpnt.SetActive(this.IsPowered && this.HealthCpnt.IsAlive() && !(this.Config.AttractMerchant && this.CanReceiveMerchant));
		}
	}

	public void StopOperating(SimMonoBehaviour operatorSimMB)
	{
		// A call from anything other than the current operator only logs a warning, so the stored
		// operator and its wit stay unchanged.
		if (operatorSimMB != this.heroOperator)
		{
			Diagnostics.LogWarning($"{this.name} > StopOperating: {operatorSimMB} is not current operator ({this.heroOperator}) -> repair/operate switch?");
			return;
		}
		this.heroOperator = null;
		this.SetSimPropertyBaseValue(SimulationProperties.OperatorWit, 0f, true);
		gameEventManager.TriggerDungeonFIDSChangedEvent();
		var controller = this.GetComponentInChildren<OperateSubVfxController>();
		if (controller != null)
			controller.Stop();
	}

	public void RemoveCrystal()
	{
		Diagnostics.Assert(this.IsCrystal);
		this.IsBeingDestroyed = true;
		// The object is not destroyed here. The OnUnplug animation ends in
		// OnAnimFinishedAnimEvent, which frees the slot and destroys the module.
		faceSpriteAnim.Trigger(SpriteAnimationTrigger.OnUnplug, true, true);
		((CrystalModuleSlot)this.Slot).OpenSlot();
		this.Slot.UnplugModule();
	}

	public override void DoUpdateLevelToBP(BluePrintConfig bpConfig, bool playerLevelUpVFX = true)
	{
		base.DoUpdateLevelToBP(bpConfig, playerLevelUpVFX);
		if (isProducingFIDS)
		{
			gameEventManager.TriggerDungeonFIDSChangedEvent();
		}
	}

	protected override void RPC_DoOnBuildComplete(bool instantBuild = false)
	{
		base.RPC_DoOnBuildComplete(instantBuild);

		this.IsBeingDestroyed = false;
		if (!this.IsCrystal)
			audioEmitter.PlayEvent((StaticString)"Master/Environment/SpawnMainModule");
		else
		{
			// An instant build skips the plug animation but still closes the slot.
			if (!instantBuild)
				faceSpriteAnim.Trigger(SpriteAnimationTrigger.OnPlug, true, true);

			var slot = (CrystalModuleSlot) this.Slot;
			slot.CloseSlot();
			if (slot.IsExitSlot)
			{
				// The jingle plays on every client. Only the owning client sends the exit-slot
				// RPC, so the dungeon receives one broadcast.
				var audioService = Services.GetService<Cyrotor.Unity.Audio.IAudioEventService>();
				audioService.Play2DEvent((StaticString)"Master/Jingles/CrystalWin");
				if (this.NetSyncElement.IsOwnedByLocalPlayer())
				{
					this.dungeon!.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_OnCrystalPluggedOnExitSlot, new object[0]);
				}
			}
		}
		
		if (isProducingFIDS)
		{
			gameEventManager.TriggerDungeonFIDSChangedEvent();			
		}
		if (Config.AttractMerchant)
		{
			NPCMerchant.AttractMerchant(this);
		}
		// Runs after any merchant attraction so that the operate target reflects the merchant
		// state.
		this.UpdateOperateTarget();
	}

	public void UpdateMerchantLink(bool linked)
	{
		// Only changes list membership. The new state then feeds into the operate target test
		// through UpdateOperateTarget.
		if (linked)
			UnlinkedShopModules.Remove(this);
		else
			UnlinkedShopModules.Add(this);
		this.UpdateOperateTarget();
	}

	protected override void Awake()
	{
		// Set before base.Awake, which may use the unpowered descriptor name.
		this.unpowerSimDescName = (StaticString)SimulationProperties.SimDescMajorModuleUnpowered;
		base.Awake();
	}

	protected override Type GetSimClass()
	{
		return typeof(MajorModule);
	}

	public override string GetConfigName()
	{
		// Crystal configs are looked up under the base name plus an underscore and the crystal
		// type, the same suffix Init uses for the crystal descriptor.
		if (this.IsCrystal)
			return base.GetConfigName() + "_" + this.dungeon!.CrystalType;
		else
			return base.GetConfigName();
	}

	protected override void OnDeath(ulong attackerOwnerPlayerID)
	{
		base.OnDeath(attackerOwnerPlayerID);
		this.RoomElement!.ParentRoom.RemoveMajorModule();
		this.Slot.IsAvailable = true;
		audioEmitter.PlayEvent((StaticString)"Master/Modules/MainModuleDestruction_01");

		if (this.IsCrystal)
		{
			IGameCameraService gameCameraService = Services.GetService<IGameCameraService>();
			if (gameCameraService.IsTacticalMapActive())
			{
				gameCameraService.SwitchToGameCamera(false);
			}
			gameCameraService.Focus(base.transform.position, LerpType.Log, -1f);
			// Slows the game to half speed while the camera focuses on the destroyed crystal.
			Time.timeScale = 0.5f;
			this.dungeon.CrystalTfm.GetComponent<CrystalModuleSlot>().PlayDestroyFlashAnimation();
			// Only the owning client ends the level, so LevelOver(false) runs once and not on
			// every peer.
			if (this.NetSyncElement.IsOwnedByLocalPlayer())
			{
				this.dungeon.LevelOver(false);
			}
		}

		// Removes the dead module from UnlinkedShopModules and recomputes its operate target.
		this.UpdateMerchantLink(true);
		gameEventManager.TriggerDungeonFIDSChangedEvent();
		if (BPConfig.ModuleCategory == ModuleCategory.Default)
			dungeon!.AliveMajorModuleCount--;
	}

	protected override void OnDanger()
	{
		// A crystal shows its own off-screen danger icon on the parent room and skips the base
		// danger handling. OnHealthChanged skips the base handling too.
		if (IsCrystal)
		{
			this.RoomElement!.ParentRoom.DisplayOffscreenMarker(this.crystalDangerIconData);
		}
		else
		{
			base.OnDanger();
		}
	}

	protected override void OnHealthChanged()
	{
		if (!IsCrystal)
		{
			base.OnHealthChanged();
		}
	}

	IEnumerator Start()
    {
		if(!IsCrystal)
		{
			// Polls once per frame until the audio emitter is ready. Crystals play no add sound.
			while (!audioEmitter.IsReady)
				yield return null;
				
			audioEmitter.PlayEvent((StaticString)"Master/Environment/AddMainModule");
		}
    }

	void OnAnimFinishedAnimEvent()
	{
		if (IsCrystal)
		{
			// Reached when the crystal's face animation finishes, normally after RemoveCrystal
			// triggers OnUnplug. The slot is freed and the module is detached from its room before
			// the object is destroyed.
			this.Slot.IsAvailable = true;
			this.RoomElement!.ParentRoom.RemoveSimChild(this, true);
			GameObject.Destroy(base.gameObject);
			gameEventManager.TriggerDungeonFIDSChangedEvent();
		}
	}

	void OnRightClickDown(ClickDownInfo clickInfo)
	{
		if (this.IsCrystal)
		{
			if (this.IsBeingDestroyed)
				return;
			// Without an exit room the click only queues an error and returns, so the click keeps
			// propagating.
			if (this.dungeon!.ExitRoom == null)
			{
				this.dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_CrystalUnplugFail_ExitNotFound"));
				return;
			}
			var slot = this.Slot as CrystalModuleSlot;
			// The crystal panel opens only when the crystal is not in an exit slot. Propagation
			// stops in both cases.
			if (slot == null || !slot.IsExitSlot)
				SingletonManager.Get<CrystalPanel>(true).DisplayForModule(this);
			Services.GetService<IInputService>().StopClickEventPropagation();
		}
		else
		{
			// A normal major module sends the selected heroes to its room.
			RoomElement.ParentRoom.MoveSelectedHeroesToRoom();
			Services.GetService<IInputService>().StopClickEventPropagation();

		}
	}
}
