public class GameClientState_WaitingForServer : GameClientState
{
    public GameClientState_WaitingForServer(GameClient gameClient)
        : base(gameClient)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        // We have to wait that the Steam/DW server is started either local/distant
        Cyrotor.Diagnostics.Progress.SetProgress(0.1f, "Waiting for server...", "NETWORKING");

        // Only LAN moves on here. Other modes wait for Run to find a valid server ID.
        switch (((Cyrotor.Unity.Session.SessionBase)this.GameClient.Session).SessionMode)
        {
            case SessionMode.LAN:
                // To move the server with the client.
                this.GameClient.OnSteamGameServerReady();

                // Connect to the local server
                this.GameClient.PostStateChange(typeof(GameClientState_ConnectingToServer));
                break;
        }
    }

    public override void Run()
    {
        base.Run();
        // Checked on every Run. The session must be a SessionSteam here, or the cast throws.
        if (((Cyrotor.Unity.Session.SessionSteam)this.GameClient.Session).IsServerIdValid())
        {
            Cyrotor.Diagnostics.Log("GameClientState_WaitingForServer, Steam server is valid ({0}).", ((Cyrotor.Unity.Session.SessionBase)this.GameClient.Session).ServerId.ToString());

            // Tell the dw server that we're here
            this.GameClient.OnSteamGameServerReady();

            // Connect to the server
            this.GameClient.PostStateChange(typeof(GameClientState_ConnectingToServer));
        }
    }
}
