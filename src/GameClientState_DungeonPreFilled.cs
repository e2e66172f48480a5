/*
 * Marker state: entering it only reports its type to the server.
 */
using Cyrotor;


public class GameClientState_DungeonPreFilled : GameClientState
{
    public GameClientState_DungeonPreFilled(GameClient gameClient)
        : base(gameClient)
    {
    }
}
