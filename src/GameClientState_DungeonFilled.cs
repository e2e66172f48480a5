/// <summary>
/// Marker state: entering it only reports its type to the server.
/// </summary>
public class GameClientState_DungeonFilled : GameClientState
{
    public GameClientState_DungeonFilled(GameClient gameClient)
        : base(gameClient)
    {
    }
}
