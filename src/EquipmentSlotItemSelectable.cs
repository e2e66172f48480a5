/*
 * Gamepad handling for a hero equipment slot. If an inventory item is already picked, Confirm
 * completes the move. Otherwise it picks up the slot's own item and passes it to whichever is
 * visible, the heroes equipment panel or the merchant panel, then reselects this slot. Select and
 * unselect report the slot's equipped item and owning hero, or nulls, to the visible panel.
 * CanHoldItem accepts an item only if the slot exists, does not already hold that item, and
 * accepts it itself.
 */
using Cyrotor.Unity.Game;
using UnityEngine;

public class EquipmentSlotItemSelectable : ItemHolderSelectable
{
	private TabHeroesEquipmentPanel heroesEquipmentPadPanel;

	private MerchantPadPanel merchantPadPanel;

	private SelectableManager selectableManager;

	private Selectable selectable;

	public EquipmentSlotItem SlotPanel { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		this.SlotPanel = base.GetComponent<EquipmentSlotItem>();
		this.selectable = base.GetComponent<Selectable>();
		this.heroesEquipmentPadPanel = SingletonManager.Get<TabHeroesEquipmentPanel>(false);
		this.merchantPadPanel = (SingletonManager.Get<MainGameScreen>(true).MerchantPanel as MerchantPadPanel);
		this.selectableManager = SingletonManager.Get<SelectableManager>(true);
	}

	public override void Confirm(Control confirmedControl)
	{
		InventoryItem item = this.SlotPanel.GetItem();
		// While the merchant panel is visible, confirming a slot item with no current inventory
		// does nothing unless an item is already picked.
		if (this.merchantPadPanel.IsVisible && item != null && item.CurrentInventory == null && InventoryListPanel.SelectedGuiItem == null)
		{
			return;
		}
		bool handled = false;
		if (InventoryListPanel.SelectedGuiItem != null && InventoryListPanel.SelectedGuiItem.GetItem() != null)
		{
			// The picked item is placed through the base confirm, which simulates a click on this
			// slot's control.
			base.Confirm(confirmedControl);
			handled = true;
		}
		else if (item != null)
		{
			// Items flagged as not unequippable are never picked up.
			if (item.ItemConfig.CannotBeUnequipped)
			{
				return;
			}
			// Picking happens even when neither panel is visible; only the reselect below depends
			// on a panel handling it.
			InventoryListPanel.SelectItemStatic(this.SlotPanel);
			if (this.heroesEquipmentPadPanel.IsVisible)
			{
				this.heroesEquipmentPadPanel.OnItemConfirmed(this.SlotPanel);
				handled = true;
			}
			else if (this.merchantPadPanel.IsVisible)
			{
				this.merchantPadPanel.OnItemConfirmed(this.SlotPanel);
				handled = true;
			}
		}
		if (handled && this.selectable.IsRegistered)
		{
			// Reselects this slot after a handled confirm, but only while it is still registered.
			this.selectableManager.Select(this.selectable, false);
		}
	}

	public override bool CanHoldItem(InventoryItem item)
	{
		// Example: a slot holding sword A, when offered sword A, returns false before the slot's
		// own check runs.
		return this.SlotPanel.Slot != null && (this.SlotPanel.Slot.EquippedItem == null || this.SlotPanel.Slot.EquippedItem != item) && this.SlotPanel.Slot.CanHoldItem(item);
	}

	public override void OnSelect(bool silent = false)
	{
		base.OnSelect(silent);
		if (this.heroesEquipmentPadPanel.IsVisible)
		{
			this.heroesEquipmentPadPanel.OnItemSelected(this.SlotPanel.Slot.EquippedItem, this.SlotPanel.Slot.ParentHero);
		}
		else if (this.merchantPadPanel.IsVisible)
		{
			this.merchantPadPanel.OnItemSelected(this.SlotPanel.Slot.EquippedItem, this.SlotPanel.Slot.ParentHero);
		}
	}

	public override void OnUnselect()
	{
		base.OnUnselect();
		if (this.heroesEquipmentPadPanel.IsVisible)
		{
			this.heroesEquipmentPadPanel.OnItemSelected(null, null);
		}
		else if (this.merchantPadPanel.IsVisible)
		{
			this.merchantPadPanel.OnItemSelected(null, null);
		}
	}
}
