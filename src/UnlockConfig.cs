/*
 * Names an unlockable entry and records its type as a string, both read from XML attributes.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class UnlockConfig : IDatatableElement
  {
    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlAttribute("Type")]
    public string Type { get; private set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
      get { return (string) this.Name; }
      set { this.Name = (StaticString) value; }
    }
  }
