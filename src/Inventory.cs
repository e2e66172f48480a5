/*
 * Holds a player's or merchant's items as a simulation child of a parent SimMonoBehaviour. AddItem
 * and RemoveItem keep three things in step: the Items list, the simulation child link, and each
 * item's CurrentInventory back-reference. After each change they refresh the simulation and
 * optionally fire a callback. A capacity limit is counted per player by IsAvailableForPlayer, and
 * GetBestAvailableInventory uses it to pick an inventory with room. An item already held elsewhere
 * must be removed before it can be added here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Used by playable characters and merchants
/// </summary>
public class Inventory : SimulationObjectWrapper
{
    public static readonly StaticString SharedInventoryName = new StaticString("SharedInventory");
    public static readonly StaticString BackpackInventoryName = new StaticString("BackpackInventory");
    /// <summary>
    /// The name carries one format placeholder, so it has to be formatted before it is used as a
    /// name.
    /// </summary>
    public static readonly StaticString MerchantInventoryName = new StaticString("Merchant#{0}Inventory");

    public SimMonoBehaviour ParentSimMB { get; private set; } // not always a merchant! can also be a character
    public List<InventoryItem> Items { get; private set; }

    public delegate void ItemAddedHandler(InventoryItem item);
    public ItemAddedHandler OnItemAdded = null;

    public delegate void ItemRemovedHandler(InventoryItem item);
    public ItemRemovedHandler OnItemRemoved = null;

    /// <summary>
    /// This is looked up by name once, by the first constructor call, and then shared by every
    /// instance.
    /// </summary>
    private static SimulationDescriptor inventoryClassDescriptor;
    /// <summary>
    /// A negative value means no limit; otherwise it caps the number of items counted for one
    /// player.
    /// </summary>
    int capacity;

    /// <summary>
    /// Returns the first inventory, in array order, that has room for the player. Returns null when
    /// none has room or the array is empty.
    /// </summary>
    public static Inventory GetBestAvailableInventory(Inventory[] inventories, ulong playerID)
    {
        for (int i = 0; i < inventories.Length; i += 1)
        {
            if (inventories[i].IsAvailableForPlayer(playerID))
                return inventories[i];
        }

        return null;
    }

    /// <summary>
    /// The parent must be non-null because it is dereferenced immediately. The default of -1 makes
    /// the inventory unlimited.
    /// </summary>
    public Inventory(StaticString name, SimMonoBehaviour parentSimMB, int capacity = -1) : base(name)
    {
        Items = new List<InventoryItem>();
        ParentSimMB = parentSimMB;
        ParentSimMB.AddSimChild(this, true);
        if (inventoryClassDescriptor == null)
            inventoryClassDescriptor = SimMonoBehaviour.GetDBDescriptorByName(new StaticString("Inventory"));
        this.AddDescriptor(inventoryClassDescriptor, false);
        this.capacity = capacity;
    }

    public bool IsAvailableForPlayer(ulong playerID)
    {
        if (capacity < 0)
            return true;

        // Items owned by ulong.MaxValue count against every player. Example: capacity 3 with items
        // owned A, A and MaxValue gives 3 for A, so A is refused; player B counts only 1, so B is
        // accepted.
        int nbItemsForPlayer = 0;

        for (int i = 0; i < Items.Count; i += 1)
        {
            if (Items[i].OwnerPlayerID == playerID || Items[i].OwnerPlayerID == ulong.MaxValue)
                nbItemsForPlayer += 1;
        }

        if (nbItemsForPlayer < capacity)
            return true;
        else
            return false;
    }

    /// <summary>
    /// WARNING: NO ADD ON SERVER!! IT'S BUILD RANDOMLY PER CLIENT!
    /// </summary>
    public void AddItem(InventoryItem item, bool silent = false)
    {
        // The steps run in this order: list, simulation child, Refresh, then the back-reference. A
        // null item, or one whose CurrentInventory is set, is logged and ignored.
        if (item == null)
        {
            Diagnostics.LogError("Inventory.AddItem: item is null!");
            return;
        }

        if (item.CurrentInventory != null)
        {
            Diagnostics.LogError("{0} > Inventory.AddItem: item #{1} is in another inventory! ({2})"
                               , Name
                               , item.UniqueID
                               , item.CurrentInventory != null ? item.CurrentInventory.Name.ToString() : "<NULL>"
                            );
            return;
        }

        if (item.CurrentInventory == this)
        {
            Diagnostics.LogError("{0} > Inventory.AddItem: item #{1} already in current inventory!"
                               , Name
                               , item.UniqueID
                            );
            return;
        }

        if (Items.Contains(item))
        {
            Diagnostics.LogError("{0} > Inventory.AddItem: item #{1} already in current inventory items!"
                               , Name
                               , item.UniqueID
                            );
            return;
        }

        Items.Add(item);
        this.AddChild(item);
        Refresh(false);            
        // Because this is set before the callback, OnItemAdded handlers already see the item as
        // belonging here.
        item.CurrentInventory = this;
        
        // Silent suppresses only the callback; the list and simulation changes still happen.
        if (!silent && OnItemAdded != null)
        {
            OnItemAdded(item);
        }
    }

    /// <summary>
    /// WARNING: NO REMOVE ON SERVER!! IT'S BUILD RANDOMLY PER CLIENT!
    /// </summary>
    public void RemoveItem(InventoryItem item, bool silent = false)
    {
        if (item == null)
        {
            Diagnostics.LogError("Inventory.RemoveItem: item is null!");
            return;
        }

        // The item must belong here both by its back-reference and by membership in Items, or the
        // call logs and returns.
        if (item.CurrentInventory != this)
        {
            Diagnostics.LogError("{0} > Inventory.RemoveItem: item #{1} is not in current inventory! ({2}!={3})"
                               , Name
                               , item.UniqueID
                               , item.CurrentInventory != null ? item.CurrentInventory.Name.ToString() : "<NULL>"
                               , Name
                            );
            return;
        }

        if (!Items.Contains(item))
        {
            Diagnostics.LogError("{0} > Inventory.RemoveItem: item #{1} not in current inventory items!"
                               , Name
                               , item.UniqueID
                            );
            return;
        }
        
        // Prevents dungeon end reset refresh to call a remove.
        if (ParentSimMB != null) 
        {            
            // When ParentSimMB is null, nothing is removed and no error is logged, so the item
            // keeps CurrentInventory pointing here.
            Items.Remove(item);
            this.RemoveChild(item);           
            Refresh(false);                
            // Clearing this lets a later AddItem on another inventory accept the item.
            item.CurrentInventory = null;

            if (!silent && OnItemRemoved != null)
            {
                OnItemRemoved(item);
            }
        }
    }
}
