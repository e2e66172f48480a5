/*
 * Order ticket. Construction stamps the order with the next number from a static counter shared by
 * every ticket, and Raise records the response and calls the optional handler with the order and
 * that response.
 */
using System;
using Cyrotor.Unity.Game.Orders;


public class Ticket
{
    #region Constructors & Destructors

    public Ticket(Order order)
    {
        this.Order = order;
        // Pre-increment means numbers start at 1 after a reset to 0; for example, ResetCounter(7)
        // makes the next ticket number 8.
        this.Order.TicketNumber = ++counter;
        this.PostOrderResponse = PostOrderResponse.NotProcessed;
    }

    public Ticket(Order order, EventHandler<TicketRaisedEventArgs> eventHandler)
        : this(order)
    {
        this.EventHandler = eventHandler;
    }

    #endregion Constructors & Destructors

    #region Static Fields

    private static ulong counter = 0;

    #endregion Static Fields

    #region Properties

    public bool Raised { get; private set; }

    public PostOrderResponse PostOrderResponse { get; set; }

    public Order Order { get; set; }

    private EventHandler<TicketRaisedEventArgs> EventHandler { get; set; }

    #endregion Properties

    #region Methods

    public static void ResetCounter(ulong value = 0L)
    {
        counter = value;
    }

    public void Raise(PostOrderResponse response)
    {
        this.Raised = true;
        this.PostOrderResponse = response;
        if (this.EventHandler != null)
        {
            this.EventHandler(this, new TicketRaisedEventArgs(this.Order, response));
        }
    }

    #endregion Methods
}
