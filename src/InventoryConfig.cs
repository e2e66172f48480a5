/*
 * Names a default inventory loaded from XML and lists its starting items. Each item is a reference
 * by name and rarity.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class InventoryConfig : IDatatableElement
{
    public InventoryConfig() : base()
    {
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }
    [XmlAttribute(AttributeName = "Name")]
    public string XmlSerializableName
    {
        get
        {
            return Name;
        }
        set
        {
            Name = value;
        }
    }
    /// <summary>
    /// Read from an Items wrapper element with one Item child per ItemDatatableReference.
    /// </summary>
    [XmlArray("Items")]
    [XmlArrayItem(Type = typeof(ItemDatatableReference), ElementName = "Item")]
    public ItemDatatableReference[] DefaultItems { get; private set; }
}
