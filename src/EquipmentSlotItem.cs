/*
 * Shows one hero equipment slot in the inventory screen and routes clicks to it. Bind attaches the
 * item to an EquipmentSlot and subscribes to its item-changed event, which reruns RefreshContent;
 * Unbind detaches it. RefreshContent draws the category icon, the equipped item's icon, name and
 * rarity tint, the unequip button and the tooltip. It also highlights the slot when the item
 * selected in InventoryListPanel can go in it. Clicks either place that selected item or unequip
 * the current one.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EquipmentSlotItem : GuiItem
{
    public EquipmentSlot Slot
    {
        get;
        private set;
    }
    
    public int Index
    {
        get;
        private set;
    }
    
    public AgeTransform SlotHover;
    
    private AgeTooltip tooltip;
    
    private IInputService inputService;
    
    private AGESelectable selectable;
    
    public override InventoryItem GetItem()
    {
        if (this.Slot == null || this.Slot.EquippedItem == null)
        {
            return null;
        }
        return this.Slot.EquippedItem;
    }
    
    /// <summary>
    /// Each Bind adds a handler to the slot's event, so call Unbind before binding to another slot.
    /// Registering with the selectable here is paired with the unregister in Unbind.
    /// </summary>
    public void Bind(EquipmentSlot slot, AgeTransform tooltipDock, int index)
    {
        this.Slot = slot;
        this.Slot.OnItemChanged += this.EquipmentSlot_OnItemEquipped;
        this.Index = index;
        if (this.selectable != null)
        {
            this.selectable.Register();
        }
        AgeTooltip tooltipComponent = base.GetComponent<AgeTooltip>();
        if (tooltipComponent != null && tooltipDock != null)
        {
            this.tooltip.Anchor = tooltipDock;
            this.tooltip.AnchorMode = AgeTooltipAnchorMode.BottomCenter_BottomCenter;
        }
    }
    
    public void Unbind()
    {
        if (this.Slot != null)
        {
            this.Slot.OnItemChanged -= this.EquipmentSlot_OnItemEquipped;
        }
        this.Slot = null;
        if (this.selectable != null)
        {
            this.selectable.Unregister();
        }
    }
    
    /// <summary>
    /// Slot must be bound before this runs, because the method reads Slot without a null check.
    /// </summary>
    public override void RefreshContent(IGuiPanelHelper helper = null, bool active = true, bool enabled = true, StaticString costPropertyName = null, bool isBuyable = true)
    {
        base.RefreshContent(helper, active, enabled, costPropertyName, isBuyable);
        IGuiPanelHelper guiPanelHelper = helper ?? Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper", new object[0]);
        Color backgroundColor = base.DefaultBackgroundColor;
        GuiElement guiElement = null;
        if (guiPanelHelper != null)
        {
            bool showSlotHover = true;
            bool isFullyOpaque = false;
            // The category icon comes from the type name when one is set, otherwise from the
            // category name. If an item is equipped, guiElement is then replaced with that item's
            // element, which later supplies the item icon and name.
            if (this.Slot.CategoryParameters.TypeName != null)
            {
                guiPanelHelper.TryGetGuiElement(this.Slot.CategoryParameters.TypeName, out guiElement);
            }
            else
            {
                guiPanelHelper.TryGetGuiElement(this.Slot.CategoryParameters.CategoryName, out guiElement);
            }
            Texture2D categoryIconTexture;
            if (guiElement != null && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Tiny, out categoryIconTexture))
            {
                base.ItemCategoryIcon.Image = categoryIconTexture;
            }
            if (this.Slot.EquippedItem != null)
            {
                guiPanelHelper.TryGetGuiElement(this.Slot.EquippedItem.ItemConfig.Name, out guiElement);
                if (this.Slot.EquippedItem.RarityCfg != null)
                {
                    backgroundColor = this.Slot.EquippedItem.RarityCfg.GetItemHeroRarityConfig().ColorValue;
                }
                base.UnequipButton.Visible = !this.Slot.EquippedItem.ItemConfig.CannotBeUnequipped;
                isFullyOpaque = true;
            }
            else
            {
                base.UnequipButton.Visible = false;
            }
            base.ItemName.AgeTransform.Visible = (this.Slot.EquippedItem != null);
            // Hover is reset to hidden and shown only when the selected inventory item fits this
            // slot. The slot is drawn at half alpha only when it is empty and that item does not
            // fit.
            showSlotHover = false;
            if (InventoryListPanel.SelectedGuiItem != null && InventoryListPanel.SelectedGuiItem.GetItem() != null && this.Slot.CanHoldItem(InventoryListPanel.SelectedGuiItem.GetItem()))
            {
                showSlotHover = true;
                isFullyOpaque = true;
                base.ItemHighlight.Visible = true;
            }
            else
            {
                base.ItemHighlight.Visible = false;
            }
            base.GetComponent<AgeTransform>().Alpha = ((!isFullyOpaque) ? 0.5f : 1f);
            this.SlotHover.Visible = showSlotHover;
        }
        if (guiElement != null)
        {
            Texture2D itemIconTexture;
            if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out itemIconTexture))
            {
                base.ItemIcon.Image = itemIconTexture;
            }
            base.ItemName.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
        }
        // Rarity supplies only the hue. The default background alpha is kept, so a rarity color
        // never changes the transparency.
        backgroundColor.a = base.DefaultBackgroundColor.a;
        base.ItemBackground.TintColor = backgroundColor;
        if (this.tooltip != null)
        {
            if (this.Slot.EquippedItem != null)
            {
                this.tooltip.Content = this.Slot.EquippedItem.ItemConfig.Name;
                this.tooltip.ClientData = this.Slot.EquippedItem;
                this.tooltip.Class = "ItemHero";
            }
            else
            {
                this.tooltip.Content = string.Empty;
                this.tooltip.Class = string.Empty;
            }
        }
        if (this.inputService == null)
        {
            this.inputService = Services.GetService<IInputService>();
        }
        // On a pad the highlight is hidden even when the fit check above turned it on.
        if (this.inputService.CurrentControlScheme == ControlScheme.PadScheme)
        {
            base.ItemHighlight.Visible = false;
        }
        base.ItemTransferMarker.Visible = false;
    }
    
    protected override void Awake()
    {
        base.Awake();
        this.tooltip = base.GetComponent<AgeTooltip>();
        this.selectable = base.GetComponent<AGESelectable>();
    }
    
    private void EquipmentSlot_OnItemEquipped(EquipmentSlot sender, InventoryItem item, bool equipped)
    {
        this.RefreshContent(null, true, true, null, true);
    }
    
    public void UnequipCurrentItem()
    {
        if (this.Slot.EquippedItem != null)
        {
            this.Slot.UnequipItem(true, true);
        }
    }
    
    private void OnUnequipButtonClick()
    {
        this.UnequipCurrentItem();
    }
    
    /// <summary>
    /// Does nothing when no inventory item is selected or when that item cannot go in this slot.
    /// Otherwise the slot itself performs the equip through OnSlotPanelClick.
    /// </summary>
    private void OnSlotButtonClick()
    {
        if (InventoryListPanel.SelectedGuiItem == null)
        {
            return;
        }
        if (InventoryListPanel.SelectedGuiItem.GetItem() != null && this.Slot.CanHoldItem(InventoryListPanel.SelectedGuiItem.GetItem()))
        {
            this.Slot.OnSlotPanelClick();
        }
    }
    
    /// <summary>
    /// Only the keyboard scheme unequips on double click. inputService is first set in
    /// RefreshContent, so this relies on RefreshContent having run.
    /// </summary>
    public void OnSlotButtonDoubleClick()
    {
        if (this.inputService.CurrentControlScheme == ControlScheme.Keyboard)
        {
            this.UnequipCurrentItem();
        }
    }
}
