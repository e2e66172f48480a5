/*
 * Extends MaxedProbabilityConfig with an item type read from the "ItemType" attribute and a
 * FlatSprite flag. A nested struct pairs an item type with a prefab.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;

public class ItemConfig : MaxedProbabilityConfig
{
    public ItemConfig() : base()
    {
    }

    [Serializable]
    public struct ItemConfigPrefab
    {
        public ItemType Type;
        public GameObject Prefab;
    }

    [XmlIgnore]
    public ItemType Type { get; protected set; }
    [XmlAttribute(AttributeName = "ItemType")]
    public string XmlType
    {
        get
        {
            return Type.ToString();
        }
        // An unknown type name does not stop loading: the catch sets FIDS and logs an error naming
        // the bad value, so the entry still loads with that fallback type.
        set
        {
            try
            {
                Type = value.ToEnum<ItemType>();
            }
            catch
            {
                Type = ItemType.FIDS;
                Diagnostics.LogError("[ItemConfig] Unknown type (" + value + ")");
            }
        }
    }

    [XmlAttribute]
    public bool FlatSprite { get; set; }
}
