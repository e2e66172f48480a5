/// <summary>
/// Parameterless void callback type for the tutorial event of a hero moving to a room.
/// </summary>
public delegate void HeroMovedToRoomTutorialEventHandler();
