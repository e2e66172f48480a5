// Replacement for the framework's simulation: the kinds of modifier descriptors (a single value, or "$(Property)" of the source object).
using System.Globalization;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationModifierDescriptors
	{
		public class SingleSimulationModifierDescriptor : SimulationModifierDescriptor
		{
			private SingleSimulationModifierDescriptor()
			{
			}

			public SingleSimulationModifierDescriptor(string targetPropertyName, ModifierOperation operation, float value)
			{
				this.TargetPropertyName = targetPropertyName;
				this.Operation = operation;
				this.Value = value.ToString(CultureInfo.InvariantCulture);
			}

			[XmlAttribute]
			public string Value { get; set; }

			public override float ComputeValue(SimulationObject source, SimulationObject target, object context)
			{
				string value = (this.Value ?? string.Empty).Trim();
				if (value.StartsWith("$(") && value.EndsWith(")"))
				{
					return source.ReadValue(value.Substring(2, value.Length - 3), context as SimulationPropertyRefreshContext);
				}
				float number;
				if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				{
					Diagnostics.LogWarning("Modifier of " + this.TargetPropertyName + ": cannot read value \"" + value + "\"");
				}
				return number;
			}
		}
	}
}
