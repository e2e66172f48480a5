/*
 * Describes one tutorial step read from XML: its text, the condition tied to it, and its 3D and 2D
 * arrow targets.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class TutorialStepConfig : IDatatableElement
  {
    [XmlIgnore]
    public StaticString Name { get; private set; }

    /// <summary>
    /// The Text attribute is stored as Name, so a step's text also serves as its datatable key.
    /// </summary>
    [XmlAttribute("Text")]
    public string Text
    {
        get { return this.Name; }
        set { this.Name = value; }
    }

    [XmlAttribute("Condition")]
    public TutorialCondition Condition { get; private set; }

    [XmlAttribute("ArrowTarget3D")]
    public string ArrowTarget3D { get; private set; }

    [XmlAttribute("ArrowTarget2D")]
    public string ArrowTarget2D { get; private set; }
  }
