/*
 * Configures hero equipment items read from XML. The nested parameters name the item's category
 * and an optional type, and GetEquipmentCategoryAndType resolves them first against the
 * ItemHeroCategoryConfig database and then against that category's type list. The rarity helpers
 * pick or look up an entry in RarityParameters, and all of them report the rarity named by
 * CommonRarityName as null, so callers read null as common.
 */
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;

public class ItemHeroConfig : ItemConfig
{
    /// <summary>
    /// Category reference of an item: a required category name plus a type name that may be left
    /// out.
    /// </summary>
    public class ItemHeroCategoryParameters
    {
        #region Serializable Members
        [XmlAttribute("Name")]
        public string XmlSerializableCategoryName
        {
            get
            {
                return this.CategoryName;
            }
            set
            {
                CategoryName = value;
            }
        }

        [XmlAttribute("Type")]
        public string XmlSerializableTypeName
        {
            get
            {
                // Null passes through in both directions, so a missing Type attribute leaves
                // TypeName null, and IsCategoryMatching treats that as a wildcard.
                if (this.TypeName == null)
                {
                    return null;
                }
                return this.TypeName.ToString();
            }
            set
            {
                TypeName = (value == null) ? null : new StaticString(value);
            }
        }
        #endregion

        /// <summary>
        /// Category names must be equal, and a null TypeName on either side matches any type. For
        /// example, Weapon/Sword against Weapon with no type gives true, and Weapon/Sword against
        /// Weapon/Axe gives false. The argument is dereferenced, so it must not be null.
        /// </summary>
        public bool IsCategoryMatching(ItemHeroCategoryParameters category)
        {
            return this.CategoryName == category.CategoryName && (this.TypeName == null || category.TypeName == null || this.TypeName == category.TypeName);
        }
        [XmlIgnore]
        public StaticString CategoryName { get; private set; }

        [XmlIgnore]
        public StaticString TypeName { get; private set; }
        public static readonly StaticString WeaponCategory = "ItemHero_Weapon";
    }
    public ItemHeroConfig()
    {
        // Sets the item type here so every hero item deserialized through this class carries
        // ItemType.ItemHero.
        this.Type = ItemType.ItemHero;
    }
    public static StaticString CommonRarityName = "Common";
    #region Serializable Members
    [XmlArray("Skills")]
    [XmlArrayItem("Skill")]
    public string[] Skills { get; private set; }

    [XmlArray("Rarities")]
    [XmlArrayItem(Type = typeof(RarityConfig), ElementName = "Rarity")]
    public RarityConfig[] RarityParameters { get; set; }

    [XmlElement(Type = typeof(ItemHeroCategoryParameters), ElementName = "Category")]
    public ItemHeroCategoryParameters CategoryParameters { get; set; }

    [XmlAttribute("DestroyOnDeath")]
    public bool DestroyOnDeath { get; private set; }

    [XmlAttribute("CannotBeUnequipped")]
    public bool CannotBeUnequipped { get; private set; }

    [XmlIgnore]
    public StaticString AttackTypeConfigName { get; private set; }
    [XmlAttribute("AttackType")]
    public string XmlSerializableAttackType
    {
        get
        {
            return this.AttackTypeConfigName;
        }
        set
        {
            AttackTypeConfigName = value;
        }
    }
    #endregion

    public void GetEquipmentCategoryAndType(out ItemHeroCategoryConfig category, out ItemHeroCategoryConfig.ItemHeroType type)
    {
        // Both outputs are cleared first, so each early return leaves them null rather than
        // unassigned.
        category = null;
        type = null;

        IDatabase<ItemHeroCategoryConfig> categoryDatabase = Databases.GetDatabase<ItemHeroCategoryConfig>();

        Diagnostics.Assert(categoryDatabase != null);

        if (this.CategoryParameters == null || this.CategoryParameters.CategoryName == null)
            return;

        // A category name that is not in the database leaves category null and type unresolved.
        category = categoryDatabase.GetValue(this.CategoryParameters.CategoryName);

        if (category == null)
            return;

        // Type is null when no entry in the category carries the requested type name.
        type = category.GetItemHeroTypeByName(this.CategoryParameters.TypeName);
    }
    /// <summary>
    /// Draws a weighted random entry through ProbabilityConfig using the room and dungeon context.
    /// A pick named Common becomes null, so a common result never reaches the caller as an object.
    /// </summary>
    public RarityConfig PickRandomRarityParameters(int roomOpeningNumber = 0, int roomSurface = 0, int dungeonLevel = 0)
    {
        RarityConfig rarityConfig = ProbabilityConfig.PickRandomElement<RarityConfig>(this.RarityParameters, roomOpeningNumber, roomSurface, dungeonLevel);

        if (rarityConfig.Name == CommonRarityName)
            rarityConfig = null;

        return rarityConfig;
    }

    /// <summary>
    /// Same as PickRandomRarityParameters, but the dungeon level is a from..to range handed to the
    /// level-range picker.
    /// </summary>
    public RarityConfig PickRandomRarityParametersByLevelRange(int roomOpeningNumber = 0, int roomSurface = 0, int dungeonLevelFrom = 0, int dungeonLevelTo = 0)
    {
        RarityConfig rarityConfig = ProbabilityConfig.PickRandomElementByLevelRange<RarityConfig>(this.RarityParameters, roomOpeningNumber, roomSurface, dungeonLevelFrom, dungeonLevelTo);

        if (rarityConfig.Name == CommonRarityName)
            rarityConfig = null;

        return rarityConfig;
    }

    public RarityConfig GetRandomRarityParametersByName(StaticString rarityName)
    {
        // Null and Common return null without scanning, which matches how the pickers report the
        // common rarity.
        if (rarityName == null || rarityName == ItemHeroConfig.CommonRarityName)
            return null;

        for (int index = 0; index < this.RarityParameters.Length; ++index)
        {
            if (this.RarityParameters[index].Name == rarityName)
                return this.RarityParameters[index];
        }

        return null;
    }

}
