/*
 * A named mob entry holding two curve-defined weights, SelectProbWeight and SpawnProbWeight, read
 * from XML. Name is kept as a StaticString and serialized through the string XmlSerializableName
 * wrapper.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;

public class MobConfig
{
    [XmlIgnore]
    public StaticString Name { get; private set; }

    #region Serializable members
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

    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "SelectProbWeight")]
    public CurveDefinedValue SelectProbWeight { get; private set; }

    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "SpawnProbWeight")]
    public CurveDefinedValue SpawnProbWeight { get; private set; }

    #endregion
}
