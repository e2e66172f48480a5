/// <summary>
/// Parameterless delegate type of the resolution service's OnVSyncChanged event.
/// </summary>
public delegate void OnVSyncChangedEventHandler();
