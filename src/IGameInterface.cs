/*
 * Declares a game endpoint: a finite-state machine (current state, change event, post a change by
 * state type), the user ID, the Game, server messaging and order tracing.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using UnityEngine;

public interface IGameInterface : IDisposable
{
    event EventHandler<FiniteStateChangeEventArgs> StateChange;
    
    FiniteState CurrentState { get; }

    ulong UserID { get; }

    Game Game { get; }

    void PostStateChange(Type type, params object[] parameters);
    
    void SendMessageToServer(ref Message message);
    
    void Trace(Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler = null);
}
