/*
 * Holds a rarity's name and display colour from XML. The colour is exposed as three float
 * attributes, Red, Green and Blue, all backed by a single UnityEngine Color.
 */
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ItemHeroRarityConfig : IDatatableElement
{
    [XmlIgnore]
    public StaticString Name { get; private set; }


    #region Serializable members
    [XmlAttribute("Name")]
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

    [XmlIgnore]
    public Color ColorValue { get; set; }

    [XmlAttribute]
    public float Red
    {
        get { return ColorValue.r; }
        // Each setter rebuilds the Color from the two current components it does not set, so the
        // attributes can be read in any order. The three-argument Color constructor sets alpha to
        // 1.
        set { ColorValue = new Color(value, ColorValue.g, ColorValue.b); }
    }

    [XmlAttribute]
    public float Green
    {
        get { return ColorValue.g; }
        set { ColorValue = new Color(ColorValue.r, value, ColorValue.b); }
    }

    [XmlAttribute]
    public float Blue
    {
        get { return ColorValue.b; }
        set { ColorValue = new Color(ColorValue.r, ColorValue.g, value); }
    }
    #endregion
}
