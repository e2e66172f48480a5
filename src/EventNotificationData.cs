/*
 * Holds an event type key and a message string, both set by the constructor.
 */
using Cyrotor;

public class EventNotificationData
{
    public StaticString EventType;
    
    public string Message;
    public EventNotificationData(StaticString eventType, string message)
    {
        this.EventType = eventType;
        this.Message = message;
    }
}
