/// <summary>
/// Callback type for a stopped game; its killAutoSave flag travels with the notification.
/// </summary>
public delegate void GameStoppedEventHandler(bool killAutoSave);
