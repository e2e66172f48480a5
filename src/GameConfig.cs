/*
 * Holds the game's main balance and generation settings, loaded from XML into one database entry.
 * The entry has fixed numbers, per-level curves and nested config arrays. GetGameConfig returns
 * that entry and, on its first call, builds a list of mob configs kept only when the DLC
 * controller reports them available. GetTileset reads the tileset from a curve; when the curve
 * gives None, it picks one at random. That random pick is kept in a static field shared by all
 * instances, so every caller gets the same tileset until ResetRandomTileset clears it.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class GameConfig : IDatatableElement
{
    /// <summary>
    /// StaticString is not written to XML directly; XmlSerializableName maps the "Name" attribute
    /// onto this property.
    /// </summary>
    [XmlIgnore]
    public StaticString Name { get; private set; }
    [XmlAttribute(AttributeName = "Name")]
    public string XmlSerializableName
    {
        // The getter and the setter both rely on implicit conversions between StaticString and
        // string.
        get
        {
            return Name;
        }
        set
        {
            Name = value;
        }
    }

    [XmlAttribute("HeroHealPct")]
    public float HeroHealPct { get; private set; }
    [XmlAttribute("MaxLevelCount")]
    public int MaxLevelCount { get; private set; }
    // ---------------------------
    // Attack Parameters
    // ---------------------------
    [XmlAttribute(AttributeName = "ShortLongAttackRangeThreshold")]
    public float ShortLongAttackRangeThreshold { get; private set; }
    // ---------------------------
    // Blueprint Research parameters
    // ---------------------------
    [XmlAttribute("BluePrintResearchTurnCount")]
    public int BluePrintResearchTurnCount { get; private set; }
    [XmlAttribute("NewBluePrintWeight")]
    public int NewBluePrintWeight { get; private set; }
    [XmlAttribute("LvlPlus1BluePrintWeight")]
    public int LvlPlus1BluePrintWeight { get; private set; }
    [XmlAttribute("LvlPlus2BluePrintWeight")]
    public int LvlPlus2BluePrintWeight { get; private set; }
    // ---------------------------
    // Score parameters
    // ---------------------------
    [XmlAttribute(AttributeName = "OpenedDoorScore")]
    public float OpenedDoorScore { get; private set; }
    [XmlAttribute(AttributeName = "ActionOpenedDoorScore")]
    public float ActionOpenedDoorScore { get; private set; }
    [XmlAttribute(AttributeName = "GatheredFISScore")]
    public float GatheredFISScore { get; private set; }
    [XmlAttribute(AttributeName = "KilledMobScore")]
    public float KilledMobScore { get; private set; }
    [XmlAttribute(AttributeName = "LootedDustScore")]
    public float LootedDustScore { get; private set; }
    [XmlAttribute(AttributeName = "LostHeroScore")]
    public float LostHeroScore { get; private set; }
    [XmlAttribute(AttributeName = "LeftOverFISScore")]
    public float LeftOverFISScore { get; private set; }
    [XmlAttribute(AttributeName = "SkillLevelScienceCoef")]
    public float SkillLevelScienceCoef { get; private set; }
    // ---------------------------
    // Dust Factory and Cryo Capsule parameters
    // ---------------------------
    [XmlAttribute(AttributeName = "DustFactoryActivationIndustryCost")]
    public float DustFactoryActivationIndustryCost { get; private set; }
    [XmlAttribute(AttributeName = "DustFactoryMinDust")]
    public float DustFactoryMinDust { get; private set; }
    [XmlAttribute(AttributeName = "DustFactoryMaxDust")]
    public float DustFactoryMaxDust { get; private set; }
    [XmlAttribute(AttributeName = "DustFactoryExplosionProb")]
    public float DustFactoryExplosionProb { get; private set; }

    [XmlAttribute(AttributeName = "CryoCapsuleActivationIndustryCost")]
    public float CryoCapsuleActivationIndustryCost { get; private set; }
    [XmlAttribute(AttributeName = "CryoCapsuleHeroProbWeight")]
    public float CryoCapsuleHeroProbWeight { get; private set; }
    [XmlAttribute(AttributeName = "CryoCapsuleFoodProbWeight")]
    public float CryoCapsuleFoodProbWeight { get; private set; }
    [XmlAttribute(AttributeName = "CryoCapsuleToxicCloudProbWeight")]
    public float CryoCapsuleToxicCloudProbWeight { get; private set; }
    [XmlAttribute(AttributeName = "CryoCapsuleMinFood")]
    public float CryoCapsuleMinFood { get; private set; }
    [XmlAttribute(AttributeName = "CryoCapsuleMaxFood")]
    public float CryoCapsuleMaxFood { get; private set; }
    [XmlAttribute(AttributeName = "CryoCapsuleToxicCloudTurnCount")]
    public int CryoCapsuleToxicCloudTurnCount { get; private set; }

    // ---------------------------
    // MOB parameters
    // ---------------------------
    [XmlAttribute("MaxMobPerTile")]
    public float MaxMobPerTile { get; private set; }      // used in the DynamicMobPopulator.RefreshMap
    [XmlAttribute("MaxTotalMobCount")]
    public int MaxTotalMobCount { get; private set; }   // used in the DynamicMobPopulator.RefreshMap

    // ---------------------------
    // Mob / Event / Loot Spawning parameters
    // ---------------------------
    // used ARTIFACT item only
    [XmlAttribute("DifficultyTarget")]
    public float DifficultyTarget { get; private set; }

    [XmlAttribute("EventProbWeightBonusMultiplier")]
    public float EventProbWeightBonusMultiplier { get; private set; }

    // Those values are used as a 'base' value by the item max probability
    // Full values: ItemConfig.ItemConfigPreset.SpawnMaxProbability (for a 'mean' difficulty)
    [XmlAttribute("MobSpawnLevelDifficultyBaseValue")]
    public float MobSpawnLevelDifficultyBaseValue { get; private set; }
    [XmlAttribute("HeroSpawnLevelDifficultyValue")]
    public float HeroSpawnLevelDifficultyValue { get; private set; }
    [XmlAttribute("HeroItemSpawnLevelDifficultyBaseValue")]
    public float HeroItemSpawnLevelDifficultyBaseValue { get; private set; }
    [XmlAttribute("FIDSItemSpawnLevelDifficultyBaseValue")]
    public float FIDSItemSpawnLevelDifficultyBaseValue { get; private set; }
    [XmlAttribute("RoomDustLootLevelDifficultyBaseValue")]
    public float RoomDustLootLevelDifficultyBaseValue { get; private set; }
    [XmlAttribute("MerchantSpawnLevelDifficultyValue")]
    public float MerchantSpawnLevelDifficultyValue { get; private set; }
    [XmlAttribute("ArtifactSpawnLevelDifficultyValue")]
    public float ArtifactSpawnLevelDifficultyValue { get; private set; }
    [XmlAttribute("SteleSpawnLevelDifficultyValue")]
    public float SteleSpawnLevelDifficultyValue { get; private set; }
    [XmlAttribute("DustFactorySpawnLevelDifficultyValue")]
    public float DustFactorySpawnLevelDifficultyValue { get; private set; }
    [XmlAttribute("CryoCapsuleSpawnLevelDifficultyValue")]
    public float CryoCapsuleSpawnLevelDifficultyValue { get; private set; }
    [XmlAttribute("ToxicCloudSpawnLevelDifficultyValue")]
    public float ToxicCloudSpawnLevelDifficultyValue { get; private set; }

    /// <summary>
    /// Values of type CurveDefinedValue are read from child elements, not attributes, and are
    /// evaluated through GetValue; GetTileset shows a call with a null argument.
    /// </summary>
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "CrystalPhaseDoorOpeningDelayMin")]
    public CurveDefinedValue CrystalPhaseDoorOpeningDelayMin { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "CrystalPhaseDoorOpeningDelayMax")]
    public CurveDefinedValue CrystalPhaseDoorOpeningDelayMax { get; private set; }

    [XmlAttribute("DismissingFoodCoef")]
    public float DismissingFoodCoef { get; private set; }
    [XmlAttribute("HiringFoodCoef")]
    public float HiringFoodCoef { get; private set; }
    [XmlAttribute("RespawnFoodCoef")]
    public float RespawnFoodCoef { get; private set; }

    [XmlAttribute("WoundedDialogTriggerHealthRatio")]
    public float WoundedDialogTriggerHealthRatio { get; private set; }

    [XmlAttribute("TamedMobMaxLevel")]
    public int TamedMobMaxLevel { get; private set; }

    /// <summary>
    /// Read from an InitUnlockedHeroes wrapper element holding one InitUnlockedHero child per
    /// string entry.
    /// </summary>
    [XmlArray("InitUnlockedHeroes")]
    [XmlArrayItem("InitUnlockedHero")]
    public string[] InitUnlockedHeroes { get; private set; }

    /// <summary>
    /// GetTileset evaluates this curve and casts the result to int before converting it to the
    /// enum, so a fractional value such as 2.7 becomes 2.
    /// </summary>
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "Tileset")]
    public CurveDefinedValue XmlSerializableTileset { get; private set; }
    /// <summary>
    /// One static value for all GameConfig instances, not one per instance; None means no random
    /// tileset has been picked yet, and ResetRandomTileset puts it back to None.
    /// </summary>
    private static Tileset randomTileset = Tileset.None;

    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "PlayerInitHeroCount")]
    public CurveDefinedValue PlayerInitHeroCount { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "PlayerMaxHeroCount")]
    public CurveDefinedValue PlayerMaxHeroCount { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "DungeonRoomCountMin")]
    public CurveDefinedValue DungeonRoomCountMin { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "DungeonRoomCountMax")]
    public CurveDefinedValue DungeonRoomCountMax { get; private set; }

    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "RoomMajorModuleSlotProbability")]
    public CurveDefinedValue RoomMajorModuleSlotProbability { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "RoomMinorModuleSlotProbability")]
    public CurveDefinedValue RoomMinorModuleSlotProbability { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "RoomMinorModuleSlotCountMin")]
    public CurveDefinedValue RoomMinorModuleSlotCountMin { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "RoomMinorModuleSlotCountMax")]
    public CurveDefinedValue RoomMinorModuleSlotCountMax { get; private set; }

    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "LevelMobClassCountMin")]
    public CurveDefinedValue LevelMobClassCountMin { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "LevelMobClassCountMax")]
    public CurveDefinedValue LevelMobClassCountMax { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "PreviousLevelMobClassCountMin")]
    public CurveDefinedValue PreviousLevelMobClassCountMin { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "PreviousLevelMobClassCountMax")]
    public CurveDefinedValue PreviousLevelMobClassCountMax { get; private set; }
    /// <summary>
    /// Holds every mob config from XML, including those whose DLC is unavailable;
    /// FilteredMobConfigs holds the DLC-checked subset.
    /// </summary>
    [XmlArray("MobConfigs")]
    [XmlArrayItem("MobConfig")]
    public MobConfig[] MobConfigs { get; private set; }

    /// <summary>
    /// Gives callers the single shared config and, as a side effect, fills FilteredMobConfigs on
    /// the first call made on that entry.
    /// </summary>
    public static GameConfig GetGameConfig()
    {
        // Only the first database value is used, so the database must hold at least one entry.
        var config = Databases.GetDatabase<GameConfig>().GetValues()[0];

        // Where(...).ToArray() gives an array even when no mob passes the check, so filtering runs
        // at most once per entry; an empty filtered result is kept as it is and not built again.
        if (config.FilteredMobConfigs == null)
        {
            // The DLC controller is fetched only when the filter is built, so later calls do not
            // touch it.
            var dlcManager = SingletonManager.Get<DLCController>();
            config.FilteredMobConfigs = config.MobConfigs
                .Where(mob => dlcManager.IsObjectAvailable(DLCObjectType.Mob, mob.Name))
                .ToArray();
        }

        return config;
    }

    /// <summary>
    /// Not read from XML; stays null until GetGameConfig builds it, so code that reaches this entry
    /// some other way sees null.
    /// </summary>
    [XmlIgnore]
    public MobConfig[] FilteredMobConfigs { get; private set; }

    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "RoomDifficultyMin")]
    public CurveDefinedValue RoomDifficultyMin { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "RoomDifficultyMax")]
    public CurveDefinedValue RoomDifficultyMax { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "WaveCountMin")]
    public CurveDefinedValue WaveCountMin { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "WaveCountMax")]
    public CurveDefinedValue WaveCountMax { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "WaveDifficultyMin")]
    public CurveDefinedValue WaveDifficultyMin { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "WaveDifficultyMax")]
    public CurveDefinedValue WaveDifficultyMax { get; private set; }
    /// <summary>
    /// XmlElementAttribute is the same attribute as XmlElement, written with its full class name;
    /// the two spellings behave alike.
    /// </summary>
    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "ExitWaveCountMin")]
    public CurveDefinedValue ExitWaveCountMin { get; private set; }
    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "ExitWaveCountMax")]
    public CurveDefinedValue ExitWaveCountMax { get; private set; }
    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "ExitWaveDifficultyMin")]
    public CurveDefinedValue ExitWaveDifficultyMin { get; private set; }
    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "ExitWaveDifficultyMax")]
    public CurveDefinedValue ExitWaveDifficultyMax { get; private set; }
    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "ExitWaveDelayMin")]
    public CurveDefinedValue ExitWaveDelayMin { get; private set; }
    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "ExitWaveDelayMax")]
    public CurveDefinedValue ExitWaveDelayMax { get; private set; }

    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "DungeonRoomDustLootMin")]
    public CurveDefinedValue DungeonRoomDustLootMin { get; private set; }
    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "DungeonRoomDustLootMax")]
    public CurveDefinedValue DungeonRoomDustLootMax { get; private set; }
    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "RoomDustLootProbWeight")]
    public CurveDefinedValue RoomDustLootProbWeight { get; private set; }
    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "RoomDustLootMin")]
    public CurveDefinedValue RoomDustLootMin { get; private set; }
    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "RoomDustLootMax")]
    public CurveDefinedValue RoomDustLootMax { get; private set; }

    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "EMPDuration")]
    public CurveDefinedValue EMPDuration { get; private set; }
    [XmlElement(Type = typeof(CurveDefinedValue), ElementName = "EMPRoomCount")]
    public CurveDefinedValue EMPRoomCount { get; private set; }

    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "ActionDoorFISBonus")]
    public CurveDefinedValue ActionDoorFISBonus { get; private set; }

    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "FreeHeroMinLevel")]
    public CurveDefinedValue FreeHeroMinLevel { get; private set; }
    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "FreeHeroMaxLevel")]
    public CurveDefinedValue FreeHeroMaxLevel { get; private set; }

    [XmlElementAttribute(Type = typeof(CurveDefinedValue), ElementName = "ResetResearchesCost")]
    public CurveDefinedValue ResetResearchesCost { get; private set; }

    [XmlAttribute("EMPSelectionPct")]
    public float EMPSelectionPct { get; private set; }

    [XmlAttribute("MultiplayerMinPlayerCount")]
    public int MultiplayerMinPlayerCount { get; private set; }
    [XmlAttribute("MultiplayerMaxPlayerCount")]
    public int MultiplayerMaxPlayerCount { get; private set; }
    [XmlAttribute("MaxHeroCount")]
    public int MaxHeroCount { get; private set; }
    [XmlAttribute("BackPackCapacity")]
    public int BackPackCapacity { get; private set; }

    [XmlArray("StaticRoomEventConfigs")]
    [XmlArrayItem("StaticRoomEventConfig")]
    public StaticRoomEventConfig[] StaticRoomEventConfigs { get; private set; }
    [XmlArray("DynamicEventCombinationConfigs")]
    [XmlArrayItem("DynamicEventCombinationConfig")]
    public DynamicEventCombinationConfig[] DynamicEventCombinationConfigs { get; private set; }
    [XmlArray("DynamicRoomEventConfigs")]
    [XmlArrayItem("DynamicRoomEventConfig")]
    public DynamicRoomEventConfig[] DynamicRoomEventConfigs { get; private set; }
    [XmlArray("DynamicDungeonEventConfigs")]
    [XmlArrayItem("DynamicDungeonEventConfig")]
    public DynamicDungeonEventConfig[] DynamicDungeonEventConfigs { get; private set; }
    [XmlArray("SteleTypeEventConfigs")]
    [XmlArrayItem("SteleTypeEventConfig")]
    public SteleTypeEventConfig[] SteleTypeEventConfigs { get; private set; }

    /// <summary>
    /// After this call, the next GetTileset that finds None in the curve picks a new random tileset
    /// instead of reusing the old one.
    /// </summary>
    public static void ResetRandomTileset()
    {
        Diagnostics.Log("ResetRandomTileset");
        GameConfig.randomTileset = Tileset.None;
    }

    /// <summary>
    /// Returns the tileset the curve gives, or the shared random one when the curve gives None.
    /// </summary>
    public Tileset GetTileset()
    {
        Tileset tileset = ((int)XmlSerializableTileset.GetValue(null)).ToEnum<Tileset>();

        // None is treated as "choose at random", so a curve that evaluates to None hands the
        // choice to GetRandomTileset.
        if (tileset == Tileset.None)
        {
            tileset = GetRandomTileset();
        }

        return tileset;
    }

    private static Tileset PickRandomTileset()
    {
        Tileset[] tilesetValues = GenericUtilities.GetEnumValues<Tileset>();
        // Index 0 of the enum value array is never chosen. For example, with five values (indices
        // 0 to 4) the call is RangeInt(1, 5).
        Tileset result = tilesetValues[RandomGenerator.RangeInt(tilesetValues.GetLowerBound(0) + 1, tilesetValues.GetUpperBound(0) + 1)];
        return result;
    }

    /// <summary>
    /// Picks a tileset once and then returns the cached pick on later calls; the cache holds until
    /// ResetRandomTileset runs.
    /// </summary>
    private static Tileset GetRandomTileset()
    {
        if (GameConfig.randomTileset == Tileset.None)
        {
            GameConfig.randomTileset = PickRandomTileset();
        }
        return GameConfig.randomTileset;
    }

    /// <summary>
    /// Looks up the TilesetConfig entry by the tileset's enum name. Because random picks are
    /// cached, repeated calls return the same entry until the cache is reset.
    /// </summary>
    public TilesetConfig GetTilesetConfig()
    {
        return Databases.GetDatabase<TilesetConfig>().GetValue(GetTileset().ToString());
    }
}
