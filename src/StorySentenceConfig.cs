/*
 * One spoken line with text, speaker and an overriding duration.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class StorySentenceConfig : IDatatableElement {

  [XmlIgnore] public StaticString Name { get; private set; }
  /// <summary>
  /// The Text attribute fills Name, so the sentence text also serves as its key.
  /// </summary>
  [XmlAttribute("Text")] public string Text { get { return (string)Name; } set { Name = value; } }
  [XmlAttribute("Speaker")] public string Speaker { get; private set; }
  [XmlAttribute("OverridenDuration")] public float OverridenDuration { get; private set; }
}
