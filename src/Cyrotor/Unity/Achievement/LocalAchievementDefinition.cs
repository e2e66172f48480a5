/*
 * Describes one achievement as read from XML: each setting maps to an attribute of the same name,
 * and sub-achievements to a nested array element; LocalAchievement copies these values into its
 * runtime state.
 */
namespace Cyrotor.Unity.Achievement
{
	using System.Xml;
	using System.Xml.Serialization;
	
    public class LocalAchievementDefinition : AchievementDefinition
    {
        [XmlAttribute("StatisticName")]
        public string StatisticName { get; private set; }

        [XmlAttribute("StatisticTriggerValue")]
        public float StatisticTriggerValue { get; private set; }

        [XmlAttribute("Hidden")]
        public bool Hidden { get; private set; }

        [XmlAttribute("Volatile")]
        public bool Volatile { get; private set; }

        [XmlAttribute("Network")]
        public bool Network { get; private set; }

        [XmlArray("SubAchievements")]
        public string[] SubAchievements { get; private set; }                               
    }
}
