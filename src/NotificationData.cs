/// <summary>
/// Plain carrier for one notification; all fields stay public and writable after construction.
/// </summary>
public class NotificationData
{
    public string Message;

    public NotificationType MessageType;

    public NotificationClickHandler OnClick;

    /// <summary>
    /// Usefull to have an icon for an event notification
    /// </summary>
    public string NotificationInformation;

    /// <summary>
    /// NotificationData constructor
    /// </summary>
    /// <param name="type"> the type of the notification </param>
    /// <param name="message"> the text displayed in the notification panel </param>
    /// <param name="onClick"> the callback triggered when you click on the notification panel </param>
    /// <param name="notificationInformation"> usefull additionnal information. Ex : NotificationType.Event: key of a LogPanelEvent, NotificationType.RewardedUnit : the unit config id </param>
    public NotificationData(NotificationType type, string message, NotificationClickHandler onClick, string notificationInformation = null)
    {
        this.MessageType = type;
        this.Message = message;
        this.OnClick = onClick;
        // Null when omitted; how it is read depends on MessageType.
        this.NotificationInformation = notificationInformation;
    }
}
