/*
 * Holds one ship's settings read from XML attributes and arrays: flags that forbid or enable
 * gameplay features, starting and unavailable blueprints and items, and some visual options. It
 * also builds localization keys from the ship's name. Once per instance, it derives the full list
 * of blueprints the ship cannot use by joining the XML list with the blueprints the DLC controller
 * reports as unavailable.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using System.Linq;

public class ShipConfig : IDatatableElement
{
    public ShipConfig()
    {
        // CrystalType is "Normal" unless the XML supplies another value.
        this.CrystalType = "Normal";
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get { return this.Name; }
        set { this.Name = value; }
    }

    [XmlAttribute("AbscissaValue")]
    public int AbscissaValue { get; private set; }

    [XmlAttribute("LevelCount")]
    public int LevelCount { get; private set; }

    [XmlAttribute("CrystalType")]
    public string CrystalType { get; private set; }

    [XmlAttribute("ForbidPause")]
    public bool ForbidPause { get; private set; }

    [XmlAttribute("ForbidHeal")]
    public bool ForbidHeal { get; private set; }

    [XmlAttribute("ForbidStrategyHealthRegen")]
    public bool ForbidStrategyHealthRegen { get; private set; }

    [XmlAttribute("ForbiddenAITarget")]
    public string ForbiddenAITarget { get; private set; }

    [XmlAttribute("ForbidMultiplayer")]
    public bool ForbidMultiplayer { get; private set; }

    [XmlAttribute("ForbidUnpower")]
    public bool ForbidUnpower { get; private set; }

    [XmlAttribute("UseWallProps")]
    public bool UseWallProps { get; private set; }

    [XmlAttribute("UseAlternativePulseFX")]
    public bool UseAlternativePulseFX { get; private set; }

    [XmlAttribute("UseLightColorShift")]
    public bool UseLightColorShift { get; private set; }

    [XmlArray("InitialBluePrints")]
    [XmlArrayItem("BluePrint")]
    public string[] InitBluePrints { get; private set; }

    [XmlArray("UnavailableBluePrints")]
    [XmlArrayItem("BluePrint")]
    public string[] UnavailableBluePrints { get; private set; }

    /// <summary>
    /// Cache for FilteredUnavailableBluePrints, null until the first read.
    /// </summary>
    private string[] filteredUnavailableBluePrints;

    [XmlIgnore]
    public string[] FilteredUnavailableBluePrints
    {
        get
        {
            // Computed on the first read only. Later changes to DLC availability or to
            // UnavailableBluePrints do not reach the cached array.
            if (this.filteredUnavailableBluePrints == null)
            {
                DLCController dlcManager = SingletonManager.Get<DLCController>(true);

                // Names of every blueprint in the database that the DLC controller does not report
                // as available.
                List<string> bplist = Cyrotor.Unity.Framework.Databases.GetDatabase<BluePrintConfig>(false)
                    .GetValues()
                    .Where(bp => !dlcManager.IsObjectAvailable(DLCObjectType.BluePrint, bp.Name))
                    .Select(bp => bp.Name.ToString())
                    .ToList();

                // The ship's own list is appended after the DLC names, so a name present in both
                // appears twice.
                bplist.AddRange(this.UnavailableBluePrints);

                this.filteredUnavailableBluePrints = bplist.ToArray();
            }
            return this.filteredUnavailableBluePrints;
        }
    }

    [XmlArray("UnavailableItems")]
    [XmlArrayItem("Item")]
    public string[] UnavailableItems { get; private set; }

    [XmlArray("InitialItems")]
    [XmlArrayItem(Type = typeof(ItemDatatableReference), ElementName = "Item")]
    public ItemDatatableReference[] InitialItems { get; private set; }

    /// <summary>
    /// Pairs an item name with a rarity name for a starting item, both read as XML attributes.
    /// </summary>
    public class ItemDatatableReference
    {
        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [XmlIgnore]
        public StaticString RarityName { get; private set; }

        [XmlAttribute("Rarity")]
        public string XmlSerializableRarityName
        {
            get { return this.RarityName; }
            set { this.RarityName = value; }
        }
    }

    public string GetLocalizedName(bool locked = false)
    {
        // The key is "%ShipTitle_", then "Locked_" when locked, then the name. A ship named Scout
        // gives "%ShipTitle_Locked_Scout".
        return AgeLocalizer.Instance.LocalizeString("%ShipTitle_" + (locked ? "Locked_" : string.Empty) + this.Name);
    }

    public string GetLocalizedDescription()
    {
        return AgeLocalizer.Instance.LocalizeString("%ShipDescription_" + this.Name);
    }

    public string GetLocalizedUnlockDescription()
    {
        // Uses the same "Locked_" infix scheme as the locked title key.
        return AgeLocalizer.Instance.LocalizeString("%ShipDescription_Locked_" + this.Name);
    }
}
