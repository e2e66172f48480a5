/// <summary>
/// Parameterless delegate type of the game event service's OnLastDoorOpened event.
/// </summary>
public delegate void LastDoorOpenedEventHandler();
