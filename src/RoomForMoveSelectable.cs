public class RoomForMoveSelectable : RoomSelectable
{
    private RoomForBuildSelectable buildSelectable;

    protected override void Awake()
    {
        base.Awake();
        // Expects a RoomForBuildSelectable on the same GameObject; OnSelect dereferences it
        // unchecked.
        this.buildSelectable = base.GetComponent<RoomForBuildSelectable>();
    }

    public override void OnSelect(bool silent = false)
    {
        // Must stay first so IsSelected is already true when the partner checks it.
        base.OnSelect(silent);

        // enforce that build selectable is also selected, so we can use the build axe too
        if (!this.buildSelectable.IsSelected)
        {
            this.buildSelectable.Select(false);
        }
    }

    public override void Confirm(Control confirmedControl)
    {
        base.Confirm(confirmedControl);
        foreach (var selectedHero in Hero.SelectedHeroes)
        {
            // Every selected hero is ordered into this room.
            selectedHero.MoveToRoom(this.Room, false, true, true);
        }
    }
}
