/*
 * Serves as the base for major modules that heroes interact with, and subclasses supply Interact.
 * When the module dies, its collider is disabled so it stops taking clicks. Right-clicking sends
 * every selected hero either to the module or, if the hero carries a crystal, to the module's
 * room.
 */
using UnityEngine;

using Cyrotor.Unity.Framework;


public abstract class SpecialMajorModule : MajorModule
{
	// ====================================================
	// public methods
	// ====================================================

	public abstract void Interact(Hero interactingHero);

	// ====================================================
	// protected methods
	// ====================================================
	protected override void OnDeath(ulong attackerOwnerPlayerID)
	{
		base.OnDeath(attackerOwnerPlayerID);

		this.GetComponent<Collider>().enabled = false;
	}

	// ====================================================
	// messages
	// ====================================================
	void OnRightClickDown(ClickDownInfo clickInfo)
	{
		// With no hero selected, the click keeps propagating. Otherwise it is consumed once every
		// selected hero has its order.
		if (Hero.SelectedHeroes.Count > 0)
		{
			foreach (Hero selectedHero in Hero.SelectedHeroes)
			{
				if (selectedHero.HasCrystal)
				{
					// when carrying a crystal, do not interact
					//	move to the room for uncharging
					selectedHero.MoveToRoom(this.RoomElement.ParentRoom, silent:false, forceMove:true);
				}
				else
				{
					selectedHero.MoveToSpecialMajorModule(this);
				}
			}
			Services.GetService<IInputService>().StopClickEventPropagation();
		}
	}
}
