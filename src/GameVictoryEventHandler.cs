/// <summary>
/// Parameterless void callback type raised on game victory.
/// </summary>
public delegate void GameVictoryEventHandler();
