/*
 * Marker state: entering it only reports its type to the server.
 */
using Cyrotor;


public class GameClientState_DungeonCreated : GameClientState
{
    public GameClientState_DungeonCreated(GameClient gameClient)
        : base(gameClient)
    {
    }
}
