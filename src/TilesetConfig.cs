/*
 * Names a tileset and holds the paths of its ambient sound and its door-opening sound, both read
 * from XML attributes.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class TilesetConfig : IDatatableElement
  {
    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
      get{ return (string) this.Name; }
      set{ this.Name = (StaticString) value; }
    }

    [XmlAttribute("AmbianceSFXPath")]
    public string AmbianceSFXPath { get; private set; }

    [XmlAttribute("DoorOpeningSFXPath")]
    public string DoorOpeningSFXPath { get; private set; }
  }
