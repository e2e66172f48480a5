/// <summary>
/// Parameterless void callback type raised when the game phase changes.
/// </summary>
public delegate void GamePhaseChangedEventHandler();
