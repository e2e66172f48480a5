/// <summary>
/// Parameterless callback for a click on a notification.
/// </summary>
public delegate void NotificationClickHandler();
