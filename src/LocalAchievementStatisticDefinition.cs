/*
 * Adds four settings, read from XML attributes of the same names, to the base statistic
 * definition; LocalAchievementStatistic copies them when created.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Achievement;

    public class LocalAchievementStatisticDefinition : AchievementStatisticDefinition
    {
        [XmlAttribute("BaseValue")]
        public float BaseValue { get; private set; }

        [XmlAttribute("Volatile")]
        public bool Volatile { get; private set; }

        [XmlAttribute("BestOnly")]
        public bool BestOnly { get; private set; }

        [XmlAttribute("Network")]
        public bool Network { get; private set; }
    }
