/*
 * Paired with RoomForMoveSelectable on the same room: selecting either one also selects the other
 * if it isn't already selected, so both controls act on one room. Confirming builds a module in
 * the room.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class RoomForBuildSelectable : RoomSelectable
{
    private RoomForMoveSelectable moveSelectable;

    protected override void Awake()
    {
        base.Awake();
        this.moveSelectable = base.GetComponent<RoomForMoveSelectable>();
    }

    public override void OnSelect(bool silent = false)
    {
        base.OnSelect(silent);
        // enforce that move selectable is also selected, so we can use the move axe too
        if (!this.moveSelectable.IsSelected)
        {
            this.moveSelectable.Select(false);
        }
    }

    public override void Confirm(Control confirmedControl)
    {
        base.Confirm(confirmedControl);
        // The blueprint name comes from the game control service, and the build is attributed to
        // the local player's network ID.
        ulong localPlayerID = SingletonManager.Get<GameNetworkManager>(true).GetLocalPlayerID();
        IGameControlService service = Services.GetService<IGameControlService>();
        this.Room.BuildModule((StaticString)service.ConstructionBPName, localPlayerID, false, false, true, true, -1f);
    }
}
