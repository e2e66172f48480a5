/*
 * Refers to an item by name, with a rarity name. Both are read as string attributes and stored as
 * StaticString.
 */
using System.Xml;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;

public class ItemDatatableReference
{
    public ItemDatatableReference() : base()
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
    /// Filled from the "Rarity" attribute through XmlSerializableRarityName, which converts between
    /// string and StaticString.
    /// </summary>
    [XmlIgnore]
    public StaticString RarityName { get; private set; }
    [XmlAttribute("Rarity")]
    public string XmlSerializableRarityName
    {
        get
        {
            return RarityName;
        }
        set
        {
            RarityName = value;
        }
    }
}
