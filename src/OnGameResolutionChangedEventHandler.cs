/// <summary>
/// Parameterless delegate type of the resolution service's OnGameResolutionChanged event.
/// </summary>
public delegate void OnGameResolutionChangedEventHandler();
