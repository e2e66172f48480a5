/// <summary>
/// Lobby is explicitly 0, so InGame is 1 and CriticalLag is 2.
/// </summary>
public enum PlayerKickReason
{
    Lobby = 0,
    InGame,
    CriticalLag
}
