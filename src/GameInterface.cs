/*
 * Base class that ties a session, a finite state machine, a message box and the game service
 * together. The constructor wires up event handlers and builds order processor entries from the
 * OrderProcessorAttribute instances on the concrete type; subclasses fill in ProcessMessage and
 * ProcessOrders. Each Update advances the state machine, drains every pending message and then
 * processes orders. Trace files tickets under an order's ticket number, and OnTicketRaised fires
 * and drops all of them at once. Dispose tears down subscriptions and nulls the shared references,
 * after which the instance can no longer be updated.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Platform;
using Cyrotor.Unity.Session;
using System;
using System.Collections.Generic;

public abstract class GameInterface : IDisposable, IGameInterface
{
	private bool disposed;

	private bool disposing;

	/// <summary>
	/// Keyed by OrderProcessorAttribute.OrderType; filled once in the constructor and emptied by
	/// Dispose.
	/// </summary>
	protected Dictionary<Type, OrderProcessorInfo> orderProcessorInfoByType = new Dictionary<Type, OrderProcessorInfo>();

	/// <summary>
	/// Several tickets can share one ticket number; OnTicketRaised raises and removes the whole
	/// list together.
	/// </summary>
	private Dictionary<ulong, List<global::Ticket>> ticketsByOrderID = new Dictionary<ulong, List<global::Ticket>>();

	/// <summary>
	/// Returns null once Dispose has cleared the state machine, rather than throwing.
	/// </summary>
	public FiniteState CurrentState
	{
		get
		{
			return (this.FiniteStateMachine == null) ? null : this.FiniteStateMachine.CurrentState;
		}
	}

	public Game Game
	{
		get;
		private set;
	}

	public IMessageBox MessageBox
	{
		get;
		protected set;
	}

	public ulong UserID
	{
		get;
		private set;
	}

	internal Session Session
	{
		get;
		private set;
	}

	protected IGameService GameService
	{
		get;
		private set;
	}

	protected FiniteStateMachine FiniteStateMachine
	{
		get;
		private set;
	}

	public GameInterface(Session session)
	{
		Diagnostics.Assert(session != null);
		this.Session = session;
		this.Session.SessionChange += Session_SessionChange;
		// Defaults to ulong.MaxValue and is replaced by the session's user ID only when the
		// platform service reports that platform-specific code is running.
		this.UserID = 18446744073709551615UL;
		IPlatformService platformService = global::Cyrotor.Unity.Framework.Services.GetService<IPlatformService>();
		if (platformService.IsPlatformSpecificRunning)
		{
			this.UserID = this.Session.UserID;
		}
		this.FiniteStateMachine = new FiniteStateMachine();
		this.FiniteStateMachine.StateChange += FiniteStateMachine_StateChange;
		this.GameService = global::Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		if (this.GameService != null)
		{
			this.GameService.GameChange += GameService_GameChange;
			this.GameService.CreateGameComplete += GameService_CreateGameComplete;
		}
		else
		{
			Diagnostics.LogError("The game service is missing.");
		}
		// Attributes are read from the runtime type, inherited ones included, so a subclass also
		// gets its base's processors; two attributes with the same OrderType make Dictionary.Add
		// throw.
		OrderProcessorAttribute[] attributes = base.GetType().GetCustomAttributes(typeof(OrderProcessorAttribute), true) as OrderProcessorAttribute[];
		for (int i = 0; i < attributes.Length; i++)
		{
			OrderProcessorInfo orderProcessorInfo = new OrderProcessorInfo();
			orderProcessorInfo.Initialize(this, attributes[i]);
			this.orderProcessorInfoByType.Add(attributes[i].OrderType, orderProcessorInfo);
		}
	}

	/// <summary>
	/// Runs only the non-managed half of Dispose: it skips aborting the state machine,
	/// unsubscribing from the game service and disposing the message box, but still clears the
	/// lookup tables.
	/// </summary>
	~GameInterface()
	{
		this.Dispose(false);
		this.Session = null;
	}

	public event EventHandler<FiniteStateChangeEventArgs> StateChange;

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void PostStateChange(Type type, params object[] parameters)
	{
		this.FiniteStateMachine.PostStateChange(type, parameters);
	}

	public void SendMessage(ref Message message, params ulong[] steamIDRemotes)
	{
		if (this.MessageBox != null)
		{
			this.MessageBox.SendMessage(ref message, steamIDRemotes);
		}
	}

	/// <summary>
	/// Throws ArgumentNullException for a null order; otherwise creates the caller's ticket and
	/// files it under order.TicketNumber so OnTicketRaised can find it later.
	/// </summary>
	public void Trace(Order order, out global::Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		ticket = new global::Ticket(order, eventHandler);
		List<global::Ticket> tickets = null;
		if (!this.ticketsByOrderID.TryGetValue(order.TicketNumber, out tickets))
		{
			tickets = new List<global::Ticket>();
			this.ticketsByOrderID.Add(order.TicketNumber, tickets);
		}
		tickets.Add(ticket);
	}

	/// <summary>
	/// Order is state machine first, then messages, then orders; must not be called after Dispose,
	/// which sets FiniteStateMachine to null.
	/// </summary>
	public virtual void Update()
	{
		this.FiniteStateMachine.Update();
		this.UpdateMessageBoxAndProcessOrders();
	}

	/// <summary>
	/// Drains every queued message in one call and then runs ProcessOrders once; the same value and
	/// sender variables are reused for each message.
	/// </summary>
	public virtual void UpdateMessageBoxAndProcessOrders()
	{
		IMessage value = default(IMessage);
		ulong steamIDRemote = default(ulong);
		if (this.MessageBox != null)
		{
			while (this.MessageBox.TryReceiveMessage(ref value, ref steamIDRemote))
			{
				ProcessMessage(ref value, ref steamIDRemote);
			}
		}
		this.ProcessOrders();
	}

	/// <summary>
	/// Same message loop as UpdateMessageBoxAndProcessOrders, but it skips ProcessOrders and leaves
	/// the state machine alone.
	/// </summary>
	public virtual void UpdateSession()
	{
		IMessage value = default(IMessage);
		ulong steamIDRemote = default(ulong);
		if (this.MessageBox != null)
		{
			while (this.MessageBox.TryReceiveMessage(ref value, ref steamIDRemote))
			{
				this.ProcessMessage(ref value, ref steamIDRemote);
			}
		}
	}

	public abstract void SendMessageToServer(ref Message message);

	/// <summary>
	/// The managed branch runs at most once and only through Dispose(); the disposing field stops a
	/// nested call from repeating it. The clearing below runs on both paths, and disposed turns any
	/// later call into a no-op.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!this.disposed)
		{
			if (!this.disposing && disposing)
			{
				this.disposing = disposing;
				this.FiniteStateMachine.Abort();
				this.FiniteStateMachine.Clear();
				if (this.GameService != null)
				{
					this.GameService.GameChange -= GameService_GameChange;
					this.GameService.CreateGameComplete -= GameService_CreateGameComplete;
				}
				if (this.MessageBox != null)
				{
					((IDisposable)this.MessageBox).Dispose();
					this.MessageBox = null;
				}
			}
			this.ticketsByOrderID.Clear();
			this.orderProcessorInfoByType.Clear();
			this.FiniteStateMachine = null;
			this.GameService = null;
			this.MessageBox = null;
			this.Session = null;
			this.Game = null;
			this.disposed = true;
		}
	}

	/// <summary>
	/// Re-raises the state machine's event as this object's StateChange, keeping the original
	/// sender.
	/// </summary>
	protected virtual void FiniteStateMachine_StateChange(object sender, FiniteStateChangeEventArgs e)
	{
		if (this.StateChange != null)
		{
			this.StateChange(sender, e);
		}
	}

	protected virtual void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		Diagnostics.Log("The game interface ({0}) has recieved the game change notification: '{1}'.", new object[]
		{
			base.GetType().ToString(),
			e.Action.ToString()
		});
		// Created expects no current game and takes the new one. Deleted and Disposed clear it
		// regardless, asserting it was ours or already null. Other actions change nothing.
		switch (e.Action)
		{
		case GameChangeAction.Created:
			Diagnostics.Assert(this.Game == null, "The interface should not have a non-null game at this stage.");
			this.Game = (e.Game as Game);
			Diagnostics.Assert(this.Game != null, "The game that was just created is null.");
			break;
		case GameChangeAction.Deleted:
		case GameChangeAction.Disposed:
			Diagnostics.Assert(this.Game == null || this.Game == e.Game);
			this.Game = null;
			break;
		}
	}

	protected virtual void ProcessMessage(ref IMessage message, ref ulong steamIDRemote)
	{
	}

	protected virtual void ProcessOrders()
	{
	}

	/// <summary>
	/// Only the Dispose action is handled: it unsubscribes from the session being disposed.
	/// </summary>
	protected virtual void Session_SessionChange(object sender, SessionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case SessionChangeAction.Dispose:
			Diagnostics.Assert(e.Session == this.Session);
			this.Session.SessionChange -= Session_SessionChange;
			break;
		}
	}

	/// <summary>
	/// Each ticket filed under the number gets the given order and is raised with the action, in
	/// the order Trace added them. The entry is then removed, so a number raises its tickets only
	/// once, and an unknown number does nothing.
	/// </summary>
	protected void OnTicketRaised(ulong ticketNumber, PostOrderResponse action, Order order)
	{
		List<global::Ticket> tickets = null;
		if (this.ticketsByOrderID.TryGetValue(ticketNumber, out tickets))
		{
			for (int i = 0; i < tickets.Count; i++)
			{
				tickets[i].Order = order;
				tickets[i].Raise(action);
			}
			this.ticketsByOrderID.Remove(ticketNumber);
		}
	}

	private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
	{
	}
}
