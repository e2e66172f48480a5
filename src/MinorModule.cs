/*
 * Drives a minor module: attacking, an optional lure mode, and rewards for mobs killed in its
 * room. Init hooks the parent room's enter and exit events so that each mob in the room reports
 * its death to OnMobDied. RPC_DoOnBuildComplete hooks the mobs already present. Lure mode is
 * switched through an RPC so that all peers apply it. While the lure is off, Update counts down on
 * the owning client and turns it back on. Kill rewards heal the heroes in the room and
 * periodically grant resources to the local player.
 */
using System.Collections;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class MinorModule : Module
{
	/// <summary>
	/// Counts every hooked mob death, including deaths while unpowered. The resource reward period
	/// in OnMobDied is based on it.
	/// </summary>
	public int MobKillCount { get; set; }
	public Transform SpriteHolderTfm { get; protected set; }

	[SerializeField]
	protected Health health;
	[SerializeField]
	protected Energy energy;
	[SerializeField]
	protected GameObject bioOrganicTransferenceFXPrefab;
	[SerializeField]
	protected GameObject recylingFXPrefab;
	[SerializeField]
	protected bool debug;

	protected bool isAttacking;
	protected ParticleSystem bioOrganicTransferenceFX;
	protected ParticleSystem recylingFX;
	protected bool lureIsActivated;
	/// <summary>
	/// Seconds left before the lure turns back on. Only Update decreases it, and only on the owning
	/// client.
	/// </summary>
	protected float lureActivationTimer;
	protected float lureEnergy;
	protected EnergyBarDisplayer energyBar;
	protected FMOD.Event bioOrganicTransferenceSFX;

	public override void Init(ulong ownerPlayerID, BluePrintConfig bpConfig, Room parentRoom, ModuleSlot slot, float buildDuration, bool playAppearanceAnimations = true,
		bool instantBuild = false, bool restoration = false, bool checkOwnershipForBuildComplete = true)
	{
		base.Init(ownerPlayerID, bpConfig, parentRoom, slot, buildDuration, playAppearanceAnimations, instantBuild, restoration, checkOwnershipForBuildComplete);

		this.attackTargetCpnt.Init(true);
		if (this.repairTargetCpnt != null)
			this.repairTargetCpnt.Init(false);
		this.RoomElement.ParentRoom.OnEntityEntered += OnEntityEnteredParentRoom;
		this.RoomElement.ParentRoom.OnEntityExited += OnEntityExitedParentRoom;
		// The heal effect exists only if HPByKill is nonzero, and the recycle effect only if
		// FIDSQuantityPerKill is nonzero. OnMobDied checks both for null.
		if (this.bioOrganicTransferenceFXPrefab != null && this.GetSimPropertyValue(SimulationProperties.HPByKill) != 0)
		{
			this.bioOrganicTransferenceFX = (GameObject.Instantiate(this.bioOrganicTransferenceFXPrefab, base.transform.position, Quaternion.identity) as GameObject).GetComponent<ParticleSystem>();
			this.bioOrganicTransferenceFX.transform.parent = base.transform;
		}
		if (this.recylingFXPrefab != null && this.GetSimPropertyValue(SimulationProperties.FIDSQuantityPerKill) != 0)
		{
			this.recylingFX = (GameObject.Instantiate(this.recylingFXPrefab, base.transform.position, Quaternion.identity) as GameObject).GetComponent<ParticleSystem>();
			this.recylingFX.transform.parent = base.transform;
		}
	}

	public override void DoUpdateLevelToBP(BluePrintConfig bpConfig, bool playerLevelUpVFX = true)
	{
		base.DoUpdateLevelToBP(bpConfig, playerLevelUpVFX);
		if (this.attackerCpnt != null && this.attackerCpnt.ActiveAttackType != null)
		{
			string attackTypeName = (string)this.attackerCpnt.ActiveAttackType.Name;
			// Replaces or appends the level suffix. For example, "Laser_LVL2" at level 3 and
			// "Laser" at level 3 both become "Laser_LVL3". If that name is missing, the current
			// attack type is kept.
			int index = attackTypeName.LastIndexOf("_LVL");
			if (index != -1)
			{
				attackTypeName = attackTypeName.Substring(0, index);
			}
			attackTypeName = attackTypeName + "_LVL" + Level;
			var AttackType = Databases.GetDatabase<AttackTypeConfig>(false).GetValue((StaticString)attackTypeName);
			if (AttackType != null)
				this.attackerCpnt.SwitchAttackType(AttackType);
			else
				Diagnostics.LogWarning($"There is no {(string)this.attackerCpnt.ActiveAttackType.Name}_LVL{Level} AttackType for {base.name}");
		}
	}

	public void SwitchLureMode(bool activate)
	{
		// Routed through an RPC so that every peer, the caller included, runs RPC_DoSwitchLureMode
		// with the same value.
		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.MinorModule_DoSwitchLureMode, activate);
	}

	void RPC_DoSwitchLureMode(bool activate)
	{
		if (this.attackTargetCpnt != null && this.health.IsAlive())
		{
			// While the lure is on, the module is a mob-only lure target, and damage goes to the
			// energy component instead of health. The attacker uses the same component.
			attackTargetCpnt.UpdateType(activate ? AITargetType.MobOnlyLure : AITargetType.Module);
			this.attackTargetCpnt.HealthCpnt = activate ? this.energy : this.health;
			if (this.attackerCpnt != null)
				this.attackerCpnt.HealthCpnt = this.attackTargetCpnt.HealthCpnt;
			baseSpriteAnim.Trigger(activate ? SpriteAnimationTrigger.OnLureActivation : SpriteAnimationTrigger.OnLureDesactivation, true, true);
			if (activate)
				faceSpriteAnim.Play(true);
			else
				faceSpriteAnim.Stop(true);
			this.lureIsActivated = activate;
			if (!activate)
			{
				// Deactivating restarts the countdown from LureActivationDelay. Update reactivates
				// the lure when it reaches zero.
				this.lureActivationTimer = this.GetSimPropertyValue(SimulationProperties.LureActivationDelay);
				audioEmitter.PlayEvent((StaticString)"Master/Modules/ModuleLure_Desactivation");
			}
			else
			{
				this.lureEnergy = this.GetSimPropertyValue(SimulationProperties.LureMaxEnergy);
				// Activating refills energy, so each lure activation starts at full energy.
				this.energy.InitHealth(false);
				audioEmitter.PlayEvent((StaticString)"Master/Modules/ModuleLure_Activation");
			}
			
			this.attackTargetCpnt.HealthCpnt.HealthBar.UpdateBarDisplay();
		}
	}

	protected override void RPC_DoOnBuildComplete(bool instantBuild = false)
	{
		base.RPC_DoOnBuildComplete(instantBuild);
		if (Config.Rotate)
		{
			// Rotating modules get their sprite holder turned 270 degrees about x and lifted to
			// local y of 1. MinorModuleAttacker then aims it. OnDeath resets y and z rotation.
			SpriteHolderTfm.transform.Rotate(Vector3.right, 270, Space.Self);
			SpriteHolderTfm.transform.localPosition = new Vector3(SpriteHolderTfm.transform.localPosition.x, 1, SpriteHolderTfm.transform.localPosition.z);
		}
		if (this.GetSimPropertyValue(SimulationProperties.LureActivationDelay) > 0)
			this.SwitchLureMode(this.IsPowered);
		if (this.GetSimPropertyValue(SimulationProperties.HPByKill) > 0 || this.GetSimPropertyValue(SimulationProperties.FIDSQuantityPerKill) > 0)
		{
			foreach (var mob in this.RoomElement.ParentRoom.Mobs)
			{
				// Removing before adding keeps a mob from being hooked twice if it was already
				// hooked through OnEntityEnteredParentRoom.
				mob.OnMobDeath -= OnMobDied;
				mob.OnMobDeath += OnMobDied;
			}
		}
		if (this.GetSimPropertyValue(SimulationProperties.ModuleOperatorWit) > 0)
			gameEventManager.TriggerDungeonFIDSChangedEvent();
		audioEmitter.PlayEvent((StaticString)"Master/Environment/SpawnMinorModule");
		this.RoomElement.ParentRoom.RefreshSim(false, true);
	}

	public override void Power(bool on)
	{
		base.Power(on);
		// Losing power drops an active lure. The restarted countdown then waits, because Update
		// only counts while powered.
		if(!on && this.lureIsActivated)
			this.SwitchLureMode(false);
	}

	public override GameObject InstantiatePfb(GameObject pfb)
	{
		var node = this.SpriteHolderTfm;
		// Pooled instances are parented to the sprite holder and take the prefab's local rotation
		// and position, so effects follow a rotating sprite.
		var pfbGO = this.goPoolManager.Instantiate(pfb, node.position, Quaternion.identity, this.SpriteHolderTfm.transform);
		pfbGO.transform.localEulerAngles = pfb.transform.localEulerAngles;
		pfbGO.transform.localPosition = pfb.transform.localPosition;
		return pfbGO;
	}
		
	protected override void OnDeath(ulong attackerOwnerPlayerID)
	{
		base.OnDeath(attackerOwnerPlayerID);
		this.RoomElement.ParentRoom.OnEntityEntered -= OnEntityEnteredParentRoom;
		this.RoomElement.ParentRoom.OnEntityExited -= OnEntityExitedParentRoom;
		this.RoomElement.ParentRoom.RemoveMinorModule(this);
		this.Slot.IsAvailable = true;
		this.SpriteHolderTfm.transform.localEulerAngles = new Vector3(this.SpriteHolderTfm.transform.localEulerAngles.x, 0, 0);
		audioEmitter.PlayEvent((StaticString)"Master/Modules/MinorModuleDestruction_01");
		if (this.energyBar != null)
		{
			this.energyBar.HideBar();
			// Only the owner resets energy to full. The bar is hidden on every client.
			if (this.NetSyncElement.IsOwnedByLocalPlayer())
				this.energy.SetHealthRatio(1f, true, false, false);
		}
		if (this.GetSimPropertyValue(SimulationProperties.ModuleOperatorWit) > 0)
			gameEventManager.TriggerDungeonFIDSChangedEvent();
	}

	protected override void Awake()
	{
		this.unpowerSimDescName = (StaticString)SimulationProperties.SimDescMinorModuleUnpowered;
		base.Awake();
		this.HealthCpnt = this.health;
		this.energyBar = base.GetComponent<EnergyBarDisplayer>();
		this.SpriteHolderTfm = this.faceSpriteAnim.transform.parent;
	}	

	protected override void Update()
	{
		base.Update();
		if (this.NetSyncElement.IsOwnedByLocalPlayer() && this.IsPowered && this.lureActivationTimer > 0 && this.RoomElement.ParentRoom.IsPowered)
		{
			this.lureActivationTimer -= Time.deltaTime;
			if (this.lureActivationTimer <= 0)
				this.SwitchLureMode(true);
			else if (this.health.IsAlive())
			{
				// Fills the energy bar as the countdown runs. For example, a delay of 10 with 4
				// seconds left gives a ratio of 0.6.
				this.energy.SetHealthRatio(1 - this.lureActivationTimer / this.GetSimPropertyValue(SimulationProperties.LureActivationDelay), false, true, true);
			}
		}
	}

	IEnumerator Start()
    {
        while (!audioEmitter.IsReady)
            yield return null;

        audioEmitter.PlayEvent((StaticString)"Master/Environment/AddMinorModule");
    }

	public void OnRightClickDown(ClickDownInfo clickInfo)
	{
		foreach (ClickDownInfo rightClickInfo in Services.GetService<IInputService>().RightClickInfos)
		{
			// Hits on the module, its sprite holder, rooms, floor tiles or camera drag support are
			// ignored. Any other hit returns without moving heroes.
			if (rightClickInfo.HitCollider.gameObject == base.gameObject)
			{
				continue;
			}
			if (rightClickInfo.HitCollider.gameObject == this.SpriteHolderTfm.gameObject)
			{
				continue;
			}
			if (rightClickInfo.HitCollider.GetComponent<Room>() != null)
			{
				continue;
			}
			if (rightClickInfo.HitCollider.GetComponent<FloorTile>() != null)
			{
				continue;
			}
			if (rightClickInfo.HitCollider.GetComponent<CameraDragSupport>() != null)
			{
				continue;
			}
			return;
		}
		this.RoomElement.ParentRoom.MoveSelectedHeroesToRoom();
		Services.GetService<IInputService>().StopClickEventPropagation();
	}

	void OnEntityEnteredParentRoom(SimMonoBehaviour entity)
	{
		// increase killcount and heals HP on kill
		Mob mob = entity as Mob;
		if (mob != null)
			mob.OnMobDeath += OnMobDied;
	}

	void OnEntityExitedParentRoom(SimMonoBehaviour entity)
	{
		Mob mob = entity as Mob;
		if (mob != null)
			mob.OnMobDeath -= OnMobDied;
	}

	void OnMobDied(Mob mob)
	{
		// Unhooked first so that each mob counts at most once, even when the reward checks below
		// return early.
		mob.OnMobDeath -= OnMobDied;
		this.MobKillCount++;

		if (!this.RoomElement.ParentRoom.IsPowered)
			return;
		if (!this.IsPowered)
			return;
		if (!this.HealthCpnt.IsAlive())
			return;
		if (mob.RoomElement.ParentRoom != this.RoomElement.ParentRoom)
			return;
		float hpReward = this.GetSimPropertyValue(SimulationProperties.HPByKill);
		if (hpReward > 0)
		{
			float dustLootProb = mob.GetSimPropertyValue(SimulationProperties.DustLootProbability);
			// The heal is split between the room's heroes. For example, an HPByKill of 10 and a
			// loot probability of 0.5 with 2 heroes gives each hero 2.5.
			float heatGain = hpReward * dustLootProb / this.RoomElement.ParentRoom.Heroes.Count;
			var heroes = this.RoomElement.ParentRoom.Heroes;
			foreach (Hero hero in heroes)
			{
				// Only locally owned heroes are healed on this client. The effects play for every
				// hero.
				if (hero.NetSyncElement.IsOwnedByLocalPlayer())
					hero.HealthCpnt.AddHealth(heatGain, 0, true, false, false);
				if (this.bioOrganicTransferenceFX != null)
				{
					this.bioOrganicTransferenceFX.Play(true);
					this.bioOrganicTransferenceSFX = audioEmitter.PlayEvent((StaticString)"Master/Modules/ModuleBioorganic");
				}
				if (this.debug)
				{
					Diagnostics.Log($"{base.name} > has heal {heatGain} HP to {hero.name} because of the death of {mob.name}");
				}
			}
		}
		if (this.dungeon.CurrentCrystalState != CrystalState.Unplugged)
		{
			float fidsQuantity = this.GetSimPropertyValue(SimulationProperties.FIDSQuantityPerKill);
			// The reward fires when the kill count is a multiple of FIDSRewardKillCount. For
			// example, with 3 it fires on kills 3, 6 and 9. An unplugged crystal gives no reward.
			if (fidsQuantity > 0 && MobKillCount % this.GetSimPropertyValue(SimulationProperties.FIDSRewardKillCount) == 0)
			{
				FIDS fidsResourceType = (FIDS)((int)this.GetSimPropertyValue(SimulationProperties.FIDSResourcePerKill));
				// Each client adds the quantity divided by the number of players to its own local
				// player.
				Player.LocalPlayer.AddFIDS(fidsQuantity / Player.GetPlayerIDs().Length, fidsResourceType, displayFeedback : true);
				if (this.debug)
				{
					Diagnostics.Log($"{base.name} has recycled {fidsQuantity} {fidsResourceType.ToString()} because of the death of {mob.name}");
				}
				if (this.recylingFX != null)
				{
					this.recylingFX.Play(true);
				}
			}
		}
	}
}
