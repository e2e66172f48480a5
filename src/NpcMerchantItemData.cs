using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Config for a NPC Merchant constant item.
/// </summary>
public class NPCMerchantItemData : IDatatableElement
{
    #region Serializable members
    /// <summary>
    /// The item name, referencing an ItemConfig element.
    /// </summary>
    /// The name of the item.
    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
        }
    }

    /// <summary>
    /// The rarity of the item.
    /// </summary>
    /// The rarity of the item.
    [XmlAttribute("Rarity")]
    public string Rarity { get; private set; }
    #endregion

    /// <summary>
    /// Set only through XmlSerializableName. Rarity, by contrast, stays a plain string and is not
    /// converted to StaticString on load.
    /// </summary>
    [XmlIgnore]
    public StaticString Name { get; private set; }
}
