public class GameClientState_ConnectedToServer : GameClientState
{
    #region Constructors & Destructors

    public GameClientState_ConnectedToServer(GameClient gameClient)
        : base(gameClient)
    {
    }

    #endregion Constructors & Destructors

    #region Methods

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        // Any session mode not listed throws ArgumentOutOfRangeException.
        switch (((Cyrotor.Unity.Session.SessionBase)this.GameClient.Session).SessionMode)
        {
            case SessionMode.LAN:
                // In LAN mode, there is no authentication (the game is not verified on Steam, hence not certified)
                this.GameClient.PostStateChange(typeof(GameClientState_DownloadGame));
                break;

            case SessionMode.MultiInSingle:
            case SessionMode.SinglePublic:
            case SessionMode.SinglePrivate:
                // In mutiplayer modes, run the authentication process.
                this.GameClient.PostStateChange(typeof(GameClientState_Authentication));

                // Posting only queues the change, so both monitors still start during this Begin.
                // They are not started in LAN mode.
                var networkManager = SingletonManager.Get<GameNetworkManager>();

                // Monitor player left
                networkManager.StartMonitorPlayerLeft();

                // Monitor if the server is gone
                networkManager.StartMonitorServerLeft();

                break;

            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    #endregion Methods
}
