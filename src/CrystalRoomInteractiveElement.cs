/// <summary>
/// Shows the GUI only when the base check passes, an exit room exists, and this room is the start
/// room.
/// </summary>
public class CrystalRoomInteractiveElement : RoomInteractiveElement
{
	private Dungeon dungeon;

	protected override bool ShouldGUIBeDisplayed()
	{
		if (dungeon == null)
		{
			dungeon = SingletonManager.Get<Dungeon>(true);
		}
		return base.ShouldGUIBeDisplayed() && dungeon.ExitRoom != null && base.ParentRoom == dungeon.StartRoom;
	}
}
