// Replacement for the framework's simulation: a property of a SimulationObject with its base and computed values.
using System.Collections.Generic;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationProperty
	{
		internal SimulationProperty(StaticString name)
		{
			this.Name = name;
			this.ModifierProviders = new List<object>();
		}

		public StaticString Name { get; private set; }

		public float BaseValue { get; internal set; }

		public float Value { get; internal set; }

		public List<object> ModifierProviders { get; private set; }

		internal int Pass { get; set; }

		internal bool Computing { get; set; }
	}
}
