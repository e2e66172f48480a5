/*
 * Wraps one hero item as a simulation object whose Cost and SellingCost properties come from
 * descriptors chosen by its config and rarity. BuildInventoryItem is the usual entry point. It
 * resolves the config by name and picks a rarity, then constructs the item, which registers a
 * unique ID in a category tied to the creating player. It then sets owner and gift flags, calls
 * Init to attach descriptors, and can place the item in an inventory. Prices are read from the
 * simulation properties and rounded up. MoveToInventory changes ownership through
 * Inventory.RemoveItem and AddItem.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;


/// <summary>
/// Corresponds to one item held in an inventory
/// </summary>
public class InventoryItem : SimulationObjectWrapper
{
	/// <summary>
	/// This value serves both as a descriptor name and as the suffix of every item's unique ID
	/// category.
	/// </summary>
	public static StaticString simulationType = new StaticString("ItemHero");
	
	public ItemHeroConfig ItemConfig { get; set; }
	public RarityConfig RarityCfg { get; set; }
    public ulong OwnerPlayerID { get; set; }

    public int UniqueID { get; private set; }
	public StaticString UniqueIDCategory { get; private set; }
    public bool IsGift { get; private set; }

    public Inventory CurrentInventory { get; set; }

    /// <summary>
    /// Stays null until Init runs.
    /// </summary>
    private IDatabase<SimulationDescriptor> descriptorsDatabase = null;
    private string defaultDescriptorName;

    /// <summary>
    /// Returns null when the ID is not registered to an InventoryItem.
    /// </summary>
    public static InventoryItem GetItem(string uniqueIDCategory, int uniqueID)
    {
        return UniqueIDManager.GetObject(new StaticString(uniqueIDCategory), uniqueID) as InventoryItem;
    }

	/// <summary>
	/// Builds the creator ID, an underscore, then the text of simulationType, so each creating
	/// player draws IDs from a separate category.
	/// </summary>
	private static StaticString GetItemUniqueIDCategory(ulong creatorPlayerID)
	{
		return new StaticString(string.Format("{0}_{1}", creatorPlayerID, simulationType));
	}

    /// <summary>
    /// Shortcut for for the ItemHero part of the code (should be removed/refactored for AbstractItem when the ItemHero part is mature.
    /// </summary>
    public static InventoryItem BuildInventoryItem(StaticString itemCfgName, StaticString rarityCfgName, Inventory targetInventory = null, ulong creatorPlayerID = ulong.MaxValue,
        bool isCreatorOwner = true,
        bool isGift = false)
    {
        // A null name, or a database entry that is not an ItemHeroConfig, returns null without
        // logging. Only a name missing from the database is logged.
        if (itemCfgName == null)
            return null;
        
        IDatabase<ItemConfig> itemHeroConfigDatabase = Databases.GetDatabase<ItemConfig>(false);
        ItemConfig itemConfig = null;

        if (itemHeroConfigDatabase.TryGetValue(itemCfgName, out itemConfig))
        {
            ItemHeroConfig itemHeroConfig = null;

            if (itemConfig is ItemHeroConfig)
            {
                itemHeroConfig = itemConfig as ItemHeroConfig;
            }
            
            if (itemHeroConfig != null)
            {
                // If this yields null, Init skips the rarity descriptor.
                RarityConfig rarityConfig = itemHeroConfig.GetRandomRarityParametersByName(rarityCfgName);

                // 18446744073709551615UL equals -1 cast to ulong
                if (creatorPlayerID == ulong.MaxValue)
                    creatorPlayerID = SingletonManager.Get<GameNetworkManager>().GetLocalPlayerID();

                InventoryItem item = new InventoryItem(itemHeroConfig, rarityConfig, creatorPlayerID);
                // The constructor already set the owner to the local player, so with
                // isCreatorOwner false the owner is the local player, not the creator.
                if (isCreatorOwner)
                    item.OwnerPlayerID = creatorPlayerID;

                item.IsGift = isGift;

                // Init reads ItemConfig and RarityCfg, so it must follow the constructor. The
                // descriptors are attached before the item joins targetInventory.
                item.Init();

                if (targetInventory != null)
                    targetInventory.AddItem(item);
                
                return item;
            }
        }
        else
        {
            Diagnostics.LogError("[InventoryItem] BuildInventoryItem: the item ({0}) is not defined in the database", itemCfgName); 
        }

        return null;
        
    }

    /// <summary>
    /// The unique ID is requested before Init(name) because the object name is built from it.
    /// Example: category "7_" plus simulationType with ID 12 gives that category followed by "#12".
    /// </summary>
    public InventoryItem(ItemHeroConfig config, RarityConfig rarity, ulong creatorPlayerID)
    {
		this.UniqueIDCategory = GetItemUniqueIDCategory(creatorPlayerID);
		this.UniqueID = UniqueIDManager.RequestUniqueID(this, this.UniqueIDCategory);

		StaticString itemObjectName = new StaticString(string.Format("{0}#{1}", this.UniqueIDCategory, this.UniqueID));
        
        this.Init(itemObjectName);

        Diagnostics.Assert(config != null);

        this.ItemConfig = config;
        this.RarityCfg = rarity;
        this.OwnerPlayerID = SingletonManager.Get<GameNetworkManager>().GetLocalPlayerID();
    }

    /// <summary>
    /// Adds up to three descriptors: simulationType, then simulationType_ConfigName, then that name
    /// plus "_" and the rarity name. Example: config Sword with rarity Rare gives ItemHero_Sword
    /// and ItemHero_Sword_Rare. A name missing from the database makes GetValue fail, and the final
    /// Refresh recomputes the properties.
    /// </summary>
    public void Init()
    {
        descriptorsDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

        Diagnostics.Assert(descriptorsDatabase != null);

		defaultDescriptorName = simulationType + "_" + ItemConfig.Name;

		this.SimulationObject.AddDescriptor(descriptorsDatabase.GetValue(simulationType));
        this.SimulationObject.AddDescriptor(descriptorsDatabase.GetValue(new StaticString(defaultDescriptorName)));

        if (RarityCfg != null)
        {
            this.SimulationObject.AddDescriptor(descriptorsDatabase.GetValue(new StaticString(defaultDescriptorName + "_" + RarityCfg.GetItemHeroRarityConfig().Name)));
        }

        this.SimulationObject.Refresh();
    }

	/// <summary>
	/// The merchant adjusts the Cost property, and the result is rounded up to a whole number
	/// returned as a float.
	/// </summary>
	public float GetCost(NPCMerchant merchant)
	{
        return Mathf.CeilToInt(merchant.GetCurrentPriceFor(GetPropertyValue(SimulationProperties.Cost)));
	}

	/// <summary>
	/// Example: Cost 10 with ExchangeRate 1.25 gives 12.5, which is rounded up to 13.
	/// </summary>
	public float GetCostForCurrency(FIDS currency)
	{                        
        CurrencyConfig CurrencyConfig = CurrencyConfig.GetCurrencyConfig(currency);
        return Mathf.CeilToInt(CurrencyConfig.ExchangeRate * GetPropertyValue(SimulationProperties.Cost));
	}

    public float GetBasicCost()
    {
        return Mathf.CeilToInt(GetPropertyValue(SimulationProperties.Cost));
    }

    /// <summary>
    /// Uses the SellingCost property instead of Cost, converted by the same exchange rate and
    /// rounded up.
    /// </summary>
    public float GetSellingCostForCurrency( FIDS currency )
    {
        CurrencyConfig CurrencyConfig = CurrencyConfig.GetCurrencyConfig( currency );
        return Mathf.CeilToInt( CurrencyConfig.ExchangeRate * GetPropertyValue( SimulationProperties.SellingCost ) );
    }

    // Buy methods

    public bool CanBuy(NPCMerchant merchant)
	{
		// Checks the local player's funds, whoever the OwnerPlayerID is.
		return Player.LocalPlayer.CanConsumeFIDS(GetCost(merchant), merchant.CurrencyCfg.Currency);
	}

    /// <summary>
    /// A null destination only removes the item from its current inventory. When the source and
    /// destination are equal, including both null, the call warns and does nothing. IsGift is
    /// cleared only when the item lands in an inventory.
    /// </summary>
    public void MoveToInventory(Inventory destInventory = null, bool silent = false)
    {
        if (CurrentInventory == destInventory)
        {
            Cyrotor.Diagnostics.LogWarning("Item already in destination inventory!");
            return;
        }

        if (CurrentInventory != null)
        {
            CurrentInventory.RemoveItem(this, silent);
        }

        if (destInventory != null)
        {
            IsGift = false;
            destInventory.AddItem(this, silent);
        }
    }
}
