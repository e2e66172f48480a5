/// <summary>
/// Highlights a major module slot while the major module category is selected in the UI and the
/// slot's room is powered. Activate subscribes to the selection events and to the room's power
/// changes. OnDestroy removes those subscriptions only if Activate ran. Removing a newly built
/// delegate works because delegates compare equal when they share the same target and method.
/// </summary>
public class MajorModuleSlot : ModuleSlot
{
	public override void Activate()
	{
		base.Activate();
		this.gameEventManager.OnMajorModuleCategorySelected += new MajorModuleCategorySelectedEventHandler(OnMajorModuleCategorySelected);
		this.gameEventManager.OnMajorModuleCategoryUnselected += new MajorModuleCategoryUnselectedEventHandler(OnMajorModuleCategoryUnselected);
		this.ParentRoom.OnRoomPowerChanged += new Room.RoomPowerChangedEventHandler(OnParentRoomPowerChanged);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (this.activated)
		{
			if (this.gameEventManager != null)
			{
				this.gameEventManager.OnMajorModuleCategorySelected -= new MajorModuleCategorySelectedEventHandler(OnMajorModuleCategorySelected);
				this.gameEventManager.OnMajorModuleCategoryUnselected -= new MajorModuleCategoryUnselectedEventHandler(OnMajorModuleCategoryUnselected);
			}

			if (this.ParentRoom != null)
			{
				this.ParentRoom.OnRoomPowerChanged -= new Room.RoomPowerChangedEventHandler(OnParentRoomPowerChanged);
			}
		}
	}

	private void OnMajorModuleCategorySelected()
	{
		// Selecting the category highlights the slot only in a powered room, and a room that
		// powers up later is caught by OnParentRoomPowerChanged.
		if (this.ParentRoom.IsPowered)
		{
			this.Highlight();
		}
	}

	private void OnMajorModuleCategoryUnselected()
	{
		this.UnHighlight();
	}

	private void OnParentRoomPowerChanged(bool powered)
	{
		if (powered)
		{
			// A room that regains power highlights the slot only if the category is still
			// selected, and losing power always clears it.
			if (this.gameControlManager.IsMajorModuleCategorySelected)
			{
				this.Highlight();
			}
		}
		else
		{
			this.UnHighlight();
		}
	}
}
