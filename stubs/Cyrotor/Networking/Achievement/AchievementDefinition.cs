// Replacement for the framework's achievement datatable elements: an achievement and a statistic, keyed by name.
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Achievement
{
	public class AchievementDefinition : IDatatableElement
	{
		[XmlIgnore]
		public StaticString Name { get; private set; }

		[XmlAttribute(AttributeName = "Name")]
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
	}

	public class AchievementStatisticDefinition : IDatatableElement
	{
		[XmlAttribute]
		public string Name { get; private set; }

		[XmlAttribute]
		public string Type { get; private set; }
	}
}
