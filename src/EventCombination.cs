/// <summary>
/// Says which events are active: none, dungeon only, room only, or both.
/// </summary>
public enum EventCombination
{
	None,
	DungeonEventOnly,
	RoomEventOnly,
	DungeonAndRoomEvent
}
