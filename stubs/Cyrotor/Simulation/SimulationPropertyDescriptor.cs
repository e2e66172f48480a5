// Replacement for the framework's simulation: the base value a descriptor gives a property.
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationPropertyDescriptor
	{
		private SimulationPropertyDescriptor()
		{
		}

		public SimulationPropertyDescriptor(string name, float baseValue)
		{
			this.Name = name;
			this.BaseValue = baseValue;
		}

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

		[XmlAttribute]
		public float BaseValue { get; set; }
	}
}
