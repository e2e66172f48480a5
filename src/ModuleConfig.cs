/*
 * Configures a buildable module from XML: its simulation class, build cost and duration, attack
 * and AI target types, and placement and power flags. Its only computed value is the industry
 * cost, which grows with the number of alive major modules read from the Dungeon singleton. The
 * constructor sets NeedRoomPower, so that default holds whenever the XML leaves the attribute out.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class ModuleConfig : IDatatableElement
{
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

    [XmlAttribute("SimClass")]
    public string SimClass { get; private set; }

    [XmlAttribute("BuildBaseIndustryCost")]
    public float BuildBaseIndustryCost { get; private set; }

    [XmlAttribute("BuildIndustryCostIncrement")]
    public float BuildIndustryCostIncrement { get; private set; }

    [XmlAttribute("BuildDuration")]
    public float BuildDuration { get; private set; }

    [XmlAttribute("AttackType")]
    public string AttackType { get; private set; }

    /// <summary>
    /// Stored as an enum and serialized through its string name, parsed with ToEnum when read.
    /// </summary>
    [XmlAttribute("AITargetType")]
    public string XmlSerializableAITargetType
    {
        get
        {
            return this.AITargetType.ToString();
        }
        set
        {
            this.AITargetType = value.ToEnum<AITargetType>();
        }
    }

    [XmlIgnore]
    public AITargetType AITargetType { get; private set; }

    [XmlAttribute("NeedRoomPower")]
    public bool NeedRoomPower { get; private set; }

    /// <summary>
    /// If true, this module will attract the merchant when present in the room.
    /// </summary>
    [XmlAttribute("AttractMerchant")]
    public bool AttractMerchant { get; private set; }

    [XmlAttribute("Rotate")]
    public bool Rotate { get; private set; }

    [XmlAttribute("Unremovable")]
    public bool Unremovable { get; private set; }

    [XmlAttribute("HasSpecialBase")]
    public bool HasSpecialBase { get; private set; }

    /// <summary>
    /// If true, this modules can be used to power a room.
    /// </summary>
    [XmlAttribute("PowersRoom")]
    public bool PowersRoom { get; private set; }
    #endregion

    #region IDatatableElement implementation

    [XmlIgnore]
    public StaticString Name { get; private set; }

    #endregion

    #region Getter & Setters

    /// <summary>
    /// Adds BuildIndustryCostIncrement once for each alive major module to the base cost. For
    /// example, base 20, increment 5 and 3 modules give 35. An increment of zero or less returns
    /// the base without querying Dungeon.
    /// </summary>
    public float GetIndustryCost()
    {
        float industry = this.BuildBaseIndustryCost;
        if (this.BuildIndustryCostIncrement > 0.0f)
        {
            Dungeon dungeon = SingletonManager.Get<Dungeon>();
            int aliveMajorModuleCount = dungeon.AliveMajorModuleCount;
            if (aliveMajorModuleCount > 0)
            {
                industry += this.BuildIndustryCostIncrement * aliveMajorModuleCount;
            }
        }
        return industry;
    }
    #endregion

    public ModuleConfig()
    {
        // Modules need room power unless the XML sets NeedRoomPower to false, because the
        // serializer only overwrites attributes that are present.
        this.NeedRoomPower = true;
    }
}
