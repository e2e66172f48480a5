public class GameClientMessage : Cyrotor.Unity.Messaging.Message
{
    #region Constructor & Destructor

    public GameClientMessage(GameClientMessageID id)
        : base((short)id)
    {
    }

    #endregion Constructor & Destructor
}
