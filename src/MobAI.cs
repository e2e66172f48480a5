/*
 * Mob version of the AI. It cannot loot, operate or repair. While tamed it can be kept from
 * attacking a target it follows.
 */
using Cyrotor;
using UnityEngine;

public class MobAI : MovableAI
{
	protected override void Awake()
	{
		base.Awake();
		this.mob = base.GetComponent<Mob>();
	}

	public override void Init(string classDescName, bool autoStartAI = true)
	{
		base.Init(classDescName, autoStartAI);
		// After base setup, a mob left with no targets and no interaction configs asks its
		// attacker to check for self-destruction.
		if (this._targets != null && this._targets.Count == 0 && this.attackerCpnt != null && this.targetInteractionConfigsByKey != null && this.targetInteractionConfigsByKey.Count == 0)
		{
			this.attackerCpnt.CheckSelfDestruct();
		}
	}

	protected override void Loot(AITarget target)
	{
		Diagnostics.LogError("A mob cannot loot!", new object[0]);
	}

	protected override void Operate(AITarget target)
	{
		Diagnostics.LogError("A mob cannot operate!", new object[0]);
	}

	protected override void Repair(AITarget target)
	{
		Diagnostics.LogError("A mob cannot repair!", new object[0]);
	}

	public override bool CanAttack(bool ignoreTamer = true)
	{
		// The tamer rule applies only when ignoreTamer is false; the base check always runs with
		// its flag true.
		return (ignoreTamer || !(this.mob.Tamer != null) || this.CurrentTarget.Interaction != AIInteraction.Follow) && base.CanAttack(true);
	}

	private Mob mob;
}
