/*
 * Event data pairing a ticket's order with the response it was raised with, both fixed at
 * construction.
 */
using System;
using Cyrotor.Unity.Game.Orders;


public class TicketRaisedEventArgs : EventArgs
{
    #region Constructors & Destructors

    public TicketRaisedEventArgs(Order order, PostOrderResponse result)
    {
        this.Order = order;
        this.Result = result;
    }

    #endregion Constructors & Destructors

    #region Properties

    public Order Order { get; private set; }

    public PostOrderResponse Result { get; private set; }

    #endregion Properties
}
