/// <summary>
/// Parameterless delegate type of the game event service's OnRoomPowered tutorial event.
/// </summary>
public delegate void RoomPoweredTutorialEventHandler();
