/// <summary>
/// Delegate type of OnRoomSelectionChanged, carrying the room that was selected.
/// </summary>
public delegate void RoomSelectionEventHandler(Room selectedRoom);
