/*
 * A module entry. Confirming stores the module's blueprint name in the game control service before
 * the base confirm, then switches to room-for-build selection. Selecting turns its toggle on and
 * selects the module item; unselecting turns the toggle off.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ConstructibleModuleSelectableRadial : AGESelectable
{
	private ConstructibleModuleItem moduleItem;

	protected override void Awake()
	{
		base.Awake();
		this.moduleItem = base.GetComponent<ConstructibleModuleItem>();
	}

	public override void Confirm(Control confirmedControl)
	{
		Services.GetService<IGameControlService>().ConstructionBPName = (string)this.moduleItem.BPConfig.Name;
		base.Confirm(confirmedControl);
		base.GetManager().SetCategory(SelectionCategory.RoomForBuild, -1, false);
	}

	public override void OnSelect(bool silent = false)
	{
		// The silent argument is ignored; the base always receives false.
		base.OnSelect(false);
		AgeControlToggle component = base.GetComponent<AgeControlToggle>();
		component.State = true;
		this.moduleItem.Select();
	}

	public override void OnUnselect()
	{
		base.OnUnselect();
		AgeControlToggle component = base.GetComponent<AgeControlToggle>();
		component.State = false;
	}
}
