// Replacement for the framework's session: its states, its change events and the members every session offers.
using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Session
{
	public abstract class Session : SessionBase
	{
		protected Session()
		{
			this.FiniteStateMachine = new FiniteStateMachine();
			this.FiniteStateMachine.RegisterState(new SessionState_Opened(this));
		}

		public event EventHandler<SessionChangeEventArgs> SessionChange;

		public bool IsAborted { get; protected set; }

		public bool IsHosting { get; protected set; }

		public ulong UserID { get; protected set; }

		protected FiniteStateMachine FiniteStateMachine { get; private set; }

		public abstract void Open(SessionMode sessionMode, int maxPlayerCount);

		public abstract ulong[] GetActiveLobbyMembers();

		public abstract string GetPlayerIdFromSlotIndex(int slotIndex);

		public void PostStateChange(Type type, params object[] parameters)
		{
			this.FiniteStateMachine.PostStateChange(type, parameters);
		}

		public virtual void Update()
		{
			this.FiniteStateMachine.Update();
		}

		protected internal virtual void Close()
		{
			this.FiniteStateMachine.Abort();
			this.IsOpened = false;
			this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Closed, this));
		}

		protected internal virtual void OnSessionChange(SessionChangeEventArgs e)
		{
			if (this.SessionChange != null)
			{
				this.SessionChange(this, e);
			}
		}
	}
}
