/*
 * Describes one hero level loaded from XML: a name, a food cost and a list of skill names. Two
 * skill flags are not part of the XML data.
 */
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;

public class HeroLevelConfig : IDatatableElement
{
    public HeroLevelConfig() : base()
    {
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }
    [XmlAttribute(AttributeName = "Name")]
    public string XmlSerializableName
    {
        get
        {
            return Name;
        }
        set
        {
            Name = value;
        }
    }
    [XmlAttribute]
    public float FoodCost { get; private set; }
    [XmlArray("Skills")]
    [XmlArrayItem("Skill")]
    public string[] Skills { get; private set; }

    // Local object
    [XmlIgnore]
    public bool HasPassiveSkills;
    /// <summary>
    /// Marked XmlIgnore, so loading never sets this flag or HasPassiveSkills; both stay false
    /// unless code assigns them after loading.
    /// </summary>
    [XmlIgnore]
    public bool HasActiveSkills;
};
