/*
 * Story dialog between the named heroes, made of ordered steps loaded from XML, plus a runtime
 * index into those steps.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class StoryDialogConfig : IDatatableElement {
  public StoryDialogConfig() {
    // -1 means no step has been reached yet; the index is not serialized.
    CurrentStepIndex = -1;
  }

  [XmlIgnore] public StaticString Name { get; private set; }
  [XmlAttribute("Name")] public string XmlSerializableName { get { return (string)Name; } set { Name = value; } }
  [XmlArray("Heroes"), XmlArrayItem("HeroName")] public string[] Heroes { get; private set; }
  [XmlArray("Steps"), XmlArrayItem(typeof(StoryDialogStepConfig), ElementName = "Step")]
  public StoryDialogStepConfig[] Steps { get; set; }
  [XmlIgnore] public int CurrentStepIndex { get; set; }
}
