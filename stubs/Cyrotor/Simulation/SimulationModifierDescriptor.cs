// Replacement for the framework's simulation: a modifier of a descriptor, changing a property of the objects its Path leads to.
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation
{
	public abstract class SimulationModifierDescriptor
	{
		protected SimulationModifierDescriptor()
		{
			this.Path = string.Empty;
		}

		public enum ModifierOperation
		{
			Addition,
			Add,
			Additive,
			Substraction,
			RelativeAdd,
			Multiplication,
			MultiplyByPercentage,
			Division,
			Exponentiation,
		}

		[XmlAttribute]
		public string TargetPropertyName { get; set; }

		[XmlAttribute]
		public ModifierOperation Operation { get; set; }

		[XmlAttribute]
		public string Path { get; set; }

		public abstract float ComputeValue(SimulationObject source, SimulationObject target, object context);
	}
}
