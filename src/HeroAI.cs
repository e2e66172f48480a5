/*
 * Hero version of the interactions. Loot sends the hero to the item. Operate and Repair act at
 * once when the module is in the same room and within its working distance, and otherwise walk
 * toward the module.
 */
using Cyrotor;
using UnityEngine;

public class HeroAI : MovableAI
{
	protected override void Awake()
	{
		base.Awake();
		this.hero = base.GetComponent<Hero>();
	}

	protected override void Loot(AITarget target)
	{
		Item component = target.GetComponent<Item>();
		if (component == null)
		{
			Diagnostics.LogError("Invalid target for Loot interaction!", new object[0]);
			return;
		}
		this.hero.MoveToItem(component);
	}

	protected override void Operate(AITarget target)
	{
		MajorModule component = target.GetComponent<MajorModule>();
		if (component == null)
		{
			Diagnostics.LogError("Invalid target for Operate interaction!", new object[0]);
			return;
		}
		if (!component.IsPowered)
		{
			return;
		}
		// Squared distances are compared, so an OperatingDist of 2 accepts a squared distance up
		// to 4.
		if (target.GetCurrentRoom() == base.GetCurrentRoom() && this.dungeon.GetSqrDistance(base.transform.position, component.transform.position) <= component.OperatingDist * component.OperatingDist)
		{
			this.hero.OperateModule(component);
		}
		else
		{
			// Movement stops at OperatingDist from the module, and a later call can then operate
			// it.
			this.moverCpnt.MoveToPosition(component.transform.position, null, false, component.OperatingDist);
		}
	}

	protected override void Repair(AITarget target)
	{
		Module component = target.GetComponent<Module>();
		if (component == null)
		{
			Diagnostics.LogError("Invalid target for Repair interaction!", new object[0]);
			return;
		}
		if (target.GetCurrentRoom() == base.GetCurrentRoom() && this.dungeon.GetSqrDistance(base.transform.position, component.transform.position) <= component.RepairingDist * component.RepairingDist)
		{
			this.hero.RepairModule(component);
		}
		else
		{
			this.moverCpnt.MoveToPosition(component.transform.position, null, false, component.RepairingDist);
		}
	}

	private Hero hero;
}
