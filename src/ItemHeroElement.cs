/*
 * Pairs an item config with a rarity config. It is built from an inventory item, from the two
 * configs directly, or from names looked up in the item database with the rarity rolled by name.
 * GetItemHeroName wraps the localized name in the rarity colour and "#REVERT#" when a colour
 * exists.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class ItemHeroElement
{
	public ItemHeroConfig ItemHeroCfg { get; private set; }
	public RarityConfig RarityCfg { get; private set; }


	public ItemHeroElement(InventoryItem item)
	{
		this.ItemHeroCfg = item.ItemConfig;
		this.RarityCfg = item.RarityCfg;
	}

	public ItemHeroElement(ItemHeroConfig config, RarityConfig rarity)
	{
		this.ItemHeroCfg = config;
		this.RarityCfg = rarity;
	}

	public ItemHeroElement(StaticString configName, StaticString rarityName)
	{
		// The database entry must be an ItemHeroConfig; the explicit cast throws otherwise.
		this.ItemHeroCfg = (ItemHeroConfig)Databases.GetDatabase<ItemConfig>(false).GetValue(configName);
		this.RarityCfg = this.ItemHeroCfg.GetRandomRarityParametersByName(rarityName);
	}


	public string GetItemHeroName()
	{
		string itemName = AgeLocalizer.Instance.LocalizeString("%Item_" + this.ItemHeroCfg.Name.ToString());

		string colorHexaValue = string.Empty;
		if(RarityCfg != null)
		{
			colorHexaValue = RarityCfg.GetRarityColorHexaValue();
			if(!string.IsNullOrEmpty(colorHexaValue))
				itemName = colorHexaValue + itemName + "#REVERT#";
		}

		return itemName;
	}
}
