/*
 * Lists the items of one or more bound inventories as a table of InventoryGuiItem rows, and
 * rebuilds it whenever a bound inventory adds or removes an item. OnLoad fetches the services that
 * RefreshContent and SelectItem rely on. Bind then subscribes to the inventory events, and Unbind
 * or a rebind detaches those events. RefreshContent filters the items by owner and merchant,
 * rebuilds the rows with a mouse or pad prefab, and restores the pad selection by index. The
 * current selection lives in a static property, so every list panel shares it.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InventoryListPanel : GuiPanel
{
    /// <summary>
    /// Pad rows get Row = index / itemPerRow; for example, index 9 with 4 per row gives row 2.
    /// </summary>
    public int itemPerRow = 4;

    public AgeControlScrollView InventoryScrollView;

    public AgeTransform InventoryTable;

    public Transform InventoryItemPrefabMouse;

    public Transform InventoryItemPrefabPad;

    private NPCMerchant merchant;

    private IGameEventService gameEventManager;

    private IInputService inputService;

    private AGEScrollableTableHelper scrollableTableHelper;

    /// <summary>
    /// Both are taken from the singleton inventory panel in Awake; their pad hint texts are hidden
    /// when an item is added.
    /// </summary>
    private InventoryPanel sharedInventoryPanel;

    private InventoryPanel backpackInventoryPanel;

    private GameNetworkManager gameNetManager;

    public InventoryPanel InventoryPanel { get; set; }

    public AgeTransform TooltipDock { get; set; }

    /// <summary>
    /// Static, so selecting a row in one list panel replaces the selection held for every other
    /// list panel.
    /// </summary>
    public static GuiItem SelectedGuiItem { get; set; }

    /// <summary>
    /// Replaced only when Bind gets a non-null array, and cleared on Unbind.
    /// </summary>
    public EquipmentSlot[] RestrictedSlots { get; set; }

    public Inventory[] Inventories { get; private set; }

    public bool CheckEquipable { get; private set; }

    public bool CheckBuyable { get; private set; }

    public List<InventoryItemSelectable> ChildrenItems { get; private set; }

    public bool IsMerchantPanel { get; protected set; }

    public StaticString CostPropertyName { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        this.scrollableTableHelper = this.GetComponent<AGEScrollableTableHelper>();
        this.sharedInventoryPanel = SingletonManager.Get<InventoryPanel>(true);
        this.backpackInventoryPanel = this.sharedInventoryPanel.SubInventoryPanel;
    }

    public void Bind(Inventory[] inventories, EquipmentSlot[] restrictedSlots = null, StaticString costPropertyName = null, bool checkEquipable = true, bool checkBuyable = false)
    {
        // Rebinding unbinds first, so event handlers are never subscribed twice.
        if (this.Inventories != null)
        {
            this.Unbind();
        }

        this.Inventories = inventories;
        // Counts as a merchant panel only when exactly one inventory is bound and an NPCMerchant
        // owns it.
        this.IsMerchantPanel = (this.Inventories != null) && this.Inventories.Length == 1 && (this.Inventories[0].ParentSimMB is NPCMerchant);
        this.merchant = (this.IsMerchantPanel) ? (this.Inventories[0].ParentSimMB as NPCMerchant) : null;

        if (this.Inventories != null)
        {
            for (int index = 0; index < this.Inventories.Length; index++)
            {
                this.Inventories[index].OnItemAdded += this.Inventory_OnItemAdded;
                this.Inventories[index].OnItemRemoved += this.Inventory_OnItemRemoved;
            }
        }

        if (restrictedSlots != null)
        {
            this.RestrictedSlots = restrictedSlots;
        }

        this.CheckEquipable = checkEquipable;
        this.CheckBuyable = checkBuyable;
        this.CostPropertyName = costPropertyName;
    }

    public void Unbind()
    {
        this.UnbindInventoryGuiItems();

        if (this.Inventories != null)
        {
            for (int index = 0; index < this.Inventories.Length; index++)
            {
                this.Inventories[index].OnItemAdded -= this.Inventory_OnItemAdded;
                this.Inventories[index].OnItemRemoved -= this.Inventory_OnItemRemoved;
            }
            this.Inventories = null;
        }

        // Pad selection handlers added to the rows are detached here as well.
        if (this.ChildrenItems != null && this.scrollableTableHelper != null)
        {
            for (int index = 0; index < this.ChildrenItems.Count; index++)
            {
                this.ChildrenItems[index].OnSelectEvent -= this.scrollableTableHelper.OnChildSelected;
            }
        }

        this.RestrictedSlots = null;
        this.merchant = null;
    }

    public void RefreshContent(IGuiPanelHelper helper = null)
    {
        base.RefreshContent();

        ulong localPlayerID = this.gameNetManager.GetLocalPlayerID();

        List<InventoryItem> items = new List<InventoryItem>();

        if (this.Inventories != null)
        {
            for (int invIndex = 0; invIndex < this.Inventories.Length; ++invIndex)
            {
                Inventory inv = this.Inventories[invIndex];

                for (int itemIndex = 0; itemIndex < inv.Items.Count; ++itemIndex)
                {
                    InventoryItem invItem = inv.Items[itemIndex];

                    // Because && binds tighter than ||, an item is listed if any of these hold: it
                    // is a merchant item in a merchant panel, it is in the shared inventory, its
                    // owner is ulong.MaxValue, or the local player owns it. Other players' items
                    // are skipped.
                    if (this.IsMerchantPanel && invItem.CurrentInventory != null && invItem.CurrentInventory.ParentSimMB is NPCMerchant
                            || (inv.Name == Inventory.SharedInventoryName || invItem.OwnerPlayerID == ulong.MaxValue || invItem.OwnerPlayerID == localPlayerID))
                    {
                        items.Add(invItem);
                    }
                }
            }
        }

        // For pads, if the selected element is a row whose item is still in a bound inventory, its
        // index is kept so the row can be reselected after the rebuild.
        int selectedItemIndex = -1;
        var selected = SingletonManager.Get<SelectableManager>(true).GetCurrentCategorySelectedElement();

        if (selected != null)
        {
            var itemSelected = selected as InventoryItemSelectable;

            if (itemSelected != null && itemSelected.InventoryGuiItem != null)
            {
                InventoryItem item = itemSelected.InventoryGuiItem.GetItem();
                bool found = false;

                for (int iInv = 0; iInv < this.Inventories.Length && !found; ++iInv)
                {
                    for (int iItem = 0; iItem < this.Inventories[iInv].Items.Count; ++iItem)
                    {
                        if (this.Inventories[iInv].Items[iItem] == item)
                        {
                            selectedItemIndex = itemSelected.Index;
                            found = true;
                            break;
                        }
                    }
                }
            }
        }

        // Old rows are unbound before the table is resized and refilled with new rows.
        this.UnbindInventoryGuiItems();

        this.InventoryTable.Height = 0;
        // The row prefab depends on the control scheme: the mouse prefab for keyboard and mouse,
        // the pad prefab otherwise.
        this.InventoryTable.ReserveChildren(items.Count, (inputService.CurrentControlScheme == ControlScheme.KeyboardMouse) ? this.InventoryItemPrefabMouse : this.InventoryItemPrefabPad, "InventoryItem");

        // This list is recreated on every rebuild, and RefreshInventoryItem fills it only under
        // the pad scheme.
        this.ChildrenItems = new List<InventoryItemSelectable>();

        this.InventoryTable.RefreshChildrenIList(items, this.RefreshInventoryItem, true, false);
        this.InventoryTable.ArrangeChildren();

        if (inputService.CurrentControlScheme == ControlScheme.KeyboardMouse)
        {
            // With keyboard and mouse, when there are 8 or more items in an exact multiple of 4
            // (8, 12, ...), the table grows by one row's height.
            if (items.Count >= 8 && items.Count % 4 == 0)
            {
                InventoryTable.Height += InventoryTable.GetChildren()[0].Height;
            }
        }
        else if (selectedItemIndex >= 0)
        {
            // For pads, the previous index is reselected; SelectItemAtIndex clamps it to the last
            // row.
            this.SelectItemAtIndex(selectedItemIndex);
        }

        this.InventoryScrollView.OnPositionRecomputed();
    }

    public void Reset()
    {
        this.InventoryScrollView.ResetUp();
    }

    public void SelectItem(GuiItem inventoryGuiItem)
    {
        // With keyboard and mouse, the previous row is deselected and the new one, possibly null,
        // is stored. With a pad, only a clear goes through SelectItemStatic.
        if (this.inputService.CurrentControlScheme == ControlScheme.KeyboardMouse)
        {
            if (SelectedGuiItem != null)
            {
                SelectedGuiItem.SetSelected(false);
            }

            SelectedGuiItem = inventoryGuiItem;
        }
        else
        {
            if (inventoryGuiItem == null)
            {
                InventoryListPanel.SelectItemStatic(inventoryGuiItem);
            }
        }

        if (inventoryGuiItem != null)
        {
            InventoryGuiItem inventoryGuiItem2 = inventoryGuiItem as InventoryGuiItem;
            if (inventoryGuiItem2 != null)
            {
                inventoryGuiItem2.SetInventoryListPanel(this);
            }

            // An item that has lost its inventory is pointed back to the bound inventory that
            // holds it.
            if (inventoryGuiItem.GetItem().CurrentInventory == null)
            {
                this.RestoreInventory(inventoryGuiItem.GetItem());
            }

            if (inputService.CurrentControlScheme == ControlScheme.KeyboardMouse)
            {
                SelectedGuiItem.SetSelected(true);
            }
        }

        // The event always fires, carrying null when the selection is cleared or is not an
        // InventoryGuiItem.
        this.gameEventManager.TriggerItemListSelectedEvent(this, inventoryGuiItem as InventoryGuiItem);
    }

    /// <summary>
    /// Unlike the mouse path, this also shows the transfer marker on the new selection and hides it
    /// on the old one.
    /// </summary>
    public static void SelectItemStatic(GuiItem inventoryGuiItem)
    {
        if (SelectedGuiItem != null)
        {
            SelectedGuiItem.SetSelected(false);
            SelectedGuiItem.ItemTransferMarker.Visible = false;
        }

        SelectedGuiItem = inventoryGuiItem;

        if (SelectedGuiItem != null)
        {
            SelectedGuiItem.SetSelected(true);
            SelectedGuiItem.ItemTransferMarker.Visible = true;
        }
    }

    protected override IEnumerator OnLoad()
    {
        // These services must be in place before OnShow calls RefreshContent.
        this.gameEventManager = Services.GetService<IGameEventService>();
        this.inputService = Services.GetService<IInputService>();
        this.gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
        yield return base.OnLoad();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // Each show scrolls back to the top and resets the table helper before rebuilding.
        this.InventoryScrollView.ResetUp();

        if (this.scrollableTableHelper != null)
        {
            this.scrollableTableHelper.Reset();
        }

        this.RefreshContent();
        yield return base.OnShow(parameters);
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Hiding clears the shared selection.
        this.SelectItem(null);
        yield return base.OnHide(instant);
    }

    private void UnbindInventoryGuiItems()
    {
        var items = this.InventoryTable.GetChildren<InventoryGuiItem>(true);

        int itemCount = items.Count;

        for (int i = 0; i < itemCount; ++i)
        {
            items[i].Unbind();

            if (this.inputService.CurrentControlScheme == ControlScheme.Xbox360Pad)
            {
                // Mirrors the subscription made in RefreshInventoryItem under the pad scheme.
                items[i].Selectable.OnSelectEvent -= this.scrollableTableHelper.OnChildSelected;
            }
        }
    }

    private void RefreshInventoryItem(AgeTransform tableItem, InventoryItem item, int index)
    {
        var inventoryGuiItem = tableItem.GetComponent<InventoryGuiItem>();

        inventoryGuiItem.Bind(this, item, this.TooltipDock);

        if (inputService.CurrentControlScheme == ControlScheme.Xbox360Pad)
        {
            var selectable = inventoryGuiItem.GetComponent<InventoryItemSelectable>();

            selectable.Index = index;
            selectable.Row = index / itemPerRow;

            selectable.OnSelectEvent += this.scrollableTableHelper.OnChildSelected;

            this.ChildrenItems.Add(selectable);
        }

        bool active = true;
        bool enabled = true;

        // When CheckEquipable is set and there are restricted slots, the row is active but enabled
        // only if some slot can hold the item. With no restricted slots, the row is enabled but
        // inactive. When CheckEquipable is off, the row is both active and enabled.
        if (this.CheckEquipable)
        {
            active = false;
            enabled = false;

            if (this.RestrictedSlots != null)
            {
                for (int j = 0; j < this.RestrictedSlots.Length; j++)
                {
                    if (this.RestrictedSlots[j].CanHoldItem(item))
                    {
                        enabled = true;
                        break;
                    }
                }

                active = true;
            }
            else
            {
                enabled = true;
            }
        }

        bool buyable = true;

        // Buyability is checked only in merchant panels that asked for it; every other row counts
        // as buyable.
        if (this.CheckBuyable && this.IsMerchantPanel)
        {
            buyable = item.CanBuy(this.merchant);
        }

        inventoryGuiItem.RefreshContent(this.GuiService.GuiPanelHelper, active, enabled, this.CostPropertyName, buyable);
    }

    private void Inventory_OnItemAdded(InventoryItem item)
    {
        this.RefreshContent();

        if (inputService.CurrentControlScheme == ControlScheme.Xbox360Pad)
        {
            // When the pad rebuild produced no rows, the pad hint texts on both inventory panels
            // are hidden.
            if (ChildrenItems.Count == 0)
            {
                backpackInventoryPanel.XboxInputText.Visible = false;
                sharedInventoryPanel.XboxInputText.Visible = false;
            }
        }
    }

    private void Inventory_OnItemRemoved(InventoryItem item)
    {
        this.RefreshContent();
    }

    public void SelectItemAtIndex(int index)
    {
        // An index of -1 means nothing to select. An index past the end picks the last row, so
        // with 5 rows, index 7 selects row 4.
        if (index != -1 && ChildrenItems.Count > 0)
        {
            InventoryItemSelectable selectable = null;

            if (index >= ChildrenItems.Count)
            {
                selectable = ChildrenItems[ChildrenItems.Count - 1];
            }
            else
            {
                selectable = ChildrenItems[index];
            }

            if (selectable != null)
            {
                selectable.Select(true);
                selectable.KeepDisplayOnStart = true;
            }
        }
    }

    /// <summary>
    /// With one bound inventory, that inventory is assigned directly. With several, the first one
    /// containing the item is assigned. With none, the item is left unchanged.
    /// </summary>
    private void RestoreInventory(InventoryItem item)
    {
        if (this.Inventories.Length == 1)
        {
            item.CurrentInventory = this.Inventories[0];
        }
        else if (this.Inventories.Length > 1)
        {
            for (int i = 0; i < this.Inventories.Length; ++i)
            {
                if (this.Inventories[i].Items.Contains(item))
                {
                    item.CurrentInventory = this.Inventories[i];
                    break;
                }
            }
        }
    }
}
