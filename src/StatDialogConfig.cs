/*
 * Datatable element that pairs a StatDialogCondition with a list of sentences, keyed by a
 * StaticString name.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;


public class StatDialogConfig : IDatatableElement {

  [XmlIgnore] public StaticString Name { get; private set; }
  [XmlAttribute("Name")] public string XmlSerializableName { get { return (string)Name; } set { Name = value; } }
  [XmlAttribute("Condition")] public StatDialogCondition Condition { get; private set; }
  [XmlArray("Sentences"), XmlArrayItem("Sentence")] public string[] Sentences { get; private set; }
}
