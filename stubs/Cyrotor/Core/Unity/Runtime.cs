// Replacement for the framework's runtime: the RuntimeManager builds the game's Runtime class and steps its state machine every frame.
using System;
using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Runtime
{
	public enum RuntimeChangeAction
	{
		Next,
	}

	public class RuntimeChangeEventArgs : EventArgs
	{
		public RuntimeChangeEventArgs(RuntimeChangeAction action)
		{
			this.Action = action;
		}

		public RuntimeChangeAction Action { get; private set; }
	}

	public interface IRuntimeService
	{
		event EventHandler<RuntimeChangeEventArgs> RuntimeChange;

		Runtime Runtime { get; }
	}

	public class Runtime
	{
		public Runtime()
		{
			this.FiniteStateMachine = new FiniteStateMachine();
		}

		public FiniteStateMachine FiniteStateMachine { get; private set; }
	}

	public class RuntimeManager : Manager, IRuntimeService
	{
		public event EventHandler<RuntimeChangeEventArgs> RuntimeChange;

		public Type RuntimeClass { get; set; }

		public Runtime Runtime { get; private set; }

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<IRuntimeService>(this);
		}

		internal void StartRuntime()
		{
			Diagnostics.Log("[RuntimeManager] Starting the runtime {0}.", this.RuntimeClass);
			this.Runtime = (Runtime)Activator.CreateInstance(this.RuntimeClass ?? typeof(Runtime));
			if (this.RuntimeChange != null)
			{
				this.RuntimeChange(this, new RuntimeChangeEventArgs(RuntimeChangeAction.Next));
			}
		}

		private void Update()
		{
			if (this.Runtime != null)
			{
				this.Runtime.FiniteStateMachine.Update();
			}
		}
	}
}
