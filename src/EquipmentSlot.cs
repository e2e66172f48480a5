/*
 * Represents one equipment slot on a simulated owner: it decides whether an inventory item may be
 * put in or taken out and then performs the change. EquipItem and UnequipItem pass the work to the
 * parent Hero's slot methods, or to a server RPC in a multiplayer session without split inventory.
 * DoEquipItem and DoUnequipItem change the slot's own state and raise OnItemChanged. The click
 * handlers read the item selected in InventoryListPanel and then swap it from another slot, equip
 * it from an inventory, or request a purchase from a merchant.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EquipmentSlot
{
	/// <summary>
	/// ParentHero comes from an "as" cast, so it is null when the parent is not a Hero; the equip
	/// and unequip paths call through it and need a Hero parent.
	/// </summary>
	public EquipmentSlot (int slotIndex, EquipmentSlotConfig categoryParameters, SimMonoBehaviour parentSimMB)
	{
		this.slotIndex = slotIndex;
		this.EquippedItem = null;
		this.CategoryParameters = categoryParameters;
		this.parentSimMB = parentSimMB;
		this.ParentHero = (parentSimMB as Hero);
		// The NetSyncElement supplies the owner player id for the ownership check and sends this
		// slot's RPCs.
		this.parentNetSyncElement = parentSimMB.GetComponent<NetSyncElement> ();
		Cyrotor.Diagnostics.Assert (this.parentSimMB != null);
	}

	/// <summary>
	/// Raised with equip = true after DoEquipItem, and with equip = false and the removed item
	/// after DoUnequipItem.
	/// </summary>
	public event EquipmentSlot.ItemChangedHandler OnItemChanged;

	public EquipmentSlotConfig CategoryParameters { get; set; }

	public InventoryItem EquippedItem { get; private set; }

	public Hero ParentHero { get; private set; }

	/// <summary>
	/// Returns the first empty slot that can hold the item; otherwise the first occupied slot that
	/// can hold it; otherwise null. Example: [A occupied and fitting, B empty and not fitting, C
	/// empty and fitting] gives C, while [A occupied and fitting, B occupied and fitting] gives A.
	/// </summary>
	public static EquipmentSlot GetBestEquipmentSlotForItem (EquipmentSlot[] slots, InventoryItem item)
	{
		EquipmentSlot equipmentSlot = null;
		for (int i = 0; i < slots.Length; i++) {
			if (slots [i].CanHoldItem (item)) {
				if (slots [i].EquippedItem == null) {
					equipmentSlot = slots [i];
					break;
				}
				if (equipmentSlot == null) {
					equipmentSlot = slots [i];
				}
			}
		}
		return equipmentSlot;
	}

	/// <summary>
	/// A slot can hold the item when it is empty or its current item may be unequipped, and the
	/// categories match; item must be non-null.
	/// </summary>
	public bool CanHoldItem (InventoryItem item)
	{
		return (this.EquippedItem == null || !this.EquippedItem.ItemConfig.CannotBeUnequipped) && item.ItemConfig.CategoryParameters.IsCategoryMatching (this.CategoryParameters);
	}

	/// <summary>
	/// Each failing check logs an error and returns false; passing checkItemInventory = false skips
	/// only the inventory-location checks.
	/// </summary>
	public bool CanEquipItem (InventoryItem item, bool checkItemInventory = true)
	{
		if (item == null) {
			Cyrotor.Diagnostics.LogError ("EquipmentSlot.CanEquipItem: item is null!");
			return false;
		}
		if (checkItemInventory) {
			if (item.CurrentInventory == null) {
				Cyrotor.Diagnostics.LogError ("EquipmentSlot.CanEquipItem: item is in no inventory!");
				return false;
			}
			// Only items in the shared or backpack inventory can be equipped from here.
			if (item.CurrentInventory.Name != Inventory.SharedInventoryName && item.CurrentInventory.Name != Inventory.BackpackInventoryName) {
				Cyrotor.Diagnostics.LogError ("EquipmentSlot.CanEquipItem: item is not in general or backpack inventory! ({0})", new object[] {
					item.CurrentInventory.Name
				});
				return false;
			}
		}
		if (this.EquippedItem == item) {
			Cyrotor.Diagnostics.LogError ("EquipmentSlot.CanEquipItem: item already equipped on this slot!");
			return false;
		}
		// An owner id of 0 counts as unowned; an item owned by a different player may only be
		// taken from the shared inventory.
		if (item.OwnerPlayerID != 0UL && item.OwnerPlayerID != this.parentNetSyncElement.OwnerPlayerID && item.CurrentInventory.Name != Inventory.SharedInventoryName) {
			Cyrotor.Diagnostics.LogError ("EquipmentSlot.CanEquipItem: item owner is not local player! (owner={0}, local={1})", new object[] {
				item.OwnerPlayerID,
				this.parentNetSyncElement.OwnerPlayerID
			});
			return false;
		}
		return true;
	}

	public void EquipItem (InventoryItem item, bool removeFromInventory = true, bool netSync = true, bool skipRequestToServer = false, bool checkItemInventory = true)
	{
		if (!this.CanEquipItem (item, checkItemInventory)) {
			return;
		}
		// In a multiplayer session without split inventory, the client only sends a request and
		// changes nothing locally; skipRequestToServer forces the local path.
		if (!skipRequestToServer && SingletonManager.Get<GameNetworkManager> (true).IsMultiplayerSession () && !MultiplayerConfig.SplitInventory) {
			// The receiver is found by the parent's type and the method-name string, so that name
			// must match the server-side handler exactly.
			this.parentNetSyncElement.SendRPCToServer (this.parentSimMB.GetType (), "RequestEquipItemFromEquipmentSlot", new object[] {
				item.UniqueIDCategory,
				item.UniqueID,
				this.slotIndex,
				removeFromInventory,
				netSync,
				checkItemInventory
			});
			return;
		}
		this.ParentHero.EquipItemOnSlot (this.slotIndex, item, removeFromInventory, netSync, checkItemInventory);
	}

	/// <summary>
	/// Same local path as EquipItem but with no server round trip; the item is validated again
	/// here.
	/// </summary>
	public void RequestEquipItem (InventoryItem item, bool removeFromInventory, bool netSync, bool checkItemInventory)
	{
		if (!this.CanEquipItem (item, checkItemInventory)) {
			return;
		}
		this.ParentHero.EquipItemOnSlot (this.slotIndex, item, removeFromInventory, netSync, checkItemInventory);
	}

	public void DoEquipItem (InventoryItem item, bool removeFromInventory, bool netSync, bool checkItemInventory = true)
	{
		if (!this.CanEquipItem (item, checkItemInventory)) {
			return;
		}
		// The previous item and the item's source inventory are captured first, because
		// UnequipItem and RemoveItem change both.
		InventoryItem equippedItem = this.EquippedItem;
		Inventory currentInventory = item.CurrentInventory;
		if (removeFromInventory) {
			if (this.EquippedItem != null) {
				// The previous item is unequipped through the Hero without network sync before the
				// new item takes its place.
				this.UnequipItem (false, true);
			}
			if (item.CurrentInventory != null) {
				item.CurrentInventory.RemoveItem (item, false);
			}
		}
		this.EquippedItem = item;
		this.parentSimMB.AddSimChild (item, true);
		// The equipped item takes on the hero's owner id.
		item.OwnerPlayerID = this.ParentHero.NetSyncElement.OwnerPlayerID;
		if (this.inputService == null) {
			this.inputService = Services.GetService<IInputService> ();
		}
		// With mouse control, a swap sends the displaced item back to the inventory the new item
		// came from. Example: equipping a sword from the backpack while an axe is equipped moves
		// the axe into the backpack.
		if (this.inputService.CurrentControlScheme == ControlScheme.Mouse && removeFromInventory && equippedItem != null && equippedItem.CurrentInventory != currentInventory) {
			equippedItem.MoveToInventory (currentInventory, false);
		}
		if (this.OnItemChanged != null) {
			this.OnItemChanged (this, this.EquippedItem, true);
		}
	}

	/// <summary>
	/// An empty slot logs an error; checkConfig = false allows removing an item flagged
	/// CannotBeUnequipped.
	/// </summary>
	public bool CanUnequipItem (bool checkConfig = true)
	{
		if (this.EquippedItem == null) {
			Cyrotor.Diagnostics.LogError ("EquipmentSlot.CanUnequipItem: no equipped item on this slot!");
			return false;
		}
		if (checkConfig && this.EquippedItem.ItemConfig.CannotBeUnequipped) {
			return false;
		}
		return true;
	}

	public void UnequipItem (bool netSync = true, bool checkConfig = true)
	{
		if (!this.CanUnequipItem (checkConfig)) {
			return;
		}
		this.ParentHero.UnequipItemFromSlot (this.slotIndex, netSync, checkConfig);
	}

	public void DoUnequipItem (bool checkConfig = true)
	{
		if (!this.CanUnequipItem (checkConfig)) {
			return;
		}
		this.parentSimMB.RemoveSimChild (this.EquippedItem, true);
		// The reference is kept before the slot is cleared, so both the event and the re-insertion
		// receive the removed item.
		InventoryItem equippedItem = this.EquippedItem;
		this.EquippedItem = null;
		if (this.OnItemChanged != null) {
			this.OnItemChanged (this, equippedItem, false);
		}
		// Listeners are notified first; then the item goes to the best available inventory for its
		// owner id.
		SingletonManager.Get<Dungeon> (true).GetBestAvailableInventoryForPlayer (equippedItem.OwnerPlayerID).AddItem (equippedItem, false);
	}

	/// <summary>
	/// Three cases apply. If the selection comes from another equipment slot, it is unequipped
	/// there and equipped here. If it is in the shared or backpack inventory, it is equipped.
	/// Otherwise its inventory is treated as a merchant's: the item is bought if affordable, or
	/// else an error is shown using a currency-specific localization key.
	/// </summary>
	public void OnSlotPanelClick ()
	{
		if (InventoryListPanel.SelectedGuiItem != null && InventoryListPanel.SelectedGuiItem.GetItem () != null) {
			Dungeon safeSingletonManagerGet = SingletonManager.Get<Dungeon> (true);
			InventoryItem item = InventoryListPanel.SelectedGuiItem.GetItem ();
			Inventory currentInventory = item.CurrentInventory;
			EquipmentSlotItem equipmentSlotItem = InventoryListPanel.SelectedGuiItem as EquipmentSlotItem;
			if (equipmentSlotItem != null) {
				equipmentSlotItem.UnequipCurrentItem ();
				this.EquipCurrentItem (item);
				return;
			}
			if (currentInventory == safeSingletonManagerGet.SharedInventory || currentInventory == safeSingletonManagerGet.BackpackInventory) {
				// Passing null makes EquipCurrentItem read the current selection again.
				this.EquipCurrentItem (null);
				return;
			}
			if (currentInventory != null) {
				NPCMerchant npcmerchant = currentInventory.ParentSimMB as NPCMerchant;
				if (InventoryListPanel.SelectedGuiItem.GetItem ().CanBuy (npcmerchant)) {
					this.BuyAndEquipCurrentItem ();
				} else {
					safeSingletonManagerGet.EnqueueErrorNotification (AgeLocalizer.Instance.LocalizeString ("%Error_ItemBuyFailResources" + npcmerchant.CurrencyCfg.Name));
				}
			}
		}
	}

	/// <summary>
	/// Uses the given item or the selection, then clears the selection in its panel after
	/// equipping.
	/// </summary>
	private void EquipCurrentItem (InventoryItem inventoryItem = null)
	{
		if (inventoryItem == null && (InventoryListPanel.SelectedGuiItem == null || InventoryListPanel.SelectedGuiItem.GetItem () == null)) {
			return;
		}
		InventoryItem item = inventoryItem ?? InventoryListPanel.SelectedGuiItem.GetItem ();
		this.EquipItem (item, true, true, false, true);
		if (InventoryListPanel.SelectedGuiItem != null && InventoryListPanel.SelectedGuiItem.GetItem () != null) {
			InventoryListPanel inventoryListPanel = InventoryListPanel.SelectedGuiItem.GetInventoryListPanel ();
			if (inventoryListPanel != null) {
				inventoryListPanel.SelectItem (null);
			}
		}
	}

	/// <summary>
	/// The purchase is never made locally; the server receives the item identifiers, this slot's
	/// index and the local player id.
	/// </summary>
	private void BuyAndEquipCurrentItem ()
	{
		if (InventoryListPanel.SelectedGuiItem == null || InventoryListPanel.SelectedGuiItem.GetItem () == null) {
			return;
		}
		InventoryItem item = InventoryListPanel.SelectedGuiItem.GetItem ();
		this.parentNetSyncElement.SendRPCToServer(parentSimMB.GetType(), "RequestBuyItemFromEquipmentSlot", new object[] {
			item.UniqueIDCategory,
			item.UniqueID,
			this.slotIndex,
			SingletonManager.Get<GameNetworkManager> (true).GetLocalPlayerID ()
		});
	}

	/// <summary>
	/// The current item is moved to the best inventory for the bought item's owner before the new
	/// one is equipped; afterwards the panel's selection is cleared and its content refreshed.
	/// </summary>
	public void DoBuyCurrentItem (InventoryItem item)
	{
		Dungeon safeSingletonManagerGet = SingletonManager.Get<Dungeon> (true);
		if (this.EquippedItem != null) {
			this.EquippedItem.MoveToInventory (safeSingletonManagerGet.GetBestAvailableInventoryForPlayer (item.OwnerPlayerID), false);
		}
		this.EquipItem (item, true, true, false, true);
		if (InventoryListPanel.SelectedGuiItem != null) {
			InventoryListPanel inventoryListPanel = InventoryListPanel.SelectedGuiItem.GetInventoryListPanel ();
			if (inventoryListPanel != null) {
				inventoryListPanel.SelectItem (null);
				inventoryListPanel.RefreshContent (null);
			}
		}
	}

	private SimMonoBehaviour parentSimMB;

	/// <summary>
	/// Identifies this slot in the Hero's slot methods and in the RPC arguments.
	/// </summary>
	private int slotIndex;

	private NetSyncElement parentNetSyncElement;

	/// <summary>
	/// Fetched lazily the first time DoEquipItem runs.
	/// </summary>
	private IInputService inputService;

	public delegate void ItemChangedHandler (EquipmentSlot sender, InventoryItem item, bool equip);
}
