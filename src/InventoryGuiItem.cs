/*
 * Displays one item in an inventory list, along with its name, icons, rarity tint, tooltip and
 * merchant price. Awake caches the tooltip and the input service, and Bind must run before
 * RefreshContent so CurrentItem is set. RefreshContent then draws the row from a GUI panel helper.
 * Gift items skip the rarity tint; instead, Update cycles their background through a static colour
 * palette that all rows share. TriggerItemAction either equips the item into the best restricted
 * slot or hands the action to the open merchant panel, and afterwards clears the list selection.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using UnityEngine;

public class InventoryGuiItem : GuiItem
{
    public AgeControlHoverArea HoverArea;

    public AgeTransform HoverSwitch;

    public AgeTransform ItemCostPanel;

    public AgePrimitiveLabel ItemCostLabel;

    public AgePrimitiveImage ItemCostIcon;

    public Color ItemCostLabelDefaultColor;

    public Color ItemCostLabelInvalidColor;

    private AgeTooltip tooltip;

    private bool isBuyable;

    private IInputService inputService;

    private InventoryListPanel currentInventoryListPanel;

    #region Rari

    /// <summary>
    /// This palette is shared by every row and is filled once, when the first gift is bound. It
    /// holds each rarity colour except the last config's.
    /// </summary>
    private static List<Color> rarityColors;
    /// <summary>
    /// Position in the palette during gift colour cycling. It wraps back to 0 in Update after
    /// passing the last colour.
    /// </summary>
    private int colorIndex = 0;
    public float colorTimeMin;
    public float colorTimeMax;
    /// <summary>
    /// Duration of one colour blend. It is picked at random between colorTimeMin and colorTimeMax
    /// each time the cycle wraps, and currentColorTime counts down from it.
    /// </summary>
    private float colorTime;
    private float currentColorTime;
    private bool doUpdate;

    #endregion Rari

    public InventoryItem CurrentItem { get; private set; }

    public override InventoryItem GetItem()
    {
        return this.CurrentItem;
    }

    public override InventoryListPanel GetInventoryListPanel()
    {
        return this.currentInventoryListPanel;
    }

    public void SetInventoryListPanel(InventoryListPanel panel)
    {
        this.currentInventoryListPanel = panel;
    }

    public void Bind(InventoryListPanel inventory, InventoryItem item, AgeTransform tooltipDock)
    {
        this.currentInventoryListPanel = inventory;
        this.CurrentItem = item;
        // Only gifts animate. This flag drives both Update and the one-time palette build below.
        doUpdate = CurrentItem.IsGift;

        // Pad users navigate rows through the Selectable, so it is registered only under the pad
        // scheme; Unbind reverses this under the same check.
        if (this.inputService.CurrentControlScheme == ControlScheme.Xbox360Pad)
        {
            this.Selectable.Register();
        }

        var tooltipComponent = this.GetComponent<AgeTooltip>();
        // The tooltip is anchored to the shared dock only when both the component and a dock
        // exist.
        if (tooltipComponent != null && tooltipDock != null)
        {
            tooltipComponent.Anchor = tooltipDock;
            tooltipComponent.AnchorMode = AgeTooltipAnchorMode.LEFT_CENTER;
        }

        #region Rari

        // The palette is built only once; later gift binds reuse the existing static list.
        if (doUpdate && InventoryGuiItem.rarityColors == null)
        {
            InventoryGuiItem.rarityColors = new List<Color>();

            // Get the rarity configurations
            ItemHeroRarityConfig[] values = global::Cyrotor.Unity.Framework.Databases.GetDatabase<ItemHeroRarityConfig>(false).GetValues();

            for (int i = 0; i < values.Length - 1; ++i)
            {
                rarityColors.Add(values[i].ColorValue);
            }
        }

        #endregion Rari
    }

    public void Unbind()
    {
        if (this.inputService.CurrentControlScheme == ControlScheme.Xbox360Pad)
        {
            this.Selectable.Unregister();
        }
    }

    public override void RefreshContent(IGuiPanelHelper helper = null, bool active = true, bool enabled = true, StaticString costPropertyName = null, bool isBuyable = true)
    {
        base.RefreshContent(helper, active, enabled, costPropertyName, isBuyable);

        this.isBuyable = isBuyable;

        // Gifts look up the "Gift" GUI element rather than their config name, so every gift shares
        // one icon and title.
        StaticString staticString = (StaticString)(this.GetItem().IsGift ? "Gift" : this.CurrentItem.ItemConfig.Name.ToString());
        GuiElement guiElement = null;

        if (helper != null)
        {
            helper.TryGetGuiElement(staticString, out guiElement);
        }

        // Icon, name, alpha and hover switch change only when an element was found. Disabled rows
        // are drawn at half alpha and without the hover switch.
        if (guiElement != null)
        {
            Texture2D texture2D;
            if (helper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
            {
                this.ItemIcon.Image = texture2D;
            }
            this.ItemName.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);

            if (enabled)
            {
                this.GetComponent<AgeTransform>().Alpha = 1f;
            }
            else
            {
                this.GetComponent<AgeTransform>().Alpha = 0.5f;
            }

            this.HoverSwitch.Visible = enabled;
        }

        // The category icon uses the item's type name when it has one, and otherwise falls back to
        // the category name.
        if (this.CurrentItem.ItemConfig.CategoryParameters.TypeName != (StaticString)null)
        {
            helper.TryGetGuiElement(this.CurrentItem.ItemConfig.CategoryParameters.TypeName, out guiElement);
        }
        else
        {
            helper.TryGetGuiElement(this.CurrentItem.ItemConfig.CategoryParameters.CategoryName, out guiElement);
        }

        Texture2D icon;
        if (guiElement != null && helper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Tiny, out icon))
        {
            this.ItemCategoryIcon.Image = icon;
        }

        #region Rari

        // Gift backgrounds are left to Update. Other items take their rarity colour but keep the
        // default background alpha, or the default colour when they have no rarity.
        if (!CurrentItem.IsGift)
        {
            if (CurrentItem.RarityCfg != null)
            {
                Color color = CurrentItem.RarityCfg.GetItemHeroRarityConfig().ColorValue;
                color.a = DefaultBackgroundColor.a;
                ItemBackground.TintColor = color;
            }
            else
            {
                ItemBackground.TintColor = DefaultBackgroundColor;
            }
        }

        #endregion Rari

        this.ItemButton.enabled = active;

        if (this.tooltip != null)
        {
            this.tooltip.Content = this.CurrentItem.ItemConfig.Name;
            this.tooltip.ClientData = this.CurrentItem;
        }

        // If the item sits in a merchant's inventory, the buying price is shown. Otherwise the
        // merchant comes from the main screen's merchant panel, and the selling price is shown.
        NPCMerchant merchant = null;

        if (this.CurrentItem != null && this.CurrentItem.CurrentInventory != null)
        {
            merchant = (this.CurrentItem.CurrentInventory.ParentSimMB as NPCMerchant);
        }

        bool buying = true;
        if (merchant == null)
        {
            merchant = SingletonManager.Get<MainGameScreen>(true).MerchantPanel.Merchant;
            buying = false;
        }

        if (costPropertyName != (StaticString)null && merchant != null)
        {
            this.ItemCostPanel.Visible = true;

            // The price is rounded up to a whole number, so a cost of 12.2 shows as 13.
            float itemCost = Mathf.CeilToInt(buying ? this.CurrentItem.GetCostForCurrency(merchant.CurrencyCfg.Currency) : this.CurrentItem.GetSellingCostForCurrency(merchant.CurrencyCfg.Currency));

            // Rows flagged as not buyable keep their price visible but switch to the invalid
            // colour.
            if (this.isBuyable)
            {
                this.ItemCostLabel.TintColor = this.ItemCostLabelDefaultColor;
            }
            else
            {
                this.ItemCostLabel.TintColor = this.ItemCostLabelInvalidColor;
            }

            this.ItemCostLabel.Text = itemCost.ToString();

            var mgs = SingletonManager.Get<MainGameScreen>(true);
            var merchantPanel = mgs.MerchantPanel;
            // The currency icon is picked by indexing the merchant panel's image array with the
            // currency's enum value.
            this.ItemCostIcon.Image = merchantPanel.FIDSImages[(int)merchant.CurrencyCfg.Currency];
        }
        else
        {
            this.ItemCostPanel.Visible = false;
        }

        this.UnequipButton.Visible = false;
        this.ItemTransferMarker.Visible = false;
    }

    protected override void Awake()
    {
        base.Awake();

        this.tooltip = this.GetComponent<AgeTooltip>();
        this.inputService = Services.GetService<IInputService>();
    }

    private void OnItemButtonClick()
    {
        this.currentInventoryListPanel.SelectItem(this);
    }

    /// <summary>
    /// Double-click triggers the action only for keyboard and mouse.
    /// </summary>
    public void OnItemButtonDoubleClick()
    {
        if (this.inputService.CurrentControlScheme == ControlScheme.KeyboardMouse)
        {
            this.TriggerItemAction();
        }
    }

    public void TriggerItemAction()
    {
        Diagnostics.Assert(this.currentInventoryListPanel != null);

        // The row selects itself first, so that the equip or merchant action applies to this item.
        if (InventoryListPanel.SelectedGuiItem != this)
        {
            this.SelectItem();
        }

        if (this.currentInventoryListPanel != null)
        {
            var panel = MainGameScreen.CurrentInventoryPanel as MerchantPanel;

            // Equipping is tried only when the list has restricted slots and no merchant panel is
            // open or that panel is buying. When a fitting slot is found, its click handler does
            // the work and nothing else runs.
            if (this.currentInventoryListPanel.RestrictedSlots != null)
            {
                if (panel == null || panel.IsBuying)
                {
                    EquipmentSlot equipmentSlot = EquipmentSlot.GetBestEquipmentSlotForItem(this.currentInventoryListPanel.RestrictedSlots, this.CurrentItem);

                    if (equipmentSlot != null)
                    {
                        equipmentSlot.OnSlotPanelClick();
                        return;
                    }
                }
            }

            // Clears the hover preview before the merchant action and before deselection.
            this.OnMouseLeave();

            if (panel != null)
            {
                panel.ApplyItemAction();
            }

            if (this.currentInventoryListPanel != null)
            {
                this.currentInventoryListPanel.SelectItem(null);
            }
        }
    }

    private void OnUnequipButtonClick()
    {
        if (this.CurrentItem != null)
        {
            var dungeon = SingletonManager.Get<Dungeon>(true);
            // The item is sent to the best inventory the dungeon finds for its owner.
            this.CurrentItem.MoveToInventory(dungeon.GetBestAvailableInventoryForPlayer(this.CurrentItem.OwnerPlayerID), false);
        }
    }

    private void OnMouseEnter()
    {
        // The hero stats panel previews the hovered item only while that panel is visible; leaving
        // the row clears the preview.
        var heroStatsPanel = SingletonManager.Get<HeroStatsPanel>(true);

        if (heroStatsPanel.IsVisible)
        {
            heroStatsPanel.SetHoveredInventoryItem(this.CurrentItem);
        }
    }

    private void OnMouseLeave()
    {
        var heroStatsPanel = SingletonManager.Get<HeroStatsPanel>(true);

        if (heroStatsPanel.IsVisible)
        {
            heroStatsPanel.SetHoveredInventoryItem(null);
        }
    }

    private void Update()
    {
        #region Rari

        if (doUpdate)
        {
            // Example: with three colours, currentColorTime runs down from the duration toward 0.
            // As it does, the weight 1 - n rises from 0 toward 1, so colour i blends into colour
            // i+1, and the last colour blends back into colour 0.
            if (colorIndex < rarityColors.Count)
            {
                float n = currentColorTime / colorTime;
                int index = (colorIndex == rarityColors.Count - 1) ? 0 : colorIndex + 1;
                ItemBackground.TintColor = Color.Lerp(rarityColors[colorIndex], rarityColors[index], 1f - n);
                currentColorTime -= Time.deltaTime;
                if (currentColorTime <= 0f)
                {
                    ++colorIndex;
                    currentColorTime = colorTime;
                }
            }
            else
            {
                // Once the index has passed the end, the cycle restarts with a new random
                // duration.
                colorIndex = 0;
                colorTime = UnityEngine.Random.Range(this.colorTimeMin, this.colorTimeMax);
            }
        }

        #endregion Rari
    }
}
