/*
 * Runs the gamepad version of the merchant panel. It lists every active recruited hero of the
 * local player, each bound to a HeroEquipementPadPanel that shares one set of stat and level-up
 * labels, and it switches the select, validate and buy-and-equip prompt groups by whether an
 * inventory item is selected and whether the panel is buying or selling. Confirming an item while
 * buying hands the work to TabHeroesEquipmentPanel, which sets the pending item and fills two
 * selectable lists; RestoreNormalSelection later undoes those lists. OnShow resets the selection
 * and starts UpdateLoop, which polls the pad every frame until OnHide clears doUpdate.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MerchantPadPanel : MerchantPanel
{
    [SerializeField]
    private AgeTransform heroTable;

    [SerializeField]
    private Transform heroEquipementPanelPrefab;

    [SerializeField]
    private AgeTransform statsTable;

    [SerializeField]
    private GUIComparingLabel healthLevelUpLabel;

    [SerializeField]
    private GUIComparingLabel healthRegenLevelUpLabel;

    [SerializeField]
    private GUIComparingLabel defenseLevelUpLabel;

    [SerializeField]
    private GUIComparingLabel moveSpeedLevelUpLabel;

    [SerializeField]
    private GUIComparingLabel dpsLevelUpLabel;

    [SerializeField]
    private GUIComparingLabel attackPowerLevelUpLabel;

    [SerializeField]
    private GUIComparingLabel attackCooldownLevelUpLabel;

    [SerializeField]
    private GUIComparingLabel witLevelUpLabel;

    [SerializeField]
    private AgeTransform closeGroup;

    [SerializeField]
    private AgeTransform selectButtonsBuyTable;

    [SerializeField]
    private AgeTransform selectButtonBuy;

    [SerializeField]
    private AgeTransform selectButtonsSellTable;

    [SerializeField]
    private AgeTransform selectButtonSell;

    [SerializeField]
    private AgeTransform validateButtonsBuyTable;

    [SerializeField]
    private AgeTransform validateButtonsSellTable;

    [SerializeField]
    private AgeTransform buyAndEquipButton;

    [SerializeField]
    protected AgePrimitiveLabel healthLabel;

    [SerializeField]
    protected AgePrimitiveLabel healthRegenLabel;

    [SerializeField]
    protected AgePrimitiveLabel defenseLabel;

    [SerializeField]
    protected AgePrimitiveLabel moveSpeedLabel;

    [SerializeField]
    protected AgePrimitiveLabel dpsLabel;

    [SerializeField]
    protected AgePrimitiveLabel attackPowerLabel;

    [SerializeField]
    protected AgePrimitiveLabel attackCooldownLabel;

    [SerializeField]
    protected AgePrimitiveLabel witLabel;

    /// <summary>
    /// Keeps UpdateLoop running. OnShow's loop sets it, and OnHide clears it to end the loop.
    /// </summary>
    private bool doUpdate;

    /// <summary>
    /// Item waiting to be bought and compared against heroes. Null means nothing is pending, which
    /// keeps the stats comparison hidden and disables Validate in UpdateLoop.
    /// </summary>
    private InventoryItem currentItem;

    private GuiItem currentGuiItem;

    /// <summary>
    /// Selection category as a string, passed to TabHeroesEquipmentPanel when an item is confirmed.
    /// </summary>
    private readonly string selectionCategoryName = SelectionCategory.HeroStatsPanel_Merchant.ToString();

    /// <summary>
    /// Rebuilt on each RefreshContent in the same order as the hero table, so it can be searched by
    /// bound hero.
    /// </summary>
    private List<HeroEquipementPadPanel> heroEquipmentPanels = new List<HeroEquipementPadPanel>();

    /// <summary>
    /// Selectables unregistered during buy confirmation. RestoreNormalSelection registers them
    /// again.
    /// </summary>
    private List<Selectable> unregisteredSelectables = new List<Selectable>();

    /// <summary>
    /// Selectables highlighted during buy confirmation. RestoreNormalSelection removes their
    /// highlight.
    /// </summary>
    private List<ItemHolderSelectable> registeredSelectables = new List<ItemHolderSelectable>();

    /// <summary>
    /// Shared zero-length array passed to TabHeroesEquipmentPanel instead of allocating one on each
    /// confirmation.
    /// </summary>
    private InventorySelectable[] emptyList = new InventorySelectable[0];

    public MerchantPadPanel()
    {
    }

    /// <summary>
    /// Registers under the MerchantPanel type as well, so lookups by the base type find this pad
    /// instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        SingletonManager.RegisterInstance(this, typeof(MerchantPanel));
    }

    /// <summary>
    /// The first escape while an item is selected only backs out of that selection. Otherwise the
    /// panel hides and selection returns to the RoomForMove category.
    /// </summary>
    public override void OnEscapeBehavior()
    {
        if (this.SpecialEscapeBehavior(false))
        {
            return;
        }
        this.Hide(false);
        this.selectableManager.SetCategory(SelectionCategory.RoomForMove, -1, false);
    }

    /// <summary>
    /// When buying, the confirmation fills currentGuiItem, currentItem and the two selectable lists
    /// through out parameters and list arguments. When selling, the item action is applied at once.
    /// </summary>
    public void OnItemConfirmed(GuiItem guiItem)
    {
        if (this.IsBuying)
        {
            TabHeroesEquipmentPanel.OnItemConfirmed(guiItem, out this.currentGuiItem, out this.currentItem, this.unregisteredSelectables, this.registeredSelectables, this.emptyList, this.selectionCategoryName);
        }
        else
        {
            this.ApplyItemAction();
        }
        this.RefreshButtonsTables();
    }

    /// <summary>
    /// The stats comparison shows only when a hero is given, an item is pending and some panel is
    /// bound to that hero. If no panel matches, visibility is left unchanged.
    /// </summary>
    public void OnItemSelected(InventoryItem item, Hero hero = null)
    {
        if (!(hero != null) || this.currentItem == null)
        {
            this.statsTable.Visible = false;
        }
        else
        {
            int panelIndex = 0;
            while (panelIndex < this.heroEquipmentPanels.Count)
            {
                if (this.heroEquipmentPanels[panelIndex].BoundHero != hero)
                {
                    panelIndex++;
                }
                else
                {
                    this.statsTable.Visible = true;
                    this.heroEquipmentPanels[panelIndex].RefreshStatBonuses(this.currentItem);
                    break;
                }
            }
        }
        this.RefreshButtonsTables();
    }

    /// <summary>
    /// Remembers the selection position before the base refresh rebuilds things. A pending
    /// selectItemAtIndex wins; otherwise a selected equipment slot's index and parent table are
    /// kept. For example, slot 2 in a hero's table leads to child 2 of that same table being
    /// selected again afterwards.
    /// </summary>
    public override void RefreshContent()
    {
        AgeTransform slotTable = null;
        int indexToSelect = this.selectItemAtIndex;
        if (indexToSelect == -1)
        {
            Selectable selectedElement = this.selectableManager.GetCurrentCategorySelectedElement();
            if (selectedElement != null)
            {
                EquipmentSlotItemSelectable slotSelectable = selectedElement as EquipmentSlotItemSelectable;
                if (slotSelectable != null)
                {
                    indexToSelect = slotSelectable.SlotPanel.Index;
                    slotTable = slotSelectable.AgeTfm.GetParent();
                }
            }
        }
        base.RefreshContent();
        // Old panels are unbound before the list is cleared. RefreshHeroStatItem refills the list
        // while the table refresh runs.
        for (int i = 0; i < this.heroEquipmentPanels.Count; i++)
        {
            this.heroEquipmentPanels[i].Unbind();
        }
        this.heroEquipmentPanels.Clear();
        this.heroTable.ReserveChildren(Hero.LocalPlayerActiveRecruitedHeroes.Count, this.heroEquipementPanelPrefab, "HeroStatPadItem");
        this.heroTable.RefreshChildrenArray<Hero>(Hero.LocalPlayerActiveRecruitedHeroes.ToArray(), new AgeTransform.RefreshTableItem<Hero>(this.RefreshHeroStatItem), true, false);
        if (indexToSelect >= 0)
        {
            // Resetting to -1 makes the index request apply only once.
            this.selectItemAtIndex = -1;
            if (slotTable != null)
            {
                Transform slotTransform = slotTable.transform.GetChild(indexToSelect);
                if (slotTransform != null)
                {
                    Selectable slotSelectable = slotTransform.GetComponent<Selectable>();
                    if (slotSelectable != null)
                    {
                        slotSelectable.Select(true);
                    }
                }
            }
            else
            {
                // Without a remembered slot table, the index refers to the inventory list.
                this.inventoryList.SelectItemAtIndex(indexToSelect);
            }
        }
        this.RefreshButtonsTables();
    }

    /// <summary>
    /// Clearing the pending item stops UpdateLoop's Validate branch from acting on an item already
    /// bought.
    /// </summary>
    public override void OnCurrentItemBought()
    {
        base.OnCurrentItemBought();
        this.currentItem = null;
    }

    protected override void BuyCurrentItem()
    {
        base.BuyCurrentItem();
    }

    /// <summary>
    /// The flag is cleared before the base hide, so UpdateLoop exits on its next frame.
    /// </summary>
    protected override IEnumerator OnHide(bool instant)
    {
        this.doUpdate = false;
        yield return base.OnHide(instant);
        yield break;
    }

    /// <summary>
    /// Hidden instantly after loading, so the panel starts closed until shown.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.Hide(true);
        yield break;
    }

    /// <summary>
    /// Undoes a buy confirmation: it registers the unregistered selectables again, removes the
    /// highlights, empties both lists and clears the pending item and the static inventory
    /// selection. With restorePreviousItemSelected, focus goes back to the confirmed item before it
    /// is forgotten.
    /// </summary>
    public void RestoreNormalSelection(bool restorePreviousItemSelected = false)
    {
        this.statsTable.Visible = false;
        for (int i = 0; i < this.unregisteredSelectables.Count; i++)
        {
            this.unregisteredSelectables[i].Register();
        }
        for (int j = 0; j < this.registeredSelectables.Count; j++)
        {
            this.registeredSelectables[j].SetHighlight(false);
        }
        this.unregisteredSelectables.Clear();
        this.registeredSelectables.Clear();
        this.currentItem = null;
        InventoryListPanel.SelectItemStatic(null);
        if (restorePreviousItemSelected && this.currentGuiItem != null)
        {
            this.selectableManager.Select(this.currentGuiItem.Selectable, false);
        }
        this.currentGuiItem = null;
        this.RefreshButtonsTables();
    }

    /// <summary>
    /// Without a selected item, the select table for the current mode shows. With one, the validate
    /// table shows. Buy-and-equip appears only when buying with an item selected and some element
    /// focused. The select buttons are enabled only when their table is visible and the focused
    /// element is an inventory item.
    /// </summary>
    private void RefreshButtonsTables()
    {
        Selectable currentCategorySelectedElement = this.selectableManager.GetCurrentCategorySelectedElement();
        InventoryItemSelectable itemSelectable = currentCategorySelectedElement as InventoryItemSelectable;
        bool noItemSelected = InventoryListPanel.SelectedGuiItem == null;
        this.selectButtonsBuyTable.Visible = noItemSelected && this.IsBuying;
        this.selectButtonsSellTable.Visible = noItemSelected && !this.IsBuying;
        bool hasSelectedItem = InventoryListPanel.SelectedGuiItem != null;
        this.validateButtonsBuyTable.Visible = hasSelectedItem && this.IsBuying;
        this.validateButtonsSellTable.Visible = InventoryListPanel.SelectedGuiItem != null && !this.IsBuying;
        bool itemSelected = InventoryListPanel.SelectedGuiItem != null;
        this.buyAndEquipButton.Visible = (!itemSelected || !this.IsBuying ? false : currentCategorySelectedElement != null);
        this.selectButtonBuy.Enable = (!this.selectButtonsBuyTable.Visible ? false : itemSelectable != null);
        this.selectButtonSell.Enable = (!this.selectButtonsSellTable.Visible ? false : itemSelectable != null);
    }

    /// <summary>
    /// Called once per hero in table order, so the list index matches the table index. The hero is
    /// read from LocalPlayerActiveRecruitedHeroes at that index.
    /// </summary>
    private void RefreshHeroStatItem(AgeTransform tableItem, Hero hero, int index)
    {
        HeroEquipementPadPanel heroEquipmentPanel = tableItem.GetComponent<HeroEquipementPadPanel>();
        this.heroEquipmentPanels.Add(heroEquipmentPanel);
        heroEquipmentPanel.Bind(Hero.LocalPlayerActiveRecruitedHeroes[index], this.healthLevelUpLabel, this.healthRegenLevelUpLabel, this.defenseLevelUpLabel, this.moveSpeedLevelUpLabel, this.dpsLevelUpLabel, this.attackPowerLevelUpLabel, this.attackCooldownLevelUpLabel, this.witLevelUpLabel, this.tooltipDock, this.healthLabel, this.healthRegenLabel, this.defenseLabel, this.moveSpeedLabel, this.dpsLabel, this.attackPowerLabel, this.attackCooldownLabel, this.witLabel);
    }

    /// <summary>
    /// With testOnly, it only reports whether an escape would back out of an item selection.
    /// Otherwise it also clears the selection, restores focus and refreshes.
    /// </summary>
    private bool SpecialEscapeBehavior(bool testOnly)
    {
        bool isHandled = false;
        if (InventoryListPanel.SelectedGuiItem != null)
        {
            if (!testOnly)
            {
                this.inventoryList.SelectItem(null);
                this.RestoreNormalSelection(true);
                this.RefreshContent();
            }
            isHandled = true;
        }
        return isHandled;
    }

    /// <summary>
    /// Asks for the first inventory item on the next refresh and clears any leftover confirmation
    /// state before polling starts.
    /// </summary>
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.statsTable.Visible = false;
        this.selectItemAtIndex = 0;
        this.RestoreNormalSelection(false);
        this.StartCoroutine(this.UpdateLoop());
        yield break;
    }

    /// <summary>
    /// Runs once per frame. Either trigger drops the pending item and swaps between the buy and
    /// sell inventories. Validate, while buying with a pending item, records the item's list index
    /// first, so the refresh after the purchase selects the same position.
    /// </summary>
    private IEnumerator UpdateLoop()
    {
        this.doUpdate = true;
        while (this.doUpdate)
        {
            if (this.inputService.GetControlDown(Control.Trigger_R) || this.inputService.GetControlDown(Control.Trigger_L))
            {
                this.currentItem = null;
                this.statsTable.Visible = false;
                if (!this.IsBuying)
                {
                    this.DisplayBuyInventory(true);
                }
                else
                {
                    this.DisplaySellInventory(true);
                }
            }
            else if (this.currentItem != null && this.IsBuying && this.inputService.GetControlDown(Control.Validate))
            {
                this.selectItemAtIndex = this.currentGuiItem.GetComponent<InventoryItemSelectable>().Index;
                this.ApplyItemAction();
            }
            // The close prompt is hidden while escape would only clear an item selection.
            this.closeGroup.Visible = !this.SpecialEscapeBehavior(true);
            yield return null;
        }
        yield break;
    }
}
