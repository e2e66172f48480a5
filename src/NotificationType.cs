/// <summary>
/// Kinds of notification, from plain messages and errors to dialogues, album pictures and unlocks.
/// </summary>
public enum NotificationType
{
    Message,
    Error,
    Alert,
    Dialogue,
    Event,
    AlbumPicture,
    Backstory,
    MiscUnlock
}
