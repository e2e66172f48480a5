using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Datatable entry holding a mob class's spawn limits, targeting and presentation settings.
/// </summary>
public class MobClassConfig : IDatatableElement
{
    #region Serializable members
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

    [XmlAttribute("DifficultyValue")]
    public int DifficultyValue { get; private set; }

    [XmlAttribute("AITargetType")]
    public string XmlSerializableAITargetType
    {
        get
        {
            return this.AITargetType.ToString();
        }
        set
        {
            // The string is converted to the enum on load, and the getter writes back the enum
            // name.
            this.AITargetType = value.ToEnum<AITargetType>();
        }
    }

    [XmlIgnore]
    public AITargetType AITargetType { get; private set; }

    [XmlAttribute("AttackType")]
    public string AttackType { get; private set; }

    [XmlAttribute("DeathSFXPath")]
    public string DeathSFXPath { get; private set; }

    /// <summary>
    /// True if the mob will be spawned in center/mid of the room.
    /// </summary>
    [XmlAttribute("SpawnCenter")]
    public bool SpawnCenter { get; private set; }

    /// <summary>
    /// Maximum level of the mob.
    /// </summary>
    [XmlAttribute("MaxLevel")]
    public int MaxLevel { get; private set; }

    /// <summary>
    /// True if the mob can make light around himself.
    /// </summary>
    [XmlAttribute("SelfLight")]
    public bool SelfLight { get; private set; }

    /// <summary>
    /// True if the mob is always visible.
    /// </summary>
    [XmlAttribute("AlwaysVisible")]
    public bool AlwaysVisible { get; private set; }
    #endregion
    /// <summary>
    /// Gets the name of the Notification icon.
    /// </summary>
    /// The name of the Notification icon.
    [XmlAttribute("NotificationIcon")]
    public string NotificationIcon { get; private set; }

    /// <summary>
    /// Gets the duration of the notification.
    /// </summary>
    /// The duration of the notification.
    [XmlAttribute("NotificationDuration")]
    public float NotificationDuration { get; private set; }

    /// <summary>
    /// Mobs will be able to spawn in rooms with a number of openings that is greater or equal to the value.
    /// </summary>
    /// The index of the opening.
    [XmlAttribute("MinRoomOpeningIndex")]
    public int MinRoomOpeningIndex { get; private set; }

    /// <summary>
    /// Mobs will be able to spawn in rooms with a number of openings that is greater or equal to the value.
    /// </summary>
    /// The index of the opening.
    [XmlAttribute("MinRoomOpeningIndexIfNew")]
    public int MinRoomOpeningIndexIfNew { get; private set; }

    /// <summary>
    /// Maximum number of mobs of this class per wave.
    /// </summary>
    /// The maximum number of mobs of this class per wave.
    [XmlAttribute("MaxPerWave")]
    public int MaxPerWave { get; private set; }

    /// <summary>
    /// Maximum number of mobs of this class per room.
    /// </summary>
    /// The maximum number of mobs of this class per room.
    [XmlAttribute("MaxPerRoom")]
    public int MaxPerRoom { get; private set; }

    /// <summary>
    /// Defaults to true in the constructor, unlike the other flags, which default to false.
    /// </summary>
    [XmlAttribute("IsElligibleForExitWave")]
    public bool IsElligibleForExitWave { get; private set; }
    [XmlAttribute("Immobile")]
    public bool Immobile { get; private set; }

    /// <summary>
    /// Set only through XmlSerializableName.
    /// </summary>
    [XmlIgnore]
    public StaticString Name { get; private set; }
    /// <summary>
    /// These defaults apply when the XML omits the attributes: no minimum opening count, no
    /// per-wave or per-room cap, and eligible for exit waves.
    /// </summary>
    public MobClassConfig()
    {
        this.MinRoomOpeningIndex = 0;
        this.MinRoomOpeningIndexIfNew = 0;
        // int.MaxValue works as "no limit" for both caps.
        this.MaxPerWave = int.MaxValue;
        this.MaxPerRoom = int.MaxValue;
        this.IsElligibleForExitWave = true;
    }
}
