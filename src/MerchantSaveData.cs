/*
 * Saved merchant: position, parent room, health, inventory items, currency config, config name,
 * in-shop flag and gift cost.
 */
using UnityEngine;

public struct MerchantSaveData
{
    public Vector3 Position;
    public int ParentRoomID;
    public float Health;
    public InventoryItemData[] Items;
    public  CurrencyConfig CurrencyConfig;
    public string ConfigName;
    public bool IsInShop;
    public float GiftCost;
}
