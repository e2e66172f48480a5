/// <summary>
/// Implemented by popup panels to respond to the escape action.
/// </summary>
public interface IPopupMenuPanel
{
    void OnEscapeBehavior();
}
