public class GameClientInitiateConnectionMessage : GameClientMessage
{
    #region Constructor & Destructor

    public GameClientInitiateConnectionMessage()
        : base(GameClientMessageID.InitiateConnection)
    {
    }

    #endregion Constructor & Destructor
}
