/*
 * Holds a named combination of events with a probability weight curve, loaded from XML.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class DynamicEventCombinationConfig {

  [XmlIgnore] public StaticString Name { get; private set; }
  /// <summary>
  /// The serializer reads and writes Name through this string, because the StaticString property is
  /// ignored by XML.
  /// </summary>
  [XmlAttribute("Name")] public string XmlSerializableName { get { return (string)Name; } set { Name = value; } }
  [XmlElement(typeof(CurveDefinedValue), ElementName = "ProbWeight")]
  public CurveDefinedValue ProbWeight { get; private set; }
}
