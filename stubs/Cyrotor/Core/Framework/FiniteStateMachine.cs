// Replacement for the framework's finite state machine: states by type, a posted change taken on the next Update.
using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Framework
{
	public class FiniteState
	{
		public virtual void Begin(params object[] parameters)
		{
		}

		public virtual void End(bool abort)
		{
		}

		public virtual void Run()
		{
		}
	}

	public class FiniteStateChangeEventArgs : EventArgs
	{
	}

	public class FiniteStateMachine
	{
		private readonly Dictionary<Type, FiniteState> states = new Dictionary<Type, FiniteState>();

		private Type nextStateType;

		private object[] nextStateParameters;

		public event EventHandler<FiniteStateChangeEventArgs> StateChange;

		public FiniteState CurrentState { get; private set; }

		public void RegisterInitialState(FiniteState state)
		{
			this.RegisterState(state);
			this.PostStateChange(state.GetType());
		}

		public void RegisterState(FiniteState state)
		{
			this.states[state.GetType()] = state;
		}

		public void PostStateChange(Type type, params object[] parameters)
		{
			this.nextStateType = type;
			this.nextStateParameters = parameters ?? new object[0];
		}

		public void Update()
		{
			if (this.nextStateType == null)
			{
				if (this.CurrentState != null)
				{
					this.CurrentState.Run();
				}
				return;
			}
			Type type = this.nextStateType;
			object[] parameters = this.nextStateParameters;
			this.nextStateType = null;
			FiniteState state;
			if (!this.states.TryGetValue(type, out state))
			{
				Diagnostics.LogError("[FiniteStateMachine] No state of type {0} is registered.", type);
				return;
			}
			if (this.CurrentState != null)
			{
				this.CurrentState.End(false);
			}
			Diagnostics.Log("[FiniteStateMachine] {0} -> {1}", this.CurrentState == null ? "none" : this.CurrentState.GetType().Name, type.Name);
			this.CurrentState = state;
			if (this.StateChange != null)
			{
				this.StateChange(this, new FiniteStateChangeEventArgs());
			}
			state.Begin(parameters);
		}

		public void Abort()
		{
			this.nextStateType = null;
			if (this.CurrentState != null)
			{
				FiniteState state = this.CurrentState;
				this.CurrentState = null;
				state.End(true);
			}
		}

		public void Clear()
		{
			this.Abort();
			this.states.Clear();
		}
	}
}
