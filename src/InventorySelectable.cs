/*
 * An inventory panel used as a drop target. It can hold an item when at least one of the panel's
 * inventories is available to the local player and does not already contain that item.
 */
using System;
using UnityEngine;

public class InventorySelectable : ItemHolderSelectable
{
	[SerializeField]
	private InventoryPanel inventoryPanel;

	private GameNetworkManager gameNetworkManager;

	public Inventory[] Inventories
	{
		get
		{
			return this.inventoryPanel.Inventories;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
	}

	public override bool CanHoldItem(InventoryItem item)
	{
		ulong localPlayerID = this.gameNetworkManager.GetLocalPlayerID();
		for (int i = 0; i < this.inventoryPanel.Inventories.Length; i++)
		{
			// Returns at the first match. For example, if the first inventory already has the item
			// and the second is available without it, the result is true at i = 1.
			if (this.inventoryPanel.Inventories[i].IsAvailableForPlayer(localPlayerID) && !this.inventoryPanel.Inventories[i].Items.Contains(item))
			{
				return true;
			}
		}
		return false;
	}
}
