/// <summary>
/// Generic base constrained to its own derived type; its Run only calls GameServerState.Run.
/// </summary>
public class GameServerState<T> : GameServerState where T : GameServerState<T>
{
    public GameServerState(GameServer gameServer) : base(gameServer)
    {
    }

    public override void Run()
    {
        base.Run();
    }
}
