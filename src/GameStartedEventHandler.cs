/// <summary>
/// Parameterless void callback type raised when a game starts.
/// </summary>
public delegate void GameStartedEventHandler();
