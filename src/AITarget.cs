/*
 * Marks a game object as something AI can act on and files it in a static registry of active
 * targets, keyed by its type and interaction. Init builds that key and registers the target,
 * UpdateType moves it to a new key, and death takes it out of the registry. Actor assignment,
 * status effects and burns are broadcast as RPCs that identify this target. The RPC_Do methods
 * hold the matching local changes. Awake must run before Init and any RPC, because both use the
 * components and services it caches.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class AITarget : MonoBehaviour
{
	/// <summary>
	/// Raised by RPC_DoSetActor after a new actor has been accepted; clearing the actor does not
	/// raise it.
	/// </summary>
	public event AITarget.SetActorHandler OnActorChanged;

	public Transform Tfm { get; private set; }

	public Health HealthCpnt { get; set; }

	public RoomElement RoomElement { get; private set; }

	public bool IsActive { get; private set; }

	public AITargetType Type
	{
		get
		{
			return this.type;
		}
	}

	public AIInteraction Interaction
	{
		get
		{
			return this.interaction;
		}
	}

	public StaticString TargetKey { get; private set; }

	public SimMonoBehaviour SimMB { get; private set; }

	public bool UniqueActor
	{
		get
		{
			return this.uniqueActor;
		}
	}

	public UniqueIDNetSyncElement NetSyncElement { get; private set; }

	public AI Actor { get; private set; }

	public UniqueID UniqueID { get; private set; }

	public Mob Mob
	{
		get
		{
			return this.mob;
		}
	}

	public static StaticString GetTargetKey(AITarget target)
	{
		return AITarget.GetTargetKey(target.Type, target.Interaction);
	}

	/// <summary>
	/// Joins both enum values as integers, so type 3 with interaction 1 gives "3_1". Targets that
	/// share both values share one registry list.
	/// </summary>
	public static StaticString GetTargetKey(AITargetType type, AIInteraction interaction)
	{
		return string.Format("{0}_{1}", (int)type, (int)interaction);
	}

	/// <summary>
	/// Creates an empty list for an unknown key, then returns the registry's own list, so any
	/// change a caller makes to it changes the registry.
	/// </summary>
	public static List<AITarget> GetActiveTargets(StaticString targetKey)
	{
		AITarget.AssertTargetTypeIsDefined(targetKey);
		return AITarget.activeTargetsByKey[targetKey];
	}

	/// <summary>
	/// Empties the registry only; each target keeps its IsActive flag.
	/// </summary>
	public static void ClearActiveTargets()
	{
		AITarget.activeTargetsByKey.Clear();
	}

	/// <summary>
	/// TargetKey has to be set before SetActive, because activation files the target under that
	/// key. A Health component, if present, later deactivates the target through OnDeath.
	/// </summary>
	public void Init(bool isActive = true)
	{
		if (this.type == AITargetType.SelfDestruct)
		{
			Diagnostics.LogError(base.name + " > AI target type undefined!", new object[0]);
		}
		this.TargetKey = AITarget.GetTargetKey(this);
		this.SetActive(isActive);
		if (this.HealthCpnt != null)
		{
			Health healthCpnt = this.HealthCpnt;
			healthCpnt.OnDeath += this.OnDeath;
		}
	}

	public void Init(bool isActive, AITargetType forcedType)
	{
		this.type = forcedType;
		this.Init(isActive);
	}

	/// <summary>
	/// Sets the interaction first, so the key built in the main Init uses it.
	/// </summary>
	public void Init(AITargetType type, AIInteraction interaction)
	{
		this.interaction = interaction;
		this.Init(true, type);
	}

	/// <summary>
	/// An active target is taken out under its old key and put back under the new one. If the type
	/// changed while the target was still listed, it would stay in the old list, and
	/// SetActive(false) would then look in the wrong one.
	/// </summary>
	public void UpdateType(AITargetType newType)
	{
		if (this.type == newType)
		{
			return;
		}
		bool wasActive = this.IsActive;
		if (wasActive)
		{
			this.SetActive(false);
		}
		this.type = newType;
		this.TargetKey = AITarget.GetTargetKey(this);
		if (wasActive)
		{
			this.SetActive(true);
		}
	}

	/// <summary>
	/// The payload is the unique ID category and number, the target key and the RPC code, then args
	/// nested as one array element. The four send methods differ only in who receives the message.
	/// </summary>
	public void SendRPCToAll(AITargetRPC rpc, params object[] args)
	{
		this.gameNetManager.SendRPCToAll(RPCProxyName.AITarget_RPC, new object[]
		{
			this.UniqueID.GetCategory(),
			this.UniqueID.ID,
			this.TargetKey,
			(int)rpc,
			args
		});
	}

	public void SendRPCToOthers(AITargetRPC rpc, params object[] args)
	{
		this.gameNetManager.SendRPCToOthers(RPCProxyName.AITarget_RPC, new object[]
		{
			this.UniqueID.GetCategory(),
			this.UniqueID.ID,
			this.TargetKey,
			(int)rpc,
			args
		});
	}

	public void SendRPCToServer(AITargetRPC rpc, params object[] args)
	{
		this.gameNetManager.SendRPCToServer(RPCProxyName.AITarget_RPC, new object[]
		{
			this.UniqueID.GetCategory(),
			this.UniqueID.ID,
			this.TargetKey,
			(int)rpc,
			args
		});
	}

	public void SendRPCToPlayer(ulong playerID, AITargetRPC rpc, params object[] args)
	{
		this.gameNetManager.SendRPCToPlayer(playerID, RPCProxyName.AITarget_RPC, new object[]
		{
			this.UniqueID.GetCategory(),
			this.UniqueID.ID,
			this.TargetKey,
			(int)rpc,
			args
		});
	}

	/// <summary>
	/// The request is broadcast only when the actor is unique or no actor is set yet; otherwise
	/// nothing happens. The stamp is the synced time rounded to two decimals, and RPC_DoSetActor
	/// uses it to settle competing requests.
	/// </summary>
	public void SetActor(AI actor)
	{
		if (this.Actor == actor)
		{
			Diagnostics.LogWarning(base.name + " > SetActor: current actor is already " + actor.name, new object[0]);
			return;
		}
		if (this.uniqueActor || this.Actor == null)
		{
			this.SendRPCToAll(AITargetRPC.DoSetActor, new object[]
			{
				actor.UniqueID.GetCategory(),
				actor.UniqueID.ID,
				this.timeSyncManager.Time.RoundWithDecimals(2)
			});
		}
	}

	private void RPC_DoSetActor(StaticString actorCategory, int actorID, float netTime)
	{
		UniqueIDGetError uniqueIDGetError;
		// If the actor is already destroyed, this is logged as info. Any other lookup failure is
		// logged as an error.
		this._actorUniqueComp = UniqueIDManager.Get(actorCategory, actorID, out uniqueIDGetError, false);
		if (this._actorUniqueComp == null)
		{
			if (uniqueIDGetError == UniqueIDGetError.ObjectIsNull)
			{
				Diagnostics.Log("{0} > RPC_DoSetActor: Unable to find actor {1}#{2} (already dead&destroyed)", new object[]
				{
					base.name,
					actorCategory,
					actorID
				});
			}
			else
			{
				Diagnostics.LogError("{0} > RPC_DoSetActor: Unable to find actor {1}#{2} (error={3})", new object[]
				{
					base.name,
					actorCategory,
					actorID,
					uniqueIDGetError
				});
			}
			return;
		}
		this._actor = this._actorUniqueComp.GetComponent<AI>();
		if (this._actor == null)
		{
			Diagnostics.LogError(base.name + " > RPC_DoSetActor: Unable to find actor's AI component", new object[0]);
			return;
		}
		if (this.Actor == this._actor && this.uniqueActor)
		{
			Diagnostics.LogWarning(base.name + " > RPC_DoSetActor: current actor is already " + this._actor.name, new object[0]);
			return;
		}
		// For a unique actor the earliest stamp wins. With an actor set at 10.5, a request stamped
		// 10.75 is rejected and one stamped 10.25 replaces it. The rejection is logged as info
		// when the current actor is owned locally and the newcomer is not, and as an error in
		// every other case.
		if (this.uniqueActor && this.Actor != null && this.actorSetTime < netTime)
		{
			if (this.Actor.NetSyncElement.IsOwnedByLocalPlayer() && !this._actor.NetSyncElement.IsOwnedByLocalPlayer())
			{
				Diagnostics.Log("{0} > AITarget({1}/{2}).RPC_DoSetActor({3}): another unique actor is already set! ({4} @ {5})", new object[]
				{
					base.name,
					this.type.ToString(),
					this.interaction,
					this._actor.name,
					this.Actor.name,
					this.actorSetTime
				});
			}
			else
			{
				Diagnostics.LogError("{0} > AITarget({1}/{2}).RPC_DoSetActor({3}): another unique actor is already set! ({4} @ {5})", new object[]
				{
					base.name,
					this.type.ToString(),
					this.interaction,
					this._actor.name,
					this.Actor.name,
					this.actorSetTime
				});
			}
			return;
		}
		this.Actor = this._actor;
		this.actorSetTime = netTime;
		if (this.OnActorChanged != null)
		{
			this.OnActorChanged();
		}
	}

	/// <summary>
	/// Broadcast only when an actor is set locally; each peer then clears it in RPC_DoUnsetActor.
	/// </summary>
	public void UnsetActor()
	{
		if (this.Actor == null)
		{
			return;
		}
		this.SendRPCToAll(AITargetRPC.DoUnsetActor, new object[0]);
	}

	private void RPC_DoUnsetActor()
	{
		if (this.Actor == null)
		{
			return;
		}
		this.Actor = null;
	}

	public Room GetCurrentRoom()
	{
		return this.RoomElement.ParentRoom;
	}

	public virtual Vector3 GetPosition()
	{
		return this.Tfm.position;
	}

	/// <summary>
	/// Only a real change of state does anything, so repeating the same value changes nothing.
	/// Deactivation removes the target under its current TargetKey.
	/// </summary>
	public void SetActive(bool active)
	{
		if (!this.IsActive && active)
		{
			AITarget.AssertTargetTypeIsDefined(this.TargetKey);
			AITarget.activeTargetsByKey[this.TargetKey].Add(this);
			this.IsActive = true;
		}
		else if (this.IsActive && !active)
		{
			AITarget.activeTargetsByKey[this.TargetKey].Remove(this);
			this.IsActive = false;
		}
	}

	public virtual bool CanBeAttacked()
	{
		return this.interaction == AIInteraction.Attack || this.interaction == AIInteraction.Follow;
	}

	public virtual bool CanBeFollowedBy(AI ai)
	{
		return false;
	}

	public bool IsHero()
	{
		return this.Type == AITargetType.ShortRangeHero || this.Type == AITargetType.LongRangeHero || this.Type == AITargetType.HeroWithCrystal;
	}

	public void InflictTrouble(int attackerLevel = 1)
	{
		this.SendRPCToAll(AITargetRPC.DoInflictTrouble, new object[]
		{
			attackerLevel
		});
	}

	/// <summary>
	/// Level 2 adds the descriptor "Mob_Troubled_LVL2".
	/// </summary>
	private void RPC_DoInflictTrouble(int attackerLevel)
	{
		this.SimMB.AddSimDescriptor("Mob_Troubled_LVL" + attackerLevel, true);
	}

	public void InflictPoison(int attackerLevel)
	{
		this.SendRPCToAll(AITargetRPC.DoInflictPoison, new object[]
		{
			attackerLevel
		});
	}

	private void RPC_DoInflictPoison(int attackerLevel)
	{
		this.SimMB.AddSimDescriptor("Poison_LVL" + attackerLevel, true);
	}

	public void InflictAttackBurn(float damages, float duration, StaticString attackTypeName)
	{
		// Nothing is sent when either value is zero.
		if (damages == 0f || duration == 0f)
		{
			return;
		}
		this.SendRPCToAll(AITargetRPC.DoInflictAttackBurn, new object[]
		{
			damages,
			duration,
			attackTypeName
		});
	}

	/// <summary>
	/// Builds an AttackBurn descriptor named after the attack type. It carries a Duration property,
	/// adds the damages to DamageOverTime and adds 1 to the attack type's burn-suffix property.
	/// </summary>
	private void RPC_DoInflictAttackBurn(float damages, float duration, StaticString attackTypeName)
	{
		SimulationDescriptor simDescriptor = new SimulationDescriptor();
		SimulationPropertyDescriptor[] propertyDescriptors = new SimulationPropertyDescriptor[]
		{
			new SimulationPropertyDescriptor((string)SimulationProperties.Duration, duration)
		};
		SimulationModifierDescriptor[] modifierDescriptors = new SimulationModifierDescriptor[]
		{
			new SimulationModifierDescriptors.SingleSimulationModifierDescriptor((string)SimulationProperties.DamageOverTime, SimulationModifierDescriptor.ModifierOperation.Addition, damages),
			new SimulationModifierDescriptors.SingleSimulationModifierDescriptor((string)attackTypeName + (string)SimulationProperties.AttackBurnSuffix, SimulationModifierDescriptor.ModifierOperation.Addition, 1f)
		};
		simDescriptor.Load(attackTypeName.ToString(), "AttackBurn", propertyDescriptors, modifierDescriptors);
		this.SimMB.AddSimDescriptor(simDescriptor, true);
	}

	/// <summary>
	/// Destroy removes only this component, not the game object, and Unity carries it out at the
	/// end of the frame.
	/// </summary>
	protected virtual void Awake()
	{
		this.HealthCpnt = base.GetComponent<Health>();
		this.RoomElement = base.GetComponent<RoomElement>();
		this.UniqueID = base.GetComponent<UniqueID>();
		this.SimMB = base.GetComponent<SimMonoBehaviour>();
		this.mob = base.GetComponent<Mob>();
		this.NetSyncElement = base.GetComponent<UniqueIDNetSyncElement>();
		this.Tfm = base.transform;
		this.timeSyncManager = Services.GetService<ITimeSynchronizationService>();
		this.gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
		Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
		if (!string.IsNullOrEmpty(dungeon.ShipConfig.ForbiddenAITarget) && dungeon.ShipConfig.ForbiddenAITarget == this.Interaction.ToString())
		{
			UnityEngine.Object.Destroy(this);
		}
	}

	protected virtual void Start()
	{
		// Unity's implicit bool on objects turns the RoomElement into true only when that
		// component exists, so only then does the target start active.
		if (this.autoInitOnStart)
		{
			this.Init(base.GetComponent<RoomElement>());
		}
	}

	/// <summary>
	/// Never fails; a missing list is simply created.
	/// </summary>
	private static void AssertTargetTypeIsDefined(StaticString targetKey)
	{
		if (!AITarget.activeTargetsByKey.ContainsKey(targetKey))
		{
			AITarget.activeTargetsByKey[targetKey] = new List<AITarget>();
		}
	}

	private void OnDeath(ulong attackerOwnerPlayerID)
	{
		this.SetActive(false);
	}

	[SerializeField]
	protected AITargetType type;

	[SerializeField]
	protected AIInteraction interaction;

	[SerializeField]
	protected bool uniqueActor;

	[SerializeField]
	protected bool autoInitOnStart;

	/// <summary>
	/// Synced time at which the current actor was accepted.
	/// </summary>
	protected float actorSetTime;

	private GameNetworkManager gameNetManager;

	private ITimeSynchronizationService timeSyncManager;

	/// <summary>
	/// One registry shared by every instance.
	/// </summary>
	private static Dictionary<StaticString, List<AITarget>> activeTargetsByKey = new Dictionary<StaticString, List<AITarget>>();

	private Mob mob;

	/// <summary>
	/// Scratch references that RPC_DoSetActor overwrites on each call.
	/// </summary>
	private Component _actorUniqueComp;

	private AI _actor;

	public delegate void SetActorHandler();
}
