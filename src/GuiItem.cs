/*
 * Base for inventory item widgets that share icon, name, background and highlight references.
 * Awake reads the input control scheme once. Under gamepad it picks up the AGESelectable and
 * forces clipping on the transfer marker, so Selectable stays null for other schemes. Subclasses
 * supply the bound item through GetItem and may return an owning list panel, which SelectItem
 * notifies after the static selection.
 */
using UnityEngine;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor;

using InputDevices = Cyrotor.Unity.Framework;

public abstract class GuiItem : MonoBehaviour
{
    [SerializeField]
    public AgePrimitiveImage ItemIcon;

    public AgePrimitiveLabel ItemName;

    public AgePrimitiveImage ItemBackground;        // Generic Background Image

    public AgePrimitiveImage ItemCategoryIcon;      // Item category to show when no Item is bound.

    public AgeControlButton ItemButton;

    public AgeTransform ItemHighlight;              // Example: Gold color to show that item is selected

    public Color DefaultBackgroundColor;                 // Color when empty item or nothing bound

    public AgeTransform UnequipButton;              // Button to unequip on the hero equipment panel

    public AgeTransform ItemTransferMarker;

    private IInputService inputService;

    public AGESelectable Selectable { get; private set; }

    protected virtual void Awake()
    {
        this.inputService = Services.GetService<IInputService>();

        if (this.inputService.CurrentControlScheme == InputDevices.ControlScheme.Gamepad)
        {
            this.Selectable = GetComponent<AGESelectable>();

            this.ItemTransferMarker.OverrideClip = true;
        }
    }

    public abstract InventoryItem GetItem();

    public virtual InventoryListPanel GetInventoryListPanel()
    {
        return null;
    }

    public void SelectItem()
    {
        InventoryListPanel.SelectItemStatic(this);
        InventoryListPanel inventoryPanel = this.GetInventoryListPanel();
        if (inventoryPanel != null)
        {
            inventoryPanel.SelectItem(this);
        }
    }

    public void SetSelected(bool selected)
    {
        // Only non-gamepad schemes change anything here. The highlight toggled belongs to
        // InventoryListPanel.SelectedGuiItem, and the hero stats panel gets this item on select or
        // null on deselect, only while it is visible.
        if (this.inputService.CurrentControlScheme != InputDevices.ControlScheme.Gamepad)
        {
            InventoryListPanel.SelectedGuiItem.ItemHighlight.Visible = selected;

            HeroStatsPanel heroStatsPanel = SingletonManager.Get<HeroStatsPanel>();
            if (heroStatsPanel.IsVisible)
            {
                heroStatsPanel.SetSelectedInventoryItem(selected ? GetItem() : null);
            }
        }
    }


    public virtual void RefreshContent(IGuiPanelHelper helper = null, bool active = true, bool enabled = true, StaticString costPropertyName = null, bool isBuyable = true)
    {
        InventoryItem inventoryItem = GetItem();
        // With no item bound, the name visibility is left as it was, and gift items hide their
        // name. The other parameters are not read here and are available to overrides.
        if (inventoryItem != null)
        {
            this.ItemName.AgeTransform.Visible = !inventoryItem.IsGift;
        }
    }
}
