/*
 * Saved loot item: position, parent room ID, item name, ItemType and, for chests, their
 * InventoryItemData contents.
 */
using System;
using UnityEngine;
using Cyrotor;

public struct LootItemSaveData
{
    public Vector3 Position;
    public int ParentRoomID;
    public StaticString ItemName;
    public ItemType Type;
    public InventoryItemData[] ChestItems;
}
