/// <summary>
/// Parameterless void callback type raised when dungeon FIDS values change.
/// </summary>
public delegate void DungeonFIDSChangedEventHandler();
