// Replacement for the framework's simulation: a named set of base values and modifiers, read from the Public/Simulation datatables.
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationDescriptor : IDatatableElement
	{
		private SimulationPropertyDescriptor[] propertyDescriptors = new SimulationPropertyDescriptor[0];
		private SimulationModifierDescriptor[] modifierDescriptors = new SimulationModifierDescriptor[0];

		[XmlIgnore]
		public StaticString Name { get; private set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		[XmlIgnore]
		public StaticString Type { get; private set; }

		[XmlAttribute("Type")]
		public string XmlSerializableType
		{
			get
			{
				return this.Type;
			}
			set
			{
				this.Type = value;
			}
		}

		[XmlElement("Property")]
		public SimulationPropertyDescriptor[] SimulationPropertyDescriptors
		{
			get
			{
				return this.propertyDescriptors;
			}
			set
			{
				this.propertyDescriptors = value ?? new SimulationPropertyDescriptor[0];
			}
		}

		[XmlElement("Modifier", typeof(SimulationModifierDescriptors.SingleSimulationModifierDescriptor))]
		public SimulationModifierDescriptor[] SimulationModifierDescriptors
		{
			get
			{
				return this.modifierDescriptors;
			}
			set
			{
				this.modifierDescriptors = value ?? new SimulationModifierDescriptor[0];
			}
		}

		public void Load(string name, string type, SimulationPropertyDescriptor[] propertyDescriptors, SimulationModifierDescriptor[] modifierDescriptors)
		{
			this.Name = name;
			this.Type = type;
			this.SimulationPropertyDescriptors = propertyDescriptors;
			this.SimulationModifierDescriptors = modifierDescriptors;
		}
	}
}
