/*
 * Sends game orders to the server through the injected game interface, and only once PlayerID is
 * non-empty. The ticket overload also asks the interface to trace the order when it is a game
 * client; otherwise the ticket stays null.
 */
using System;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;


public class PlayerController : Cyrotor.Unity.Game.PlayerController
{
    /// <summary>
    /// A null interface throws immediately, so GameInterface is never null afterwards.
    /// </summary>
    public PlayerController(IGameInterface gameInterface)
    {
        if (gameInterface == null)
        {
            throw new ArgumentNullException("The game interface argument must not be null.");
        }
        
        this.GameInterface = gameInterface;
    }

    public IGameInterface GameInterface { get; private set; }

    public void PostOrder(Cyrotor.Unity.Game.Orders.Order order)
    {
        if (!string.IsNullOrEmpty(this.PlayerID))
        {
            Message message = new GameClientPostOrderMessage(order);
            this.GameInterface.SendMessageToServer(ref message);
        }
    }

    public void PostOrder(Cyrotor.Unity.Game.Orders.Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler = null)
    {
        ticket = null;
        if (!string.IsNullOrEmpty(this.PlayerID))
        {
            Message message = new GameClientPostOrderMessage(order);
            this.GameInterface.SendMessageToServer(ref message);

            // The order is cast to this program's Order type, so an order of another derived type
            // throws InvalidCastException here.
            if (this.GameInterface is IGameClient)
            {
                ((this.GameInterface as IGameClient) as IGameInterface).Trace((Order)order, out ticket, eventHandler);
            }
        }
    }
}
