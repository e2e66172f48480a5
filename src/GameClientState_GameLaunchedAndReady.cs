/// <summary>
/// State that only sets progress to complete with a waiting label on Begin, then stays until
/// another state is posted.
/// </summary>
public class GameClientState_GameLaunchedAndReady : GameClientState
{
    public GameClientState_GameLaunchedAndReady(GameClient gameClient)
        : base(gameClient)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        Cyrotor.Diagnostics.Progress.SetProgress(1f, "Waiting for server...");
    }
}
