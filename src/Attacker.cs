/*
 * Drives a unit's attacks across networked peers: an all-peers RPC picks the target, the owning
 * peer schedules attacks on a cooldown clock, and every peer replays each attack through
 * animation, effects, a projectile or an instant hit. Damage, status effects, zone splash and the
 * self-destruct kill happen only on the owner peer, while visuals and sound run on every peer.
 * Awake must run before Init, because Init reads simulation properties through SimMB. Update then
 * drives the cooldown, the self-destruct countdown and heat cooling each frame.
 * currentAttackTarget carries state from the display RPC to the later animation hit event.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Audio;


/// <summary>
/// Health and SimMonoBehaviour are required because Awake subscribes to Health.OnDeath and every
/// attack stat is read from simulation properties.
/// </summary>
[RequireComponent(typeof(Health))]
[RequireComponent(typeof(SimMonoBehaviour))]
public class Attacker : MonoBehaviour
{
	public delegate void TargetKilledHandler(Health targetHealth);
	public delegate void TargetFoundHandler();

	/// <summary>
	/// Raised on the owner peer when a kill is reported back through RegisterTargetKill.
	/// </summary>
	public event TargetKilledHandler OnTargetKilled;

	/// <summary>
	/// Raised on the owner peer once per target hit, including each zone splash target.
	/// </summary>
	public event Action<AITarget> OnHitTarget;

	public AITarget Target { get; private set; }

	public AttackTypeConfig ActiveAttackType { get; set; }

	public bool CanAttack { get; set; }

	public string AnimSuffix { get; set; }

	public int Level { get; set; }

	public Health HealthCpnt { get; set; }

	/// <summary>
	/// Ratio of Heat to HeatMaximum, recomputed in Update while CanOverheat is true.
	/// </summary>
	public float HeatPCt { get; private set; }

	/// <summary>
	/// Remaining overheat time as a fraction of OverheatingDuration, recomputed in Update.
	/// </summary>
	public float OverheatPCt { get; private set; }

	/// <summary>
	/// Set in Init when the HeatMaximum property is above zero; otherwise heat and overheating are
	/// never tracked.
	/// </summary>
	public bool CanOverheat { get; private set; }

	public bool IsOverheating { get; private set; }

	/// <summary>
	/// Grows by one per launched attack and drains at HeatCooling per second in Update.
	/// </summary>
	public float Heat { get; private set; }

	/// <summary>
	/// A value above zero means a self-destruct countdown is running; Update decrements it.
	/// </summary>
	public float SelfDestructTimer
	{
		get { return this.selfDestructTimer; }
		set { this.selfDestructTimer = value; }
	}

	public SimMonoBehaviour SimMB { get; private set; }

	public UniqueIDNetSyncElement NetSyncElement { get; private set; }


	[SerializeField]
	protected SpriteAnimationRuntime2 anim;

	/// <summary>
	/// anim event trigerring attack effect
	/// </summary>
	[SerializeField]
	protected string attackHitAnimEvent = "OnAttackHit";

	[SerializeField]
	protected GameObject projectilePfb;

	[SerializeField]
	protected GameObject[] overheatingLevelVFXPfb;

	[SerializeField]
	protected bool debug = false;

	protected Mob			mob;

	protected ParticleSystem overheatingVFX;

	/// <summary>
	/// Target captured by RPC_DisplayAttack and consumed later by LaunchAttackOnTarget, possibly
	/// from an animation event frames afterwards.
	/// </summary>
	private AITarget currentAttackTarget;

	/// <summary>
	/// Position captured with currentAttackTarget so a projectile or impact can aim even if the
	/// target moves.
	/// </summary>
	private Vector3 currentAttackTargetPosition;

	private AudioEmitter				audioEmitter;

	private string						sfxPath;

	private ParticleSystem				attackVFX;

	private ParticleSystem				impactVFX;

	/// <summary>
	/// Config resolved in Init; ResetAttackType returns to it, and the loop SFX and self-destruct
	/// checks read it rather than ActiveAttackType.
	/// </summary>
	private AttackTypeConfig			attackTypeConfig;

	private Mover						moverCpnt;

	/// <summary>
	/// Time at which the next attack is due; -1 means no attack has been scheduled since Init.
	/// </summary>
	private float						cooldownEndTime;

	private Dungeon dungeon;

	private RoomElement roomElement;

	private UniqueID uniqueID;

	private float selfDestructTimer;

	private float overheatingTimer;

	private string overheatingSFXName;

	private HeatBarDisplayer heatBar;

	private FMOD.Event attackLoopSFX;

	private IAudioService				audioService;

	private Transform tfm;

	protected GameObjectPoolManager goPoolManager;

	/// <summary>
	/// Scratch fields reused by the RPC handlers so each call does not need new locals.
	/// </summary>
	private Component _targetComp;
	private Health _targetHealth;

	public bool RunForestRun;

	private Component _uniqueComp;
	private AITarget _target;
	private AITarget[] _aiTargets;

	/// <summary>
	/// Must run after Awake has cached SimMB. An unknown attack type logs an error and returns
	/// before the anim event is hooked.
	/// </summary>
	public virtual void Init(string attackType)
	{
		this.cooldownEndTime = -1f;

		// Overheating is enabled only when a positive heat maximum is configured; a zero maximum
		// would also make HeatPCt divide by zero in Update.
		this.CanOverheat = this.SimMB.GetSimPropertyValue(SimulationProperties.HeatMaximum) > 0f;

		this.overheatingSFXName = "Master/Modules/ModuleMachineGun_OverHeat";

		this.Heat = 0f;
		this.IsOverheating = false;

		this.audioService = Services.GetService<IAudioService>();
		Diagnostics.Assert(this.audioService != null);

		if (!string.IsNullOrEmpty(attackType))
		{
			this.attackTypeConfig = Databases.GetDatabase<AttackTypeConfig>().GetValue(attackType);
			if (this.attackTypeConfig == null)
			{
				Diagnostics.LogError(this.name + " > Attacker.Init: Unable to find \"" + attackType + "\" attack type");
				return;
			}
			SwitchAttackType(this.attackTypeConfig);
		}

		if (_aiTargets != null && _aiTargets.Length == 0)
		{
			CheckSelfDestruct();
		}

		if (this.anim != null)
		{
			// Hooks the named animation event so the hit lands on the attack animation's impact
			// frame rather than when the animation starts.
			this.anim.MonitorAnimEvent(this.attackHitAnimEvent, this.OnAttackHitAnimEvent);
		}
	}

	/// <summary>
	/// Restores the config chosen in Init after a temporary SwitchAttackType.
	/// </summary>
	public void ResetAttackType()
	{
		this.SwitchAttackType(this.attackTypeConfig);
	}

	/// <summary>
	/// Calling this with the active config does nothing, and so does calling it with null.
	/// Otherwise it swaps the pooled attack and impact effects for ones loaded by the config's
	/// name, recycling any previous instance. If no prefab exists at a path, the old effect
	/// instance is kept.
	/// </summary>
	public void SwitchAttackType(AttackTypeConfig attackType)
	{
		if (attackType == this.ActiveAttackType)
		{
			return;
		}
		if (attackType == null)
		{
			return;
		}
		string str = "VFX/Attack/" + attackType.Name;
		GameObject vFXPfb = (GameObject)Resources.Load(str, typeof(GameObject));
		if (vFXPfb != null)
		{
			if (this.attackVFX != null)
			{
				this.goPoolManager.Recycle(this.attackVFX.gameObject);
			}
			this.attackVFX = InstantiatePfb(vFXPfb).GetComponent<ParticleSystem>();
		}

		// Instant-hit types get an impact effect parented here; HitTarget moves it to the target
		// and plays it on direct hits.
		if (!attackType.UseProjectile)
		{
			string str2 = "VFX/Impact/" + attackType.Name;
			GameObject impactVFXPfb = (GameObject)Resources.Load(str2, typeof(GameObject));
			if (impactVFXPfb != null)
			{
				if (this.impactVFX != null)
				{
					this.goPoolManager.Recycle(this.impactVFX.gameObject);
				}
				GameObject gameObject = this.goPoolManager.Instantiate(impactVFXPfb, tfm.position, tfm.rotation, tfm);
				this.impactVFX = gameObject.GetComponent<ParticleSystem>();
				// Stopped right away so the pooled effect only plays when HitTarget triggers it.
				this.impactVFX.Stop();
			}
		}
		this.sfxPath = attackType.SFXPath;
		this.ActiveAttackType = attackType;
	}

	/// <summary>
	/// Sends the target by unique ID to every peer, so each one resolves the same target in
	/// RPC_DoSetTarget.
	/// </summary>
	public void SetTarget(AITarget target)
	{
		if (!this.CanAttack)
		{
			Diagnostics.LogError(this.name + " > SetTarget: CANNOT ATTACK!");
			return;
		}
		if (this.Target == target)
		{
			return;
		}

		this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Attacker_DoSetTarget, target.UniqueID.GetCategory(), (int)target.UniqueID.ID);
	}

	/// <summary>
	/// Runs on every peer. It resolves the ID to a component and takes the first AITarget whose
	/// interaction is Attack, then stores it. Only the owner peer starts the attack loop.
	/// </summary>
	private void RPC_DoSetTarget(StaticString targetCategory, int targetID)
	{
		if (!this.CanAttack)
		{
			Diagnostics.LogError(this.name + " > RPC_DoSetTarget: CANNOT ATTACK!");
			return;
		}

		UniqueIDGetError uniqueIDError;
		Component targetComp = UniqueIDManager.Get(targetCategory, targetID, out uniqueIDError, false);
		if (targetComp == null)
		{
			// ObjectIsNull means the target was destroyed before the RPC arrived, which is
			// expected and only logged.
			if (uniqueIDError == UniqueIDGetError.ObjectIsNull)
			{
				Diagnostics.Log("{0} > RPC_DoSetTarget: Unable to find target {1}#{2} (already dead&destroyed)", this.name, targetCategory, targetID);
			}
			else
			{
				Diagnostics.LogError("{0} > RPC_DoSetTarget: Unable to find target {1}#{2} (error={3})", this.name, targetCategory, targetID, uniqueIDError);
			}
			return;
		}

		AITarget[] targets = targetComp.GetComponents<AITarget>();
		if (targets.Length == 0)
		{
			Diagnostics.LogError(this.name + " > RPC_DoSetTarget: Unable to find any AI target on " + targetComp.name);
			return;
		}
		AITarget target = null;
		for (int i = 0; i < targets.Length; i++)
		{
			if (targets[i].Interaction == AIInteraction.Attack)
			{
				target = targets[i];
				break;
			}
		}
		if (target == null)
		{
			Diagnostics.LogError(this.name + " > RPC_DoSetTarget: Unable to find attackable AI target on " + targetComp.name);
			return;
		}

		// Checked again because the target may have been set by an earlier RPC while this one was
		// in flight.
		if (this.Target == target)
		{
			return;
		}
		if (this.debug)
		{
			Diagnostics.Log(this.name + " > RPC_DoSetTarget: " + target.gameObject + " of type " + target.Type);
		}
		this.OnTargetChanged(this.Target, target);
		this.Target = target;

		if (this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			this.StartAttack();
		}
	}

	/// <summary>
	/// Owner only. If no attack is scheduled (-1) or the scheduled time has passed, it aligns the
	/// schedule to now and attacks at once. Otherwise it leaves the pending cooldown for Update to
	/// honour, so repeated calls cannot attack faster than the cooldown.
	/// </summary>
	public void StartAttack()
	{
		if (!this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			Diagnostics.LogError(this.name + " > Attacker.StartAttack should only be called on owner side!");
			return;
		}

		if (this.debug)
		{
			Diagnostics.Log(this.name + " > StartAttack");
		}

		if (this.cooldownEndTime < 0f || Time.time >= this.cooldownEndTime)
		{
			this.cooldownEndTime = Time.time;
			this.AttackTarget();
		}
	}

	/// <summary>
	/// Clears the target and stops the loop SFX; cooldownEndTime is left as is.
	/// </summary>
	public void StopAttack()
	{
		this.OnTargetChanged(this.Target, null);
		this.Target = null;
		this.SetIsAttacking(false);
	}

	public virtual GameObject InstantiatePfb(GameObject pfb)
	{
		GameObject gameObject = this.goPoolManager.Instantiate(pfb, tfm.position, tfm.rotation, tfm);
		return gameObject;
	}

	/// <summary>
	/// Hook for subclasses; it is called before Target is overwritten, so Target still holds the
	/// old value during the call.
	/// </summary>
	protected virtual void OnTargetChanged(AITarget previousTarget, AITarget newTarget)
	{
		
	}

	/// <summary>
	/// Splashes damage around mainTarget using the attacker's zone radius plus any bonus. A radius
	/// of exactly zero disables splash, and a negative radius reaches every target in the room.
	/// Each target category uses its own power property; only mobs receive bonusDamageOnMobs.
	/// </summary>
	public void ApplyZoneDamagesInRoom(AITarget mainTarget, bool directHit, Room targetRoom, float bonusZoneAttackRadius = 0f, float bonusDamageOnMobs = 0)
	{
		float zoneAttackRadius = this.SimMB.GetSimPropertyValue(SimulationProperties.ZoneAttackRadius) + bonusZoneAttackRadius;
		if (zoneAttackRadius == 0f)
		{
			return;
		}
		this.ApplyZoneDamagesOnTargets<Mob>(mainTarget, directHit, targetRoom.Mobs, zoneAttackRadius, this.SimMB.GetSimPropertyValue(SimulationProperties.ZoneAttackPowerOnMobs) + bonusDamageOnMobs);
		this.ApplyZoneDamagesOnTargets<Hero>(mainTarget, directHit, targetRoom.Heroes, zoneAttackRadius, this.SimMB.GetSimPropertyValue(SimulationProperties.ZoneAttackPowerOnHeroes));
		if (targetRoom.MajorModule != null)
		{
			this.ApplyZoneDamagesOnTargets<MajorModule>(mainTarget, directHit, new List<MajorModule> {targetRoom.MajorModule}, zoneAttackRadius, this.SimMB.GetSimPropertyValue(SimulationProperties.ZoneAttackPowerOnModules));
		}
		this.ApplyZoneDamagesOnTargets<MinorModule>(mainTarget, directHit, targetRoom.MinorModules, zoneAttackRadius, this.SimMB.GetSimPropertyValue(SimulationProperties.ZoneAttackPowerOnModules));
		this.ApplyZoneDamagesOnTargets<NPC>(mainTarget, directHit, targetRoom.NPCs, zoneAttackRadius, this.SimMB.GetSimPropertyValue(SimulationProperties.ZoneAttackPowerOnNPCs));
	}

	#region RPC Calls
	/// <summary>
	/// Sends the kill to the owner player's peer only, where OnTargetKilled is raised.
	/// </summary>
	public void RegisterTargetKill(Health targetHealth)
	{
		this.NetSyncElement.SendRPCToPlayer(this.NetSyncElement.OwnerPlayerID, UniqueIDRPC.Attacker_DoRegisterTargetKill, targetHealth.UniqueID.GetCategory(), (int)targetHealth.UniqueID.ID);
	}

	private void RPC_DoRegisterTargetKill(StaticString targetCategory, int targetID)
	{
		// The owner check comes after the lookup, so a non-owner peer logs an error only when the
		// ID still resolves.
		_targetComp = UniqueIDManager.Get(targetCategory, (int)targetID);
		if (_targetComp != null)
		{
			if (!this.NetSyncElement.IsOwnedByLocalPlayer())
			{
				Diagnostics.LogError(this.name + " > Attacker.AttackTarget should only be called on owner side!");
				return;
			}

			if (OnTargetKilled != null)
			{
				_targetHealth = _targetComp.GetComponent<Health>();
				OnTargetKilled(_targetHealth);
			}
		}
	}
	#endregion

	/// <summary>
	/// Tries the plain "Attack" animation, then "Attack" plus the current direction suffix, then
	/// "Attack_AllDirs", and returns the first positive length. A result of zero or less means no
	/// attack animation, and the caller then launches at once.
	/// </summary>
	private float GetAttackAnimDuration()
	{
		string animName;
		float animDuration = -1f;
		// first look for "attack" anim
		animName = "Attack";
		animDuration = this.anim.GetAnimLength(animName);
		if (animDuration <= 0f)
		{
			// if no "attack" anim, look for anim with current direction
			animName = string.Format("Attack{0}", this.anim.GetCurrentAnimDirectionSuffix());
			animDuration = this.anim.GetAnimLength(animName);
		}
		if (animDuration <= 0f)
		{
			// if no anim for current direction, look for "attack all" anim
			animName = "Attack_AllDirs";
			animDuration = this.anim.GetAnimLength(animName);
		}
		return animDuration;
	}

	/// <summary>
	/// Adds ScienceStock times the science bonus to base attack power, capped at the maximum. For
	/// example, base 10 plus 5 packs times 2 gives 20, and a maximum of 15 returns 15.
	/// </summary>
	protected float GetAttackPower()
	{
		Player ownerPlayer = this.NetSyncElement.GetOwnerPlayer();
		float sciencePackNb = ownerPlayer.ScienceStock;
		return Mathf.Min(this.SimMB.GetSimPropertyValue(SimulationProperties.AttackPower) + sciencePackNb * this.SimMB.GetSimPropertyValue(SimulationProperties.ScienceAttackPowerBonus), this.SimMB.GetSimPropertyValue(SimulationProperties.MaximumAttackPower));
	}

	#region Unity Messages & Life Cycle Functions

	/// <summary>
	/// Caches sibling components; Mover, AudioEmitter, Mob and HeatBarDisplayer may be absent and
	/// are null-checked where used, except the heat bar and emitter in the overheat path.
	/// </summary>
	protected virtual void Awake()
	{
        this.tfm = GetComponent<Transform>();
		this.SimMB = GetComponent<SimMonoBehaviour>();
		this.HealthCpnt = GetComponent<Health>();
		this.heatBar = GetComponent<HeatBarDisplayer>();
		this.moverCpnt = GetComponent<Mover>();
		this.audioEmitter = GetComponent<AudioEmitter>();
		this.roomElement = GetComponent<RoomElement>();
		this.NetSyncElement = GetComponent<UniqueIDNetSyncElement>();
		this.uniqueID = GetComponent<UniqueID>();
        this.mob = GetComponent<Mob>();
		this.goPoolManager = SingletonManager.Get<GameObjectPoolManager>(true);
		this.HealthCpnt.OnDeath += this.OnDeath;
        this.CanAttack = true;
	}

	private void Start()
	{
		this.dungeon = SingletonManager.Get<Dungeon>(true);
	}

	/// <summary>
	/// The attack clock only fires on the owner and only once an attack has been scheduled
	/// (cooldownEndTime ≥ 0).
	/// </summary>
	protected virtual void Update()
	{
		if (this.cooldownEndTime >= 0f && Time.time >= this.cooldownEndTime && this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			AttackTarget();
		}

		if (selfDestructTimer > 0f)
		{
			selfDestructTimer -= Time.deltaTime;
			if (selfDestructTimer <= 0f && HealthCpnt.IsAlive())
			{
				if (mob != null)
					mob.SelfDestruct = true;

                // Only the owner launches the final attack and kills the unit; other peers only
                // set the Mob flag.
                if (this.NetSyncElement.IsOwnedByLocalPlayer())
                {
                    LaunchAttackOnTarget();
                    HealthCpnt.Kill(true);
                }
			}
		}

		if (this.CanOverheat)
		{
			if (this.Heat > 0f)
			{
				// Heat drains linearly and never below zero. For example, at HeatCooling 2, Heat 5
				// reaches 0 after 2.5 seconds.
				this.Heat = Mathf.Max(0f, this.Heat - this.SimMB.GetSimPropertyValue(SimulationProperties.HeatCooling) * Time.deltaTime);
			}
			if (this.IsOverheating)
			{
				this.overheatingTimer -= Time.deltaTime;
				// When overheating ends, heat resets to zero and the owner restarts the attack
				// through StartAttack, which respects any pending cooldown.
				if (this.overheatingTimer <= 0f)
				{
					this.IsOverheating = false;
					this.Heat = 0f;
					if (this.overheatingVFX != null)
						this.overheatingVFX.Stop(true);
					if (this.NetSyncElement.IsOwnedByLocalPlayer())
					{
						this.StartAttack();
					}
				}
			}
			this.OverheatPCt = this.overheatingTimer / this.SimMB.GetSimPropertyValue(SimulationProperties.OverheatingDuration);
			this.HeatPCt = this.Heat / this.SimMB.GetSimPropertyValue(SimulationProperties.HeatMaximum);
			if (this.HealthCpnt.IsAlive())
			{
				this.heatBar.UpdateBarDisplay();
			}
		}
		if (this.HealthCpnt != null && this.HealthCpnt.HealthBar != null)
		{
			this.HealthCpnt.HealthBar.UpdateBarDisplay();
		}
	}

	#endregion

	/// <summary>
	/// Owner only. Each failed guard (cannot attack, no target, dead target, target in another
	/// room) ends the attack through StopAttack. Overheating only skips this tick without moving
	/// the schedule, so Update retries every frame until overheating clears.
	/// </summary>
	private void AttackTarget()
	{
		if (Time.time < this.cooldownEndTime)
		{
			Diagnostics.LogError(this.name + " > Attacker.AttackTarget cooldown not over yet! (" + Time.time + " < " + this.cooldownEndTime + ")");
			return;
		}
		if (!this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			Diagnostics.LogError(this.name + " > Attacker.AttackTarget should only be called on owner side!");
			return;
		}
		if (!this.CanAttack)
		{
			this.StopAttack();
			return;
		}
		if (this.Target == null)
		{
			this.StopAttack();
			return;
		}
		if (this.Target.HealthCpnt != null && !this.Target.HealthCpnt.IsAlive())
		{
			this.StopAttack();
			return;
		}
		if (this.Target.GetCurrentRoom() != this.roomElement.ParentRoom)
		{
			this.StopAttack();
			return;
		}
		if (this.IsOverheating)
		{
			return;
		}
		if (this.debug)
		{
			Diagnostics.Log(this.name + " > AttackTarget");
		}

		// A moving attacker is stopped so it stands still while attacking.
		if (this.moverCpnt != null && this.moverCpnt.IsMoving)
		{
			this.moverCpnt.StopMove(true);
		}
		this.CheckSelfDestruct();

		// Display is sent unreliably; damage does not depend on it arriving, but on peers that
		// miss it the animation and any projectile do not play.
		this.NetSyncElement.SendUnreliableRPCToAll(UniqueIDRPC.Attacker_DisplayAttack, Target.UniqueID.GetCategory(), (int)Target.UniqueID.ID, (Int2Position)Target.GetPosition(), (Int2Position)tfm.position);

		// Adds the cooldown to the scheduled time instead of to Time.time, so frame lateness does
		// not drift the rate. For example, with a 1.5 s cooldown, a start at t=10 schedules 11.5,
		// then 13.0.
		this.cooldownEndTime += SimMB.GetSimPropertyValue(SimulationProperties.AttackCooldown);
		if ((Time.time) >= cooldownEndTime)
		{
			Diagnostics.LogError("Next attack should already be triggered, check the start/stop attack process!");
		}

		this.SetIsAttacking(true);
	}

	/// <summary>
	/// Runs on every peer. It snaps the attacker to the owner's position and resolves the target.
	/// It then either launches immediately (no usable animation) or faces the target and triggers
	/// the attack animation, whose hit event launches later.
	/// </summary>
	private void RPC_DisplayAttack(StaticString targetCategory, int targetID, Int2Position targetPosition, Int2Position attackPosition)
	{
		if (this.HealthCpnt != null && !HealthCpnt.IsAlive())
		{
			return;
		}
        
        this.tfm.position = (Vector3)attackPosition;

        Vector3 targetPosition3D = (Vector3)targetPosition;

		UniqueIDGetError uniqueIDError;
		_uniqueComp = UniqueIDManager.Get(targetCategory, targetID, out uniqueIDError, false);
		if (_uniqueComp == null)
		{
			if (uniqueIDError == UniqueIDGetError.ObjectIsNull)
			{
				Diagnostics.Log("RPC_DisplayAttack: Unable to find {0}#{1} unique component (already dead&destroyed)", targetCategory, targetID);
			}
			else
			{
				Diagnostics.LogError("RPC_DisplayAttack: Unable to find {0}#{1} unique component (error={2})", targetCategory, targetID, uniqueIDError);
			}
			// Clearing the captured target makes a pending animation hit event do nothing.
			this.currentAttackTarget = null;
			return;
		}

		_aiTargets = _uniqueComp.GetComponents<AITarget>();
		if (_aiTargets.Length > 0)
		{
			_target = null;
			for (int i = 0; i < _aiTargets.Length; i++)
			{
				if (_aiTargets[i].Interaction == AIInteraction.Attack)
				{
					_target = _aiTargets[i];
					break;
				}
			}
			if (_target == null)
			{
				Diagnostics.LogError("RPC_DisplayAttack: Unable to find attackable AI target on " + _uniqueComp.name);
				this.currentAttackTarget = null;
				return;
			}
			// The live target position replaces the sent one when the target resolves locally.
			targetPosition3D = _target.GetPosition();
		}
		else
		{
			Diagnostics.LogError("RPC_DisplayAttack: Unable to find any AI target on " + _uniqueComp.name);
			this.currentAttackTarget = null;
			return;
		}
		if (this.debug)
		{
			Diagnostics.Log(this.name + " > RPC_DisplayAttack");
		}
		this.currentAttackTarget = _target;
		this.currentAttackTargetPosition = targetPosition3D;

		float attackAnimDuration = this.anim != null ? GetAttackAnimDuration() : -1f;

		if (this.anim == null || attackAnimDuration <= 0f)
		{
			LaunchAttackOnTarget();
		}
		else
		{
			this.anim.SetAnimDirection(targetPosition3D - tfm.position);
			float cooldown = SimMB.GetSimPropertyValue(SimulationProperties.AttackCooldown);
			// if necessary update animation speed
			if (attackAnimDuration >= 0f && attackAnimDuration > cooldown)
			{
				// Speeds the animation up so it fits the cooldown. For example, a 2 s animation
				// with a 0.5 s cooldown plays at speed 4.
				this.anim.SetSpeed(attackAnimDuration / cooldown, "AttackBT");
			}
			this.anim.Trigger(SpriteAnimationTrigger.OnAttack, true, false);
		}
	}

	private Room GetCurrentRoom()
	{
		return this.roomElement.ParentRoom;
	}

	private void OnAttackHitAnimEvent()
	{
		this.LaunchAttackOnTarget();
	}

	/// <summary>
	/// Runs on every peer and plays effects and sound. Projectile damage is wired only on the
	/// owner, and HitTarget stops before damage on other peers. Heat is counted on every peer that
	/// launches.
	/// </summary>
	private void LaunchAttackOnTarget()
	{
		if (this.currentAttackTarget == null)
		{
			return;
		}
		if (this.debug)
		{
			Diagnostics.Log(this.name + " > LaunchAttackOnTarget");
		}
		if (this.attackVFX != null)
		{
			this.attackVFX.Play(true);
		}
		if (this.audioEmitter != null && !string.IsNullOrEmpty(sfxPath))
		{
			this.audioEmitter.PlayEvent(sfxPath);
		}
		if (ActiveAttackType != null && ActiveAttackType.UseProjectile)
		{
			// The projectile has no parent, so it is not moved or recycled with the attacker.
			GameObject gameObject = this.goPoolManager.Instantiate(this.projectilePfb, GetProjectileLaunchPosition(), tfm.rotation, null);
			AttackProjectile projCpnt = gameObject.GetComponent<AttackProjectile>();
			if (this.NetSyncElement.IsOwnedByLocalPlayer())
			{
				// Only the owner subscribes, so a projectile hit deals damage once, not once per
				// peer.
				projCpnt.OnHit += this.OnProjectileHitTarget;
			}
			projCpnt.Init(this.currentAttackTarget, this.currentAttackTargetPosition, ActiveAttackType.Name);
		}
		else
		{
			this.HitTarget(this.currentAttackTarget, this.currentAttackTargetPosition);
		}

		if (CanOverheat)
		{
			this.Heat++;
			// Reaching the maximum starts overheating. For example, HeatMaximum 10 with no cooling
			// overheats on the tenth launch, and attacks then pause for OverheatingDuration.
			if (this.Heat >= SimMB.GetSimPropertyValue(SimulationProperties.HeatMaximum))
			{
				this.IsOverheating = true;
				this.audioEmitter.PlayEvent(this.overheatingSFXName, new object[0]);
				this.overheatingTimer = this.SimMB.GetSimPropertyValue(SimulationProperties.OverheatingDuration);
				if (this.overheatingVFX != null)
					this.overheatingVFX.Play(true);
				this.SetIsAttacking(false);
			}
		}
	}

    protected virtual Vector3 GetProjectileLaunchPosition()
    {
        return tfm.position;
    }

	private void OnProjectileHitTarget(AITarget target, Vector3 targetPosition)
	{
		if (!this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			Diagnostics.LogError(this.name + " > Attacker.OnProjectileHitTarget should only be called on owner side!");
			return;
		}
		this.HitTarget(target, targetPosition, false);
	}

	/// <summary>
	/// Deals one hit to mainTarget, then its on-hit effects, then zone splash unless this hit is
	/// itself splash. isZoneDamage replaces attack power with zoneDamages and stops splash from
	/// chaining.
	/// </summary>
	private void HitTarget(AITarget mainTarget, Vector3 targetPosition, bool directHit = true, bool isZoneDamage = false, float zoneDamages = 0f)
	{
		// Unity's overloaded equality treats a destroyed component as null, so delayed callbacks
		// such as projectile hits stop here.
		if (this == null)
		{
			return;
		}

		if (directHit && this.impactVFX != null)
		{
			this.impactVFX.transform.position = targetPosition;
			this.impactVFX.Play(true);
		}

		// Every peer above plays the impact effect; everything below runs only on the owner.
		if (!this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			return;
		}

		if (this.debug)
		{
			Diagnostics.LogWarning(this.name + " > HitTarget: mainTarget=" + mainTarget.name + " isZoneDamage=" + isZoneDamage + " zoneDamages=" + zoneDamages);
		}

		if (mainTarget != null)
		{
			targetPosition = mainTarget.Tfm.position;
			// dispatch target hit event
			if (this.OnHitTarget != null)
			{
				this.OnHitTarget(mainTarget);
			}

			// change health
			float damages = (isZoneDamage ? zoneDamages : this.GetAttackPower()) / this.SimMB.GetSimPropertyValue(SimulationProperties.AttackHitCount);
			if (mainTarget.HealthCpnt != null && mainTarget.HealthCpnt.IsAlive())
			{
				mainTarget.HealthCpnt.Hit(new AttackInfo			{
					Damages = damages,
					AttackerCategory = uniqueID.GetCategory(),
					AttackerID = (int)uniqueID.ID,
					AttackerPos = tfm.position,
					DisplayHit = true
				});
			}

			// apply self damages
			float selfDamages = this.SimMB.GetSimPropertyValue(SimulationProperties.SelfDamage);
			// Self damage is applied once per hit, so splash hits also cost the attacker health.
			if (selfDamages > 0f && this.HealthCpnt != null && this.HealthCpnt.IsAlive())
			{
				this.HealthCpnt.Hit(new AttackInfo(){
					Damages = selfDamages,
					AttackerCategory = uniqueID.GetCategory(),
					AttackerID = (int)uniqueID.ID,
					AttackerPos = tfm.position,
					DisplayHit = true
				});
			}

			// inflict trouble or poison
			if (this.ActiveAttackType != null)
			{
				if (this.ActiveAttackType.InflictTrouble)
				{
					mainTarget.InflictTrouble(this.Level);
				}
				else
				{
					float inflictTroubleChance = this.SimMB.GetSimPropertyValue(SimulationProperties.InflictTroubledChance);
					// Random.Range with integers returns 0 to 99, so a chance of 25 succeeds on 25
					// of 100 rolls.
					if (inflictTroubleChance > 0f && UnityEngine.Random.Range(0, 100) < inflictTroubleChance)
					{
						mainTarget.InflictTrouble(4);
					}
				}
				if (this.ActiveAttackType.InflictPoison)
				{
					mainTarget.InflictPoison(this.Level);
				}
				else
				{
					float inflictPoisonChance = this.SimMB.GetSimPropertyValue(SimulationProperties.InflictPoisonChance);
					if (inflictPoisonChance > 0f && UnityEngine.Random.Range(0, 100) < inflictPoisonChance)
					{
						mainTarget.InflictPoison(4);
					}
				}
				// The modifier is added only if the target's simulation object does not already
				// carry its name as a tag, so repeat hits do not stack it. The descriptor is
				// looked up once and cached on the config.
				if (!string.IsNullOrEmpty(this.ActiveAttackType.SimulationModifierName) && mainTarget.SimMB != null && !mainTarget.SimMB.GetSimObj().Tags.Contains(this.ActiveAttackType.SimulationModifierName))
				{
					if (this.ActiveAttackType.SimulationModifier == null)
					{
						this.ActiveAttackType.SimulationModifier = SimMonoBehaviour.GetDBDescriptorByName(this.ActiveAttackType.SimulationModifierName);
					}
					mainTarget.SimMB.AddSimDescriptor(this.ActiveAttackType.SimulationModifier, true);
				}
			}

			// inflict attack burn damage
			float attackBurnDamages = this.SimMB.GetSimPropertyValue(SimulationProperties.AttackBurnDamage);
			float attackBurnDuration = this.SimMB.GetSimPropertyValue(SimulationProperties.AttackBurnDuration);
			if (attackBurnDamages > 0f && attackBurnDuration > 0f)
			{
				mainTarget.InflictAttackBurn(attackBurnDamages, attackBurnDuration, this.attackTypeConfig.Name);
			}

			if (!isZoneDamage)
			{
				this.ApplyZoneDamagesInRoom(mainTarget, directHit, mainTarget.GetCurrentRoom(), 0f, 0f);
			}
		}
	}

	/// <summary>
	/// Splash power of zero or less skips the category. mainTarget is excluded, and each target in
	/// range receives a zone hit through its first AITarget. The distance check compares squared
	/// distance from mainTarget with radius squared.
	/// </summary>
	private void ApplyZoneDamagesOnTargets<T>(AITarget mainTarget, bool directHit, List<T> zoneTargets, float zoneRadius, float zoneAttackPower) where T : SimMonoBehaviour
	{
		if (zoneAttackPower <= 0f)
		{
			return;
		}
		for (int i = 0; i < zoneTargets.Count; i++)
		{
			int count = zoneTargets.Count;
			T t = zoneTargets[i];
			if (t == null)
			{
				continue;
			}
			if (t == mainTarget)
			{
				continue;
			}
			if (zoneRadius < 0f || this.dungeon.GetSqrDistance(mainTarget.Tfm.position, t.transform.position) <= zoneRadius * zoneRadius)
			{
				AITarget[] components = t.GetComponents<AITarget>();
				if (components.Length > 0)
				{
					AITarget zoneTarget = components[0];
					this.HitTarget(zoneTarget, zoneTarget.Tfm.position, directHit, true, zoneAttackPower);
				}
			}
			// If a hit changed the list, for example by removing a killed target, the index steps
			// back so the element that moved into slot i is still visited.
			if (zoneTargets.Count != count)
			{
				i--;
			}
		}
	}

	/// <summary>
	/// Disables further attacks, stops the current one and returns pooled effects so they do not
	/// stay on the dead unit.
	/// </summary>
	private void OnDeath(ulong attackerOwnerPlayerID)
	{
		this.CanAttack = false;

		this.StopAttack();

		if (this.heatBar != null)
		{
			this.heatBar.HideBar();
		}
		if (this.overheatingVFX != null)
			this.goPoolManager.Recycle(this.overheatingVFX.gameObject);
		if (this.impactVFX != null)
			this.goPoolManager.Recycle(this.impactVFX.gameObject);
		if (this.attackVFX != null)
			this.goPoolManager.Recycle(this.attackVFX.gameObject);
	}

	/// <summary>
	/// The loop sound follows the config from Init, not ActiveAttackType. It starts only if not
	/// already playing and stops only if it is playing.
	/// </summary>
	private void SetIsAttacking(bool isAttacking)
	{
		if (attackTypeConfig != null && !string.IsNullOrEmpty(attackTypeConfig.AttackLoopSFXPath))
		{
			if (isAttacking)
			{
				if (this.attackLoopSFX == null || !this.audioService.IsEventPlaying(this.attackLoopSFX))
				{
					this.attackLoopSFX = this.audioEmitter.PlayEvent(attackTypeConfig.AttackLoopSFXPath);
				}
			}
			else if (this.attackLoopSFX != null && this.audioService.IsEventPlaying(this.attackLoopSFX))
			{
				this.audioEmitter.StopEvent(this.attackLoopSFX, true);
			}
		}
	}

	/// <summary>
	/// Starts a random self-destruct countdown between the min and max delay properties, only for
	/// self-destruct configs and only if no countdown is already running.
	/// </summary>
	public void CheckSelfDestruct()
	{
		if (attackTypeConfig != null && attackTypeConfig.SelfDestruct && this.selfDestructTimer <= 0f)
		{
			this.selfDestructTimer = RandomGenerator.RangeFloat(this.SimMB.GetSimPropertyValue(SimulationProperties.SelfDestructDelayMin), this.SimMB.GetSimPropertyValue(SimulationProperties.SelfDestructDelayMax));
		}
	}
}
