/// <summary>
/// Exposes a Launch step and the IGameServer it provides.
/// </summary>
public interface IGameServerLauncher
{
    IGameServer GameServer
    {
        get;
    }

    void Launch();
}
