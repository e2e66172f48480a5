/*
 * Chest pickup that holds hero equipment. InitForDeadHeroLoot fills ItemElements from saved item
 * data; Init fills it from one ItemHeroConfig with a rolled rarity. Both always initialise the
 * base with the Chest config, then build one InventoryItem per element that has a config. Acquire
 * gives those items to the acquiring player's best available inventory, then releases the
 * elements. GetCost sums item costs only for the ItemHero type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;

public class ItemHero : ItemAnimated
{
	public static StaticString ItemHeroName_Chest = "Chest";

    private List<InventoryItem> inventoryItems;

	public List<ItemHeroElement> ItemElements { get; set;}

	public void InitForDeadHeroLoot(ulong ownerPlayerID, InventoryItemData[] inventoryItemsData, Room spawnRoom)
	{
		// Type is Chest here, so GetCost returns 0 for dead-hero loot.
		base.Init(ownerPlayerID, ItemHeroName_Chest, null, spawnRoom, ItemType.Chest);

		foreach (InventoryItemData itemCfg in inventoryItemsData)
		{
			this.AddItemElement(new ItemHeroElement(itemCfg.ItemDescName, itemCfg.RarityDescName));
		}

		BuildInventoryItems(ownerPlayerID);
	}

	public override void Init(ulong ownerPlayerID, StaticString itemConfigName, StaticString rarityConfigName, Room spawnRoom, ItemType type)
	{
		// The base always gets the Chest name, so the sprite, VFX and descriptor come from Chest;
		// itemConfigName is used only for the element below.
		base.Init(ownerPlayerID, ItemHeroName_Chest, rarityConfigName, spawnRoom, type);

		IDatabase<ItemConfig> itemCfgDB = Databases.GetDatabase<ItemConfig>();
		Diagnostics.Assert(itemCfgDB != null);

		
		ItemConfig cfg = null;
		// A missing config, or one of the wrong type, is logged and no element is added.
		if(itemCfgDB.TryGetValue(itemConfigName, out cfg))
		{
			if(cfg is ItemHeroConfig)
			{
				ItemHeroConfig heroItemCfg = cfg as ItemHeroConfig;
				RarityConfig rarityCfg = heroItemCfg.GetRandomRarityParametersByName(rarityConfigName);

				AddItemElement(new ItemHeroElement(heroItemCfg, rarityCfg));
			}
			else
			{
				Diagnostics.LogError("[ItemItemHero] Init: bad type for item config (" + (string)itemConfigName + "). It must be declared as ItemHeroConfig");
			}
		}
		else
		{
			Diagnostics.LogError("[ItemItemHero] Init: item config (" + (string)itemConfigName + ") not found in the database");
		}
		
		BuildInventoryItems(ownerPlayerID);
	}

	public override void Acquire(Hero acquisitor)
	{
		Diagnostics.LogWarning(name + " > Acquired by " + acquisitor.name);
		// base.Acquire may call SendAcquisitionNotification, which reads ItemElements, so the
		// elements are cleared only after it returns.
		base.Acquire(acquisitor);

		Dungeon dungeon = SingletonManager.Get<Dungeon>();
		bool addToInventory = true;
		
		if(addToInventory)
		{
			// Each item gets the acquirer as its owner before it is added to that player's
			// inventory.
			for(int i = 0, iCount = this.inventoryItems.Count; i < iCount; i++)
			{
				// Update owner ID
				this.inventoryItems[i].OwnerPlayerID = acquisitor.NetSyncElement.OwnerPlayerID;

				// Add the item to the inventory
				dungeon.GetBestAvailableInventoryForPlayer(acquisitor.NetSyncElement.OwnerPlayerID).AddItem(this.inventoryItems[i]);
			}
		}
		
		// The elements are released once their inventory items have been handed over.
		this.ItemElements.Clear();
		this.ItemElements = null;
	}

	public override string GetSpawnNotificationDescription (ItemConfig itemConfig)
	{
		return AgeLocalizer.Instance.LocalizeString("%Event_ItemHero");
	}

	public override void SendAcquisitionNotification()
	{
		foreach (ItemHeroElement item in this.ItemElements)
		{
			SendItemAcquisitionNotification(item);
		}
	}

	/// <summary>
	/// Replaces $ItemName with the rarity-coloured name and passes the config name as the final
	/// argument.
	/// </summary>
	public static void SendItemAcquisitionNotification(ItemHeroElement itemHeroElement)
	{
		Dungeon dungeon = SingletonManager.Get<Dungeon>();
		dungeon.EnqueueNotification(AgeLocalizer.Instance.LocalizeString("%Notification_NewItemHero").Replace("$ItemName", itemHeroElement.GetItemHeroName()), ItemHero.OnNotificationClick, "NewItem", false, (string)itemHeroElement.ItemHeroCfg.Name);
	}
	public static void OnNotificationClick()
	{
		Cyrotor.Unity.Framework.Services.GetService<IGameControlService>().SetHeroStatsPanelDisplay(true, true, true);
	}

	/// <summary>
	/// basicCost picks each item's basic cost; otherwise the merchant price is used. Two items
	/// worth 10 and 15 give 25.
	/// </summary>
	public float GetCost(bool basicCost = false, NPCMerchant merchant = null)
	{
		if(Type != ItemType.ItemHero) return 0.0f;

		float cost = 0.0f;
		foreach(InventoryItem item in inventoryItems)
		{
			cost += basicCost ? item.GetBasicCost() : item.GetCost(merchant);
		}

		return cost;
	}

	/// <summary>
	/// Builds the inventory items with the ItemHeroElements
	/// </summary>
	/// <param name="ownerPlayerID">Owner PlayerID</param>
	private void BuildInventoryItems(ulong ownerPlayerID)
	{
		// The list is rebuilt from scratch; elements without a config are skipped.
		this.inventoryItems = new List<InventoryItem>();

		InventoryItem tmpInventoryItem;
		foreach(ItemHeroElement tmpElement in this.ItemElements)
		{
			if(tmpElement.ItemHeroCfg != null)
			{
				tmpInventoryItem = new InventoryItem(tmpElement.ItemHeroCfg, tmpElement.RarityCfg, ownerPlayerID);
				tmpInventoryItem.Init();
				inventoryItems.Add(tmpInventoryItem);
			}
		}
	}

	private void AddItemElement(ItemHeroElement item)
	{
		// The list is created lazily on the first add.
		if(this.ItemElements == null)
		{
			this.ItemElements = new List<ItemHeroElement>();
		}

		this.ItemElements.Add(item);
	}
}
