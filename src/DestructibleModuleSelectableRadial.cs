/*
 * A module entry whose confirm returns selection to the modules of the room selected in the
 * room-for-move category. When that element is not a room selectable, selection goes to
 * room-for-move instead. Selecting and unselecting set its toggle and select the module item, as
 * for construction entries.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DestructibleModuleSelectableRadial : AGESelectable
{
	private ConstructibleModuleItem moduleItem;

	protected override void Awake()
	{
		base.Awake();
		this.moduleItem = base.GetComponent<ConstructibleModuleItem>();
	}

	public override void Confirm(Control confirmedControl)
	{
		base.Confirm(confirmedControl);
		Selectable categorySelectedElement = base.GetManager().GetCategorySelectedElement(SelectionCategory.RoomForMove, -1);
		if (categorySelectedElement is RoomSelectable)
		{
			// The room's unique id becomes the sub-category; for example, a room with id 7 selects
			// Module sub-category 7.
			base.GetManager().SetCategory(SelectionCategory.Module, (int)(categorySelectedElement as RoomSelectable).Room.UniqueID.ID, false);
		}
		else
		{
			base.GetManager().SetCategory(SelectionCategory.RoomForMove, -1, false);
		}
	}

	public override void OnSelect(bool silent = false)
	{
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
