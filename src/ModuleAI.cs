/*
 * Stationary AI for modules. It attacks only a target that is in its own room and within range,
 * and it never moves toward one. Every other interaction only logs an error.
 */
using Cyrotor;
using UnityEngine;

public class ModuleAI : AI
{
	protected override void Awake()
	{
		base.Awake();
		this.module = base.GetComponent<Module>();
	}

	protected override void Attack(AITarget target, bool canAttack = true)
	{
		if (!this.module.CanAttack)
		{
			return;
		}
		if (this.debug)
		{
			Diagnostics.LogWarning(base.name + " Attack " + target.name, new object[0]);
		}
		// AttackRange is given in tiles. With 3 tiles and a tile width of 2, the range is 6, and
		// the squared distance is checked against 36.
		float attackRange = this.simMB.GetSimPropertyValue(SimulationProperties.AttackRange) * SingletonManager.Get<Dungeon>(true).GetTileSize().x;
		if (this.debug)
		{
			Diagnostics.Log("attackRange=" + attackRange, new object[0]);
			Diagnostics.Log("distance=" + Vector3.Distance(base.transform.position, target.Tfm.position), new object[0]);
			Diagnostics.Log("target.CanBeAttacked=" + target.CanBeAttacked(), new object[0]);
			Diagnostics.Log("target.GetCurrentRoom=" + target.GetCurrentRoom(), new object[0]);
			Diagnostics.Log("this.GetCurrentRoom=" + base.GetCurrentRoom(), new object[0]);
		}
		// A target out of range is ignored until a later call finds it in range.
		if (target.CanBeAttacked() && target.GetCurrentRoom() == base.GetCurrentRoom() && this.dungeon.GetSqrDistance(base.transform.position, target.Tfm.position) <= attackRange * attackRange)
		{
			if (this.debug)
			{
				Diagnostics.Log("TARGET IN RANGE: ATTACK", new object[0]);
			}
			this.attackerCpnt.SetTarget(target);
		}
	}

	protected override void Loot(AITarget target)
	{
		Diagnostics.LogError("A module cannot loot! https://media.example/whatdidyouexpect.gif", new object[0]);
	}

	protected override void Operate(AITarget target)
	{
		Diagnostics.LogError("A module cannot operate! https://media.example/whatdidyouexpect.gif", new object[0]);
	}

	protected override void Repair(AITarget target)
	{
		Diagnostics.LogError("A module cannot repair! https://media.example/whatdidyouexpect.gif", new object[0]);
	}

	protected override void Defend(AITarget target)
	{
		Diagnostics.LogError("A module cannot defend! https://media.example/whatdidyouexpect.gif", new object[0]);
	}

	private Module module;
}
