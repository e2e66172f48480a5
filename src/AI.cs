/*
 * Abstract base for an agent that repeatedly picks one target and hands the chosen interaction to
 * subclass methods (Attack, Loot, Operate, Repair, Defend). Awake caches sibling components, the
 * Dungeon and the game event service. Init runs on the owner side only: it loads the config
 * through UpdateAIType, hooks game-stopped and death events, and starts the tick loop. TickAI
 * reschedules itself with Invoke and scans the config groups from highest weight to lowest. It
 * scores each target with its config's heuristic, applies room and actor preferences, and then
 * claims the winner by setting itself as its actor. The underscore fields are per-tick scratch
 * state shared between TickAI's nested loops.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;

public abstract class AI : MonoBehaviour
{
	/// <summary>
	/// When false, TickAI drops its current target each tick instead of choosing a new one; Init
	/// sets it true and a missing config sets it false.
	/// </summary>
	[SerializeField]
	protected bool isActive;
	
	[SerializeField]
	protected bool debug;
	
	// Components
	protected Health healthCpnt;
	protected Mover moverCpnt;
	protected Attacker attackerCpnt;
	protected SimMonoBehaviour simMB;
	protected Dungeon dungeon;
	protected RoomElement roomElement;
	protected IGameEventService gameEventManager;	

	protected AIConfig aiConfig;	
	
	[SerializeField]
	private float normalTickPeriod;

	[SerializeField]
	private float slowTickPeriod;
	
	/// <summary>
	/// While false and the mover is moving, TickAI drops the target on every tick, except when the
	/// current room equals moveInterruptionAllowedRoom.
	/// </summary>
	private bool isMoveInterruptionAllowed;
	private Room moveInterruptionAllowedRoom;
	
	private bool isDungeonAttacker;
	
	// List of interaction config lists, in decresed order of weight
	private List< List<AITargetInteractionConfig> > sortedTargetInteractionConfigs;

	// Dictionary for target interaction config lookup
	protected Dictionary<StaticString, AITargetInteractionConfig> targetInteractionConfigsByKey;

	/// <summary>
	/// Set once the AI has been sent to its room centre with no target, so that move is issued only
	/// on the change to idle, not on every tick.
	/// </summary>
	private bool isIdle;
	/// <summary>
	/// Delay used for every rescheduled tick; SetNormalTickPeriod and SetSlowTickPeriod change it,
	/// and the change applies from the next Invoke.
	/// </summary>
	private float tickPeriod;
	private string aiConfigName;
	/// <summary>
	/// Room picked by UpdatePopulatedRoomTarget; its weight at pick time is stored so TickAI can
	/// re-pick when that weight changes.
	/// </summary>
	private Room chosenPopulatedRoom;
	private float chosenPopulatedRoomWeight;
	private AITargetInteractionConfig mostPopulatedRoomConfig;

	/// <summary>
	/// Working values of TickAI, overwritten during each tick and not meaningful between ticks.
	/// </summary>
	private Room _currentRoom;
	private AITarget _bestTarget;
	private AITarget _target;
	private AITargetInteractionConfig _targetInteractionConfig;
	private Room _targetRoom;
	private List<AITargetInteractionConfig> _targetInteractionConfigs;
	private StaticString _interactionKey;
	private List<AITarget> _interactionTargets;
	private AITarget _interactionTarget;

	/// <summary>
	/// Candidates of the weight group being scanned; cleared at the start of each group.
	/// </summary>
	protected List<AITarget> _targets = new List<AITarget>();

    public delegate void TargetChangedEventHandler(AITarget previousTarget, AITarget newTarget);

    /// <summary>
    /// Raised with the old and new target before the old target's actor is released;
    /// StopCurrentInteraction passes null as the new target.
    /// </summary>
    public event TargetChangedEventHandler OnTargetChanged;
	
	public bool IsActive
	{
		get {
			return this.isActive;
		}
		set {
			this.isActive = value;
		}
	}

	public SimMonoBehaviour SimMB
	{
		get {
			return this.simMB;
		}
	}

    public AITarget CurrentTarget { get; private set; }

    public UniqueID UniqueID { get; private set; }

	/// <summary>
	/// Setting the name also derives AIConfigBaseName by removing "_Elite", e.g. "Guard_Elite"
	/// gives "Guard", so elite and normal variants share a base name.
	/// </summary>
	public string AIConfigName
	{ 
		get {
			return this.aiConfigName;
		}
		private set {
			this.aiConfigName = value;
			this.AIConfigBaseName = this.aiConfigName.Replace("_Elite", string.Empty);
		}
	}

	public string AIConfigBaseName { get; private set; }

	public UniqueIDNetSyncElement NetSyncElement { get; private set; }

	/// <summary>
	/// Must run on the owning peer; elsewhere it logs an error and returns with nothing
	/// initialised, so no tick ever starts.
	/// </summary>
	public virtual void Init(string classDescName, bool autoStartAI = true)
	{
		if (!this.NetSyncElement.IsOwnedByLocalPlayer()) {
			Diagnostics.LogError(this.name + " > AI.Init should only be called on owner side!");
			return;
		}

		this.isActive = true;
		this.isMoveInterruptionAllowed = true;

		this.SetNormalTickPeriod();

		// Each Init call adds this handler; OnDestroy removes it.
		this.gameEventManager.OnGameStopped += this.OnGameStopped;
		
		if (this.healthCpnt != null) {
			this.healthCpnt.OnDeath += this.OnDeath;
		}
		
		// Can deactivate the AI if no config matches classDescName, but the steps below still run.
		UpdateAIType(classDescName);

		// Init Populated room
	    if (this.targetInteractionConfigsByKey != null)
		{
		    // Only the first MostPopulatedRoom config in dictionary value order is kept and used
		    // for room selection.
		    foreach (AITargetInteractionConfig cfg in this.targetInteractionConfigsByKey.Values)
			{
			    if (cfg.Heuristic == AIHeuristic.MostPopulatedRoom)
				{
				    this.mostPopulatedRoomConfig = cfg;
				    this.UpdatePopulatedRoomTarget();
				    break;
				}
			}
		}

		// Start tick
		if (autoStartAI) {
			// Callers that pass false must call StartAI themselves, or TickAI never runs.
			StartAI();
		}
	}

	public void SetNormalTickPeriod()
	{
		this.tickPeriod = this.normalTickPeriod;
	}

	public void SetSlowTickPeriod()
	{
		this.tickPeriod = this.slowTickPeriod;
	}

	/// <summary>
	/// Builds sortedTargetInteractionConfigs as groups of equal weight, highest first, plus a
	/// lookup by target key. Weights 5, 3, 5, 1 give the groups [5, 5], [3], [1].
	/// </summary>
	public void UpdateAIType(string classDescName)
	{
		this.aiConfig = Databases.GetDatabase<AIConfig>(false).GetValue(classDescName);

		// On a missing config the earlier lists stay as they were and only isActive changes.
		if (this.aiConfig == null)
		{
			Diagnostics.Log("{0} > No {1} AIConfig found: deactivated AI", new object[] { this.name, classDescName });
			
			this.isActive = false;

			return;
		}

		// Build sorted target interaction config lists
		this.sortedTargetInteractionConfigs = new List< List<AITargetInteractionConfig> >();
		// Dictionary.Add throws if two configs return the same target key.
		this.targetInteractionConfigsByKey 	= new Dictionary<StaticString, AITargetInteractionConfig>();
		// Sorting a clone leaves the config's own array order untouched.
		AITargetInteractionConfig[] cfgs = (AITargetInteractionConfig[]) this.aiConfig.AITargetInteractionConfigs.Clone();
		// Negated comparison sorts by descending weight.
		Array.Sort(cfgs,
					delegate(AITargetInteractionConfig cfg, AITargetInteractionConfig prevCfg)
					{
						return -cfg.Weight.CompareTo(prevCfg.Weight);
					});

		// Starts at Infinity so the first config opens a new group.
		float prevWeight = Mathf.Infinity;
		foreach (AITargetInteractionConfig cfg in cfgs) 
		{
			// Configs are sorted, so equal weights are adjacent and can join the last group.
			if (cfg.Weight == prevWeight)
			{
				// Add to the last list!
				this.sortedTargetInteractionConfigs[this.sortedTargetInteractionConfigs.Count-1].Add(cfg);
			}
			else
			{
				this.sortedTargetInteractionConfigs.Add( new List<AITargetInteractionConfig>() {cfg} );
			}
			
			this.targetInteractionConfigsByKey.Add(cfg.GetTargetKey(), cfg);
			
			prevWeight = cfg.Weight;
		}
		
		// Assigned last, so the name is updated only when the config loaded.
		this.AIConfigName = classDescName;
	}

	/// <summary>
	/// The first tick waits a random time between 0 and tickPeriod, which spreads the first ticks
	/// of agents started together.
	/// </summary>
	public void StartAI()
	{
		if (!this.NetSyncElement.IsOwnedByLocalPlayer()) {
			Diagnostics.LogError(this.name + " > AI.TickAI should only be called on owner side!");
			return;
		}

		base.Invoke("TickAI", RandomGenerator.RangeFloat(0.0f, this.tickPeriod));
	}

	public void AllowMoveInterruption(bool allowed, Room moveInterruptionAllowedRoom)
	{
		this.isMoveInterruptionAllowed = allowed;
		this.moveInterruptionAllowedRoom = moveInterruptionAllowedRoom;
	}

	public Room GetCurrentRoom()
	{
		return this.roomElement.ParentRoom;
	}

	protected abstract void Attack(AITarget target, bool canAttack = true);

	protected abstract void Loot(AITarget target);

	protected abstract void Operate(AITarget target);

	protected abstract void Repair(AITarget target);
	
	protected abstract void Defend(AITarget target);

	/// <summary>
	/// Any of these components may be absent; Mover and Attacker are null-checked before use.
	/// </summary>
	protected virtual void Awake() 
	{
		this.healthCpnt 	= base.GetComponent<Health>();
		this.moverCpnt 		= base.GetComponent<Mover>();
		this.attackerCpnt 	= base.GetComponent<Attacker>();
		this.simMB 			= base.GetComponent<SimMonoBehaviour>();
		this.roomElement	= base.GetComponent<RoomElement>();
		this.NetSyncElement = base.GetComponent<UniqueIDNetSyncElement>();
        this.UniqueID       = base.GetComponent<UniqueID>();

		this.dungeon 		= SingletonManager.Get<Dungeon>(true);
		this.gameEventManager = Services.GetService<IGameEventService>();
	}

	/// <summary>
	/// Releases the target's actor slot only if this AI holds it, so another AI's claim is left
	/// alone.
	/// </summary>
	private void StopCurrentInteraction()
	{
		if (this.CurrentTarget != null) {
			if (this.CurrentTarget.Actor == this) {
				this.CurrentTarget.UnsetActor();
			}

			if (this.OnTargetChanged != null) {
				this.OnTargetChanged(this.CurrentTarget, null);
			}
			
			this.CurrentTarget = null;
		}
	}

	/// <summary>
	/// The attacker ID is not used; the AI goes inactive and lets go of its target.
	/// </summary>
	protected virtual void OnDeath(ulong attackerOwnerPlayerID)
	{
		this.isActive = false;
		
		this.StopCurrentInteraction();
	}

	/// <summary>
	/// Runs through Invoke, and every path that gets past the health check reschedules itself at
	/// the end.
	/// </summary>
	private void TickAI()
	{
		if (this.debug) {
			Diagnostics.Log(this.name + " > TickAI: this.isActive=" + this.isActive + " this.isMoveInterruptionAllowed=" + this.isMoveInterruptionAllowed + " this.currentTarget=" + (this.CurrentTarget != null ? this.CurrentTarget.name : "nope"));
		}

		// Only logs; the tick still goes on.
		if (this.isActive && !this.NetSyncElement.IsOwnedByLocalPlayer()) {
			Diagnostics.LogError(this.name + " > AI.TickAI should only be called on owner side!");
		}

		// Returns without rescheduling, so once dead the tick chain stops.
		if (!this.healthCpnt.IsAlive()) {
			return;
		}

		this._currentRoom = this.GetCurrentRoom();

		// Dropping the target here still reaches the reschedule at the end.
		if (!this.isActive || (this.moverCpnt != null && this.moverCpnt.IsMoving && !this.isMoveInterruptionAllowed && this._currentRoom != moveInterruptionAllowedRoom)) {
			
			this.StopCurrentInteraction();

		} else {

			// Starts at negative infinity so any scored target beats the empty state.
			float bestTargetWeight = Mathf.NegativeInfinity;
			this._bestTarget = null;
			
			// A changed population weight in the chosen room triggers a new room pick before
			// scoring.
			if (this.chosenPopulatedRoom != null && this.chosenPopulatedRoom.GetSimPropertyValue(SimulationProperties.PopulationWeight) != this.chosenPopulatedRoomWeight)
			{
				UpdatePopulatedRoomTarget();
			}
                        
			// Iterate over target interaction configs (from the most interesting to the least)
			float targetWeight;
			// Computed at most once per tick, from the group where it is first needed, and kept
			// for later groups.
			AITarget mostLowestMaxHealthTarget = null;

			int sortedTargetInteractionConfigsCount = this.sortedTargetInteractionConfigs.Count;
			for (int j = 0; j < sortedTargetInteractionConfigsCount; j++)
			{
                this._targetInteractionConfigs = this.sortedTargetInteractionConfigs[j];
				// _bestTarget is not reset between groups, so a lower group can still replace a
				// best target found in another room.
				this._targets.Clear();
				
				//get interesting targets in a list
				int targetInteractionConfigsCount = this._targetInteractionConfigs.Count;
				for (int k = 0; k < targetInteractionConfigsCount; k++)
				{
                    this._targetInteractionConfig = this._targetInteractionConfigs[k];

                    // Operate and Repair configs need a capacity of at least 1; otherwise their
                    // targets are not gathered.
                    if (this._targetInteractionConfig.Interaction == AIInteraction.Operate && this.simMB.GetSimPropertyValue(SimulationProperties.OperateCapacity) < 1) {
						continue;
					}
					
					if (this._targetInteractionConfig.Interaction == AIInteraction.Repair && this.simMB.GetSimPropertyValue(SimulationProperties.RepairCapacity) < 1) {
						continue;
					}
					
                    this._interactionKey = this._targetInteractionConfig.GetTargetKey();
                    this._interactionTargets = AITarget.GetActiveTargets(this._interactionKey);		
					
					for (int i = 0; i < this._interactionTargets.Count; i++)
					{
                        this._interactionTarget = this._interactionTargets[i];
														
						// Leaves out null and destroyed targets and this agent's own game object.
						if (this._interactionTarget != null && this._interactionTarget.gameObject != null && this._interactionTarget.gameObject != this.gameObject)
						{
							this._targets.Add(this._interactionTarget);
						}
					}
					
					if (this.debug) {
						Diagnostics.Log(this.name + " > TickAI: " + this._interactionKey + " > " + this._targets.Count + " targets");
					}
				}
                
				// For each interacting target (more or less interesting)
				int targetsCount = this._targets.Count;
				for (int k = 0; k < targetsCount; k++)
				{
                    // Each target's config is found again by its own TargetKey; a key missing from
                    // targetInteractionConfigsByKey makes the indexer throw.
                    this._target = this._targets[k];

					if (this._target == null) {
						continue;
					}

					if (this.debug) {
						Diagnostics.Log(this.name + " > TickAI: target=" + this._target.name);
					}

					// Get the weight of interest for this target
                    this._targetInteractionConfig = this.targetInteractionConfigsByKey[this._target.TargetKey];
                    this._targetRoom = this._target.GetCurrentRoom();

					if(this._targetRoom == null) {
						Diagnostics.LogError("AI.TickAI: {0} > Parent room is NULL!", new object[] { this._target });
						continue;
					} 
					
					// Skip target if the condition is not satisfied
					if ((this._targetInteractionConfig.SameRoomOnly && this._targetRoom != this._currentRoom) || (this._targetInteractionConfig.DifferentRoomOnly && this._targetRoom == this._currentRoom)) 
					{
						// SameRoomOnly and DifferentRoomOnly filter by comparing the target's room
						// with this AI's room.
						continue;
					}
					
					// LocalEntityOnly skips targets owned by another player; a target with no
					// NetSyncElement passes.
					if (this._targetInteractionConfig.LocalEntityOnly && this._target.NetSyncElement != null && !this._target.NetSyncElement.IsOwnedByLocalPlayer())
					{
						continue;
					}
					
					// Compute weight
					switch (this._targetInteractionConfig.Heuristic) 
					{
						// Higher weight wins, so a negated squared distance ranks the closest
						// highest: squared distances 4 and 25 score -4 and -25.
						case AIHeuristic.Closest:
							targetWeight = -this.dungeon.GetSqrDistance(this.transform.position, this._target.Tfm.position);
							break;

						case AIHeuristic.ClosestUnpoisoned:
							targetWeight = -this.dungeon.GetSqrDistance(this.transform.position, this._target.Tfm.position);
							
							if (this._target.SimMB.GetSimPropertyValue(SimulationProperties.Poison) > 0) {
								targetWeight /= 1000.0f;
							}
							break;

						// Sums negated squared distances from the target to the other mobs in its
						// room; others at squared distances 1 and 4 give -5, so tighter groups
						// score higher.
						case AIHeuristic.MostPopularMob:						
							targetWeight = 0;
							
                            Mob myTargetMob = this._target.Mob;
							
                            foreach (Mob mob in this._targetRoom.Mobs) 
							{
								if (mob != null && mob == myTargetMob) {
									continue;
								} else {
									targetWeight += -this.dungeon.GetSqrDistance(this._target.Tfm.position, mob.transform.position);
								}
							}
							break;

						case AIHeuristic.MostPowerfulMob:
							targetWeight = this._target.Mob.Config.DifficultyValue;
							break;

						// Binary score: only the chosen populated room's AITarget gets 1.
						case AIHeuristic.MostPopulatedRoom:
							targetWeight = (this._target == this.chosenPopulatedRoom.AITarget) ? 1.0f : 0.0f;
							break;
							
						// A continue inside this switch moves on to the next target in the loop.
						case AIHeuristic.ClosestFreeTarget:
							targetWeight = -this.dungeon.GetSqrDistance(this.transform.position, this._target.Tfm.position);
							// Set when the target's actor is another AI with this AI's base config
							// name and that actor's config lists at least one interaction.
							bool skip = false;
							if (this._target.Actor != null && this._target.Actor.aiConfig != null)
							{
								for (int l = 0; l < this._target.Actor.aiConfig.AITargetInteractionConfigs.Length; l++)
								{
									if (this._target.Actor != this && this._target.Actor.AIConfigBaseName == this.AIConfigBaseName)
									{
										skip = true;
										break;
									}
								}
							}
							if (skip)
							{
								continue;
							}
							break;
							
						// Only the target with the lowest MaxHealth gets a distance score; the
						// others get float.MinValue, which still ranks above the initial negative
						// infinity.
						case AIHeuristic.ClosestLowestMaxHealth:
							if (mostLowestMaxHealthTarget == null)
							{
								// Ascending order by MaxHealth; targets without SimMB count as -1
								// and so come first.
								mostLowestMaxHealthTarget = this._targets.OrderBy(tar => (tar.SimMB != null) ? tar.SimMB.GetSimPropertyValue(SimulationProperties.MaxHealth) : -1.0f).ElementAt(0);
							}
							if (this._target == mostLowestMaxHealthTarget)
							{
								targetWeight = -this.dungeon.GetSqrDistance(this.transform.position, this._target.Tfm.position);
							}
							else
							{
								targetWeight = float.MinValue;
							}
							break;
							
						// Targets that CanBeFollowedBy rejects are dropped; the rest are scored by
						// distance.
						case AIHeuristic.ClosestFollowable:
							if (this._target.CanBeFollowedBy(this))
							{
								targetWeight = -this.dungeon.GetSqrDistance(this.transform.position, this._target.Tfm.position);
							}
							else
							{
								continue;
							}
							break;
							
						// The current target scores int.MaxValue, above any random 0 to 100 roll,
						// so once chosen it keeps winning.
						case AIHeuristic.Random:
							targetWeight = (this._target == this.CurrentTarget) ? int.MaxValue : RandomGenerator.RangeInt(0, 100);
							break;
							
						// Unknown heuristics score negative infinity and lose to every scored
						// target.
						default:
							Diagnostics.LogError("Invalid heuristic: " + this._targetInteractionConfig.Heuristic);
							targetWeight = Mathf.NegativeInfinity;
							break;
					}
					
					// Keeps the current target when this AI holds it and both share a room. The
					// break ends the scan of this group, and the group check below then ends the
					// whole search.
					if (!this._targetInteractionConfig.DontFavorSameRoom && this._target == this.CurrentTarget && this._target.Actor == this && this._currentRoom == this._targetRoom) {
						if (this.debug) {
							Diagnostics.Log(this.name + " > TickAI: stay on current target");
						}

						this._bestTarget = this._target;
						bestTargetWeight = targetWeight;

						break;
					}
					
					// skip target in another room if using "stay in room" attribute
					bool stayInRoom = this.simMB.GetSimPropertyValue(SimulationProperties.StayInRoom) > 0;

					// If was overrode, can change value regarding this override
					if (this._targetInteractionConfig.OverrideStayInRoom >= 0)
					{
						// A negative override keeps the StayInRoom property; 0 forces false and
						// above 0 forces true.
						stayInRoom = this._targetInteractionConfig.OverrideStayInRoom > 0;
					}

					// A skipped target here never changes _bestTarget.
					if (stayInRoom && this._targetRoom != this._currentRoom)
					{
						if (this.debug) {
							Diagnostics.Log(this.name + " > TickAI: stay in room => skip");
						}
					} else if (this._target.UniqueActor && this._target.Actor != null && this._target.Actor != this) {
						//look for the best guy to replace
						if (this._target.Interaction == AIInteraction.Operate && this.simMB.GetSimPropertyValue(SimulationProperties.OperateWit) > this._target.Actor.SimMB.GetSimPropertyValue(SimulationProperties.OperateWit))
						{
							// A target held by another AI is taken only when this AI has more
							// OperateWit or RepairWit than that actor, and then regardless of
							// weight.
							this._bestTarget = this._target;
							bestTargetWeight = targetWeight;
						}
						else if (this._target.Interaction == AIInteraction.Repair && this.simMB.GetSimPropertyValue(SimulationProperties.RepairWit)  > this._target.Actor.SimMB.GetSimPropertyValue(SimulationProperties.RepairWit))
						{
							this._bestTarget = this._target;
							bestTargetWeight = targetWeight;
						}
					} else if (this._bestTarget == null) {
						// The first target that passes the filters becomes best whatever its
						// weight.
						if (this.debug) {
							Diagnostics.Log(this.name + " > TickAI: First target found");
						}
						
						this._bestTarget = this._target;
						bestTargetWeight = targetWeight;
					} else if (!this._targetInteractionConfig.IgnoreSameRoomPriority && this._bestTarget.GetCurrentRoom() != this._currentRoom && this._targetRoom == this._currentRoom) {
						if (this.debug) {
							Diagnostics.Log(this.name + " > TickAI: Same room = best target");
						}
						
						this._bestTarget = this._target;
						bestTargetWeight = targetWeight;
					} else if (this._targetRoom == this._currentRoom && this._bestTarget.Actor != null && this._bestTarget.Actor != this && this._target.Actor == null && !this._targetInteractionConfig.IgnoreFreeTargetPriority) {
						if (this.debug) {
							Diagnostics.Log(this.name + " > TickAI: Free target = best target");
						}
						
						this._bestTarget = this._target;
						bestTargetWeight = targetWeight;
					} else if (targetWeight > bestTargetWeight) {
						// Higher weight alone cannot move the choice from a same-room best to a
						// target in another room.
						if (this._targetInteractionConfig.IgnoreSameRoomPriority || this._targetRoom == this._currentRoom || this._bestTarget.GetCurrentRoom() != this._currentRoom) {
							if (this.debug) {
								Diagnostics.Log(this.name + " > TickAI: Highest weight target = best target");
							}
							
							this._bestTarget = this._target;
							bestTargetWeight = targetWeight;
						}
					}
				}
				
				// If same room target found in the current sort list, use it
				if (this._bestTarget != null && (this._bestTarget.GetCurrentRoom() == this._currentRoom || this.targetInteractionConfigsByKey[this._bestTarget.TargetKey].IgnoreSameRoomPriority)) {
					// A best target in the current room, or one whose config ignores room
					// priority, ends the search, so lower-weight groups are not scanned.
					if (debug) {
						Diagnostics.Log(this.name + " > TickAI: Target found in current room, go for it!");
					}

					// Otherwise the next lower-weight group is scanned, keeping the current best
					// and its weight.
					break;
				}
			}

			// Target changed
			if (this.CurrentTarget != this._bestTarget) {
				// Listeners are notified before the previous target's actor slot is released.
				if (this.OnTargetChanged != null) {
					this.OnTargetChanged(this.CurrentTarget, this._bestTarget);
				}

				// Release only a claim this AI holds.
				if (this.CurrentTarget != null && this.CurrentTarget.Actor == this) {
					this.CurrentTarget.UnsetActor();
				}
			}
			
			// Assigned even when unchanged, so a null best target clears the current target.
			this.CurrentTarget = this._bestTarget;
			
			// Stop current attack
			if (this.CurrentTarget == null || this.CurrentTarget.Interaction != AIInteraction.Attack) {
				// A running attack stops whenever the new target is not an Attack interaction.
				if (this.attackerCpnt != null && this.attackerCpnt.Target != null) {
					this.attackerCpnt.StopAttack();
				}
			}

			// Interact
			if (this.CurrentTarget != null) {
				// Set current target
				if (this.CurrentTarget.Actor != this) {
					// Unique actor (operator,...) ?
					if (this.CurrentTarget.UniqueActor && this.CurrentTarget.Actor != null) {
						// Evicting the holder is expected only after the wit comparison above; any
						// other interaction with a held unique target is logged, and SetActor
						// still runs.
						if (this.CurrentTarget.Interaction == AIInteraction.Operate || this.CurrentTarget.Interaction == AIInteraction.Repair) {
							this.CurrentTarget.UnsetActor();
						} else {
							Diagnostics.LogError(this.name + " > AI.TickAI: " + this.CurrentTarget.name + " still has " + this.CurrentTarget.Actor.name + " as actor!");
						}
					}

					this.CurrentTarget.SetActor(this);
				}

				if (this.debug) {
					Diagnostics.LogWarning(this.name + " > " + this.CurrentTarget.Interaction + " " + this.CurrentTarget.name);
				}
				
				// Do current target interaction
				this.isIdle = false;
		
				// Follow reuses Attack with canAttack false.
				switch (this.CurrentTarget.Interaction) {
					case AIInteraction.Follow:
						this.Attack(this.CurrentTarget, false);
						break;
					case AIInteraction.Attack:
						this.Attack(this.CurrentTarget);
						break;
					case AIInteraction.Loot:
						this.Loot(this.CurrentTarget);
						break;
					case AIInteraction.Operate:
						this.Operate(this.CurrentTarget);
						break;
					case AIInteraction.Repair:
						this.Repair(this.CurrentTarget);
						break;
					case AIInteraction.Defend:
						this.Defend(this.CurrentTarget);
						break;
				}
			} else if (!this.isIdle) {
				// Runs once per change to idle because isIdle stays true until a target is found
				// again.
				if (this.moverCpnt != null) 
				{
					if (this._currentRoom != null)
					{
						this.moverCpnt.MoveToPosition(this._currentRoom.CenterPosition);
					} else {
						Diagnostics.LogError("NO CURRENT ROOM?!");
					}
				}
				
				this.isIdle = true;
			}
		}

		// Reschedules with the current tickPeriod.
		base.Invoke("TickAI", this.tickPeriod);
	}
	
	/// <summary>
	/// Keeps rooms with positive PopulationWeight sorted by descending weight and trims them to the
	/// top share. With 7 rooms and a range of 0.3 it keeps ceil(2.1) = 3 rooms.
	/// </summary>
	private void UpdatePopulatedRoomTarget()
	{
		List<Room> rooms = new List<Room>();
		List<Room> dungeonRooms = SingletonManager.Get<Dungeon>(true).OpenedRooms;

		// Rooms with weight 0 or less can never be chosen.
		for (int i = 0; i < dungeonRooms.Count; i++)
		{
			if (dungeonRooms[i].GetSimPropertyValue(SimulationProperties.PopulationWeight) > 0)
			{
				rooms.Add(dungeonRooms[i]);
			}
		}

		// Equal weights are ordered at random, so tied rooms vary between calls.
		rooms.Sort((Room r1, Room r2) =>
                   {
                        float w1 =  r1.GetSimPropertyValue(SimulationProperties.PopulationWeight);
                        float w2 =  r2.GetSimPropertyValue(SimulationProperties.PopulationWeight);

                        int cmp = -w1.CompareTo(w2);
                        if (cmp != 0)
                        {
                            return cmp;
                        }

                        return (RandomGenerator.RangeFloat(0.0f, 1.0f) > 0.5f) ? 1 : -1;
                   });

		// Rounding up keeps at least one room whenever any room qualifies.
		int rangedBestRoomsCount = (int)Mathf.Ceil(rooms.Count * this.mostPopulatedRoomConfig.MostPopulatedRoomSelectionRange);
		
		if (rooms.Count > rangedBestRoomsCount) {
			rooms.RemoveRange(rangedBestRoomsCount, (rooms.Count - rangedBestRoomsCount));
		}
		
		// The current choice is kept while it is still among the top rooms, so it changes only
		// when it drops out.
		if (this.chosenPopulatedRoom == null || !rooms.Contains(this.chosenPopulatedRoom)) {
			// The stored weight is compared on each tick to detect a change in that room.
			this.chosenPopulatedRoom = rooms[RandomGenerator.RangeInt(0, rangedBestRoomsCount)];
			this.chosenPopulatedRoomWeight = this.chosenPopulatedRoom.GetSimPropertyValue(SimulationProperties.PopulationWeight);

			if (this.debug) {
				Diagnostics.Log(this.name + " > TickAI: selected room " + this.chosenPopulatedRoom + " for its kamikaze run (" + this.chosenPopulatedRoomWeight + ")");
			}
		}
	}
	
	/// <summary>
	/// Stops the pending TickAI call so the tick loop ends when the game stops.
	/// </summary>
	private void OnGameStopped(bool killAutoSave)
	{			
		// Unity's equality reports a destroyed object as null, which skips CancelInvoke on
		// destroyed components.
		if (this != null) {
			base.CancelInvoke("TickAI");
		}
	}
	
	/// <summary>
	/// Removes the handler Init added so the service no longer calls into this destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		if (this.gameEventManager != null)
		{
			this.gameEventManager.OnGameStopped -= this.OnGameStopped;
		}
	}
}
