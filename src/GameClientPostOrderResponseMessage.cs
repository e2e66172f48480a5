public class GameClientPostOrderResponseMessage : GameClientMessage
{
    #region Constructor & Destructor

    public GameClientPostOrderResponseMessage(ulong orderSerial)
        : base(GameClientMessageID.PostOrderResponse)
    {
        this.OrderSerial = orderSerial;
    }

    #endregion Constructor & Destructor

    #region Properties

    public ulong OrderSerial { get; private set; }

    #endregion Properties
}
