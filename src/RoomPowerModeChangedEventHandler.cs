/// <summary>
/// Delegate that receives the room power mode as a bool, named on.
/// </summary>
public delegate void RoomPowerModeChangedEventHandler(bool on);
