/*
 * Datatable element for an event, keyed by a StaticString name, with a jingle sound path and a
 * ForcedPositiveEvent flag.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class EventConfig : IDatatableElement {

  [XmlIgnore] public StaticString Name { get; private set; }
  [XmlAttribute("Name")] public string XmlSerializableName { get { return (string)Name; } set { Name = value; } }
	[XmlAttribute("SFXJinglePath")] public string SFXJinglePath { get; private set; }
	[XmlAttribute("ForcedPositiveEvent")] public bool ForcedPositiveEvent { get; private set; }
}
