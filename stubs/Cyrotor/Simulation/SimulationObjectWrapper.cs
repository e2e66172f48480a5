// Replacement for the framework's simulation: a game-side holder of a SimulationObject, raising Refreshed when it is recomputed.
using System;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationObjectWrapper
	{
		private bool silent;

		public SimulationObjectWrapper()
		{
		}

		public SimulationObjectWrapper(StaticString name)
		{
			this.Init(name);
		}

		public SimulationObjectWrapper(SimulationObject simulationObject)
		{
			this.Bind(simulationObject);
		}

		public event Action<object> Refreshed;

		public StaticString Name
		{
			get
			{
				return this.SimulationObject.Name;
			}
		}

		public SimulationObject SimulationObject { get; private set; }

		protected void Init(StaticString name)
		{
			this.Bind(new SimulationObject(name));
		}

		public void AddChild(SimulationObjectWrapper child)
		{
			this.SimulationObject.AddChild(child);
		}

		public void RemoveChild(SimulationObjectWrapper child)
		{
			this.SimulationObject.RemoveChild(child);
		}

		public void AddDescriptor(SimulationDescriptor descriptor, bool refresh = true)
		{
			this.SimulationObject.AddDescriptor(descriptor);
			if (refresh)
			{
				this.Refresh(false);
			}
		}

		public float GetPropertyValue(StaticString name)
		{
			return this.SimulationObject.GetPropertyValue(name);
		}

		public void SetPropertyBaseValue(StaticString name, float value)
		{
			this.SimulationObject.SetPropertyBaseValue(name, value);
		}

		public void Refresh(bool silent)
		{
			this.silent = silent;
			this.SimulationObject.Refresh();
			this.silent = false;
		}

		private void Bind(SimulationObject simulationObject)
		{
			this.SimulationObject = simulationObject;
			simulationObject.Refreshed += this.OnRefreshed;
		}

		private void OnRefreshed()
		{
			if (!this.silent && this.Refreshed != null)
			{
				this.Refreshed(this);
			}
		}
	}
}
