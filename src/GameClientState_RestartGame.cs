/*
 * State that prepares the dungeon for the next level, releases the current game if a game service
 * is registered, and goes straight back to GameClientState_DownloadGame.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;


public class GameClientState_RestartGame : GameClientState
{
    public GameClientState_RestartGame(GameClient gameClient)
        : base(gameClient)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        Dungeon.PrepareForNextLevel();

        var service = Services.GetService<IGameService>();
        if (service != null)
        {
            service.ReleaseGame();
        }

        this.GameClient.PostStateChange(typeof(GameClientState_DownloadGame));
    }
}
