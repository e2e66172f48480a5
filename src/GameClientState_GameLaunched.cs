/*
 * State that asserts an opened session exists, resets the order ticket counter, and at once posts
 * a change to GameClientState_GameLaunchedAndReady.
 */
using Cyrotor.Unity.Framework;


public class GameClientState_GameLaunched : GameClientState
{
    public GameClientState_GameLaunched(GameClient gameClient)
        : base(gameClient)
    {
    }

    public override void Begin(params object[] parameters)
    {
        const bool Opened = true;

        base.Begin(parameters);

        var sessionService = Services.GetService<Cyrotor.Unity.Session.ISessionService>();
        Cyrotor.Diagnostics.Assert(sessionService != null);
        Cyrotor.Diagnostics.Assert(sessionService.Session != null);
        Cyrotor.Diagnostics.Assert(((Cyrotor.Unity.Session.SessionBase)sessionService.Session).IsOpened == Opened);

        // The next Ticket created takes number 1, since the counter is pre-incremented.
        Ticket.ResetCounter();

        this.GameClient.PostStateChange(typeof(GameClientState_GameLaunchedAndReady));
    }

    public override void End(bool abort)
    {
        base.End(abort);
    }
}
