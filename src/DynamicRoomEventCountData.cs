/// <summary>
/// Records how many times a given room event is counted.
/// </summary>
public struct DynamicRoomEventCountData
{
	public RoomEvent RoomEvent;

	public int Count;
}
