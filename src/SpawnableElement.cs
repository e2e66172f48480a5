/*
 * Names a spawnable element and holds, as XML attributes, an integer spawn probability and a
 * maximum count.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class SpawnableElement : IDatatableElement
  {
    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
      get{ return (string) this.Name; }
      set{ this.Name = (StaticString) value; }
    }

    [XmlAttribute("SpawnProb")]
    public int SpawnProb { get; private set; }

    [XmlAttribute("MaxCount")]
    public int MaxCount { get; private set; }
  }
