public class GameClientPostOrderMessage : GameClientMessage
{
    #region Constructor & Destructor

    public GameClientPostOrderMessage(Cyrotor.Unity.Game.Orders.Order order)
        : base(GameClientMessageID.PostOrder)
    {
        this.Order = (Order)order;
    }

    #endregion Constructor & Destructor

    #region Properties

    public Order Order { get; private set; }

    #endregion Properties
}
