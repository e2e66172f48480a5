/// <summary>
/// Base for the client's states. Each state keeps the GameClient it was built with, and Begin sends
/// the state's runtime type to the server in a GameClientStateMessage, so any subclass that calls
/// base.Begin announces itself. The generic form constrains T to its own subclass and only forwards
/// Run.
/// </summary>
public class GameClientState : GameState
{
    #region Constructor & Destructor

    public GameClientState(GameClient gameClient)
    {
        Cyrotor.Diagnostics.Assert(gameClient != null);
        this.GameClient = gameClient;
    }

    ~GameClientState()
    {
        this.GameClient = null;
    }

    #endregion Constructor & Destructor

    #region Properties

    // Game can receive and send order
    public bool CanSendOrder { get; protected set; }

    protected GameClient GameClient { get; private set; }

    #endregion Properties

    #region Methods

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        // send the state to sync
        Cyrotor.Unity.Messaging.Message message = new GameClientStateMessage(this.GetType());
        // The variable is typed as the base Message because a ref argument must match the
        // parameter type exactly.
        this.GameClient.SendMessageToServer(ref message);
    }
    #endregion Methods
}

public class GameClientState<T> : GameClientState
    where T : GameClientState<T>
{
    #region Constructor & Destructor

    public GameClientState(GameClient gameClient)
        : base(gameClient)
    {
    }

    #endregion Constructor & Destructor

    #region Methods

    public override void Run()
    {
        base.Run(); 
    }

    #endregion Methods
}
