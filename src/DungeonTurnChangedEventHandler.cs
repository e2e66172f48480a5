/// <summary>
/// Parameterless void callback type raised when the dungeon turn changes.
/// </summary>
public delegate void DungeonTurnChangedEventHandler();
