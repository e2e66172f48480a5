/*
 * Runs a merchant NPC's trading screen on top of InventoryPanel, switching between a buy mode that
 * lists the merchant's own inventory and a sell mode that lists the dungeon's inventories. Bind
 * must receive the NPCMerchant first, because binding, refreshing and the OnShow assertion all go
 * through Merchant. IsBuying is the shared mode flag: it picks the price property the list shows,
 * the dialog line, the action button label and whether that button is enabled. Buying and selling
 * only send a request to the server. OnCurrentItemBought and OnCurrentItemSold then clear the
 * selection, set DealDone and request a refresh, so the next RefreshContent shows the matching
 * done line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class MerchantPanel : InventoryPanel
{
    public delegate void OnHidePanelHandler();

    [SerializeField]
    private AgeTransform gameMenuIndication;

    public AgeControlToggle BuyToggle;

    public AgeControlToggle SellToggle;

    public AgeControlButton ItemActionButton;

    public AgeTransform ItemAction;

    public AgePrimitiveLabel ItemActionLabel;

    public AgePrimitiveLabel MerchantDialogLabel;

    /// <summary>
    /// Indexed by the integer value of the merchant's currency in RefreshContent, so it needs an
    /// entry for every currency value a merchant can use.
    /// </summary>
    public Texture2D[] FIDSImages;

    public AgePrimitiveImage FIDSImage;

    public AgePrimitiveLabel TitleLabel;

    public AgeTransform MerchantHealth;

    public AgePrimitiveImage MerchantIcon;

    /// <summary>
    /// Invoked from OnHide only after the base hide coroutine has finished.
    /// </summary>
    public OnHidePanelHandler OnHidePanel;

    /// <summary>
    /// Index of the list entry to reselect after a refresh; -1 means none, and RefreshContent
    /// reapplies it only when it is above zero.
    /// </summary>
    protected int selectedItemIndex = -1;

    /// <summary>
    /// Set to 0 by SelectFirstInventoryItem, and only under the gamepad control scheme.
    /// </summary>
    protected int selectItemAtIndex = -1;

    protected bool disableUnequipableItems;

    protected IInputService inputService;

    private NPCMerchant _merchant;

    /// <summary>
    /// Parent of MerchantHealth, resolved in Awake; RefreshLifeBar shows or hides the whole bar
    /// through it.
    /// </summary>
    private AgeTransform lifeBar;

    /// <summary>
    /// True in buy mode and false in sell mode. OnShow and the two Display methods set it, and it
    /// is read when binding the list and when building the dialog and button state.
    /// </summary>
    public bool IsBuying
    {
        get;
        private set;
    }

    public NPCMerchant Merchant
    {
        get
        {
            return this._merchant;
        }
        // Moves the OnHit subscription from the old merchant's health component to the new one, so
        // the life bar follows only the bound merchant. Assigning null, as Unbind and OnHide do,
        // just detaches it.
        private set
        {
            if (this._merchant != null)
            {
                this._merchant.HealthCpnt.OnHit -= this.OnHit;
            }
            this._merchant = value;
            if (this._merchant != null)
            {
                this._merchant.HealthCpnt.OnHit += this.OnHit;
            }
        }
    }

    /// <summary>
    /// Set by OnCurrentItemBought and OnCurrentItemSold and cleared at the end of RefreshContent,
    /// after RefreshDialog has read it, so a done line lasts for a single refresh.
    /// </summary>
    public bool DealDone
    {
        get;
        protected set;
    }

    protected override void Awake()
    {
        base.Awake();
        this.inputService = Services.GetService<IInputService>();
        // Requires MerchantHealth to be assigned and its parent to carry an AgeTransform; that
        // parent is the object RefreshLifeBar hides.
        this.lifeBar = this.MerchantHealth.transform.parent.GetComponent<AgeTransform>();
    }

    /// <summary>
    /// Expects parameters[0] to be the NPCMerchant and an optional parameters[1] of type
    /// EquipmentSlot[] for restricted slots. If the first parameter is of another type, the current
    /// Merchant stays in place, and its CurrentInventory is bound either way.
    /// </summary>
    public override void Bind(params object[] parameters)
    {
        EquipmentSlot[] restrictedSlots = null;
        if (parameters.Length >= 1)
        {
            if (parameters[0] is NPCMerchant)
            {
                this.Merchant = (parameters[0] as NPCMerchant);
            }
            if (parameters.Length >= 2 && parameters[1] is EquipmentSlot[])
            {
                restrictedSlots = (parameters[1] as EquipmentSlot[]);
            }
        }
        base.Bind(new Inventory[]
        {
            this.Merchant.CurrentInventory
        }, restrictedSlots);
    }

    public override void Unbind()
    {
        this.Merchant = null;
        base.Unbind();
    }

    public override void Show(params object[] parameters)
    {
        // With mouse controls, the hero stats panel display is switched on before the base Show
        // runs.
        if (Cyrotor.Unity.Framework.Services.GetService<IInputService>().CurrentControlScheme == ControlScheme.Mouse)
        {
            Cyrotor.Unity.Framework.Services.GetService<IGameControlService>().SetHeroStatsPanelDisplay(true, false, true);
        }
        base.Show(parameters);
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        // Reapplies the stored selection after the base refresh has rebuilt the list; without a
        // list, the stored index is dropped.
        if (this.selectedItemIndex > 0)
        {
            if (base.inventoryList != null)
            {
                base.inventoryList.SelectItemAtIndex(this.selectedItemIndex);
            }
            else
            {
                this.selectedItemIndex = -1;
            }
        }
        if (this.Merchant != null)
        {
            this.RefreshDialog();
            GuiElement iconGuiElement;
            Texture2D iconTexture;
            // The icon is looked up by the merchant config's name; if either lookup fails, the
            // previous icon stays.
            if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.Merchant.Config.Name, out iconGuiElement) && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(iconGuiElement, IconSize.Small, out iconTexture))
            {
                this.MerchantIcon.Image = iconTexture;
            }
            this.RefreshLifeBar();
            this.FIDSImage.Image = this.FIDSImages[(int)this.Merchant.CurrencyCfg.Currency];
            NPCMerchantConfig nPCMerchantConfig = this.Merchant.MerchantConfig;
            // A limited merchant has no sell mode: the toggle is disabled here, which matches the
            // IsLimited check in DisplaySellInventory.
            this.SellToggle.AgeTransform.Enable = !nPCMerchantConfig.IsLimited;
            // The title is the config name prefixed with %, the same form as the localization keys
            // this class passes to AgeLocalizer.
            this.TitleLabel.Text = "%" + nPCMerchantConfig.Name;
        }
        if (this.ItemAction != null)
        {
            this.RefreshBuyItemButton();
        }
        this.DealDone = false;
    }

    /// <summary>
    /// Called by the action button through OnItemActionButtonClick. In buy mode, if the selected
    /// item can't be bought from this merchant, an error notification is queued whose key is the
    /// fixed prefix followed by the currency config name. Otherwise, including when nothing is
    /// selected, BuyCurrentItem runs and makes its own checks. Sell mode goes straight to
    /// SellCurrentItem.
    /// </summary>
    public void ApplyItemAction()
    {
        if (this.IsBuying)
        {
            if (InventoryListPanel.SelectedGuiItem != null && !InventoryListPanel.SelectedGuiItem.GetItem().CanBuy(this.Merchant))
            {
                SingletonManager.Get<Dungeon>(true).EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_ItemBuyFailResources" + this.Merchant.CurrencyCfg.Name));
            }
            else
            {
                this.BuyCurrentItem();
            }
        }
        else
        {
            this.SellCurrentItem();
        }
    }

    /// <summary>
    /// Every showing starts in buy mode. The tutorial panel is centred for mouse controls and moved
    /// right for any other scheme. The FIDS subscription made here is removed in OnHide; the
    /// removal uses a new delegate for the same method and target, which C# matches by equality.
    /// </summary>
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.BuyToggle.State = true;
        this.SellToggle.State = false;
        this.IsBuying = true;
        if (this.inputService.CurrentControlScheme == ControlScheme.Mouse)
        {
            if (TutorialManager.IsEnable && this.tutorialManager != null)
            {
                this.tutorialManager.MovePanelCenter();
            }
        }
        else if (TutorialManager.IsEnable && this.tutorialManager != null)
        {
            this.tutorialManager.MovePanelRight();
        }
        if (this.gameMenuIndication != null)
        {
            this.gameMenuIndication.Visible = false;
        }
        this.gameEventManager.OnDungeonFIDSChanged += new DungeonFIDSChangedEventHandler(this.OnDungeonFIDSChanged);
        // Merchant is expected to have been set by Bind before the panel is shown.
        Cyrotor.Diagnostics.Assert(this.Merchant != null, "[MerchantPanel] wrong parameters for panel. The linked NPCMerchant is needed as first parameter of the function Show", new object[0]);
        yield break;
    }

    /// <summary>
    /// Stops pending refreshes and clears Merchant, which also detaches OnHit, before the base hide
    /// runs; the tutorial panel is moved back to the left.
    /// </summary>
    protected override IEnumerator OnHide(bool instant)
    {
        this.NeedRefresh = false;
        if (this.Merchant != null)
        {
            this.Merchant = null;
        }
        if (TutorialManager.IsEnable && this.tutorialManager != null)
        {
            this.tutorialManager.MovePanelLeft();
        }
        this.gameEventManager.OnDungeonFIDSChanged -= new DungeonFIDSChangedEventHandler(this.OnDungeonFIDSChanged);
        yield return base.OnHide(instant);
        if (this.OnHidePanel != null)
        {
            this.OnHidePanel();
        }
        yield break;
    }

    protected override IEnumerator OnLoadGame()
    {
        base.OnLoadGame();
        // Loading a game closes the panel at once, without a hide animation.
        this.Hide(true);
        yield break;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // Enables the inherited refresh loop and caches the tutorial manager read by OnShow and
        // OnHide; both tutorial calls are skipped while it is null.
        this.UseRefreshLoop = true;
        this.tutorialManager = SingletonManager.Get<TutorialManager>(true);
        yield break;
    }

    /// <summary>
    /// Reads IsBuying, so the mode must already be set when binding happens. Buy mode shows the
    /// Cost property and passes true to disable unequipable items; sell mode shows SellingCost and
    /// leaves those items enabled.
    /// </summary>
    protected override void BindInventoryList(Inventory[] inventories, EquipmentSlot[] restrictedSlots = null)
    {
        Cyrotor.StaticString itemFormattedPricePropertyName = null;
        bool disableUnequipableItem = false;
        if (this.IsBuying)
        {
            itemFormattedPricePropertyName = SimulationProperties.Cost;
            disableUnequipableItem = true;
        }
        else
        {
            itemFormattedPricePropertyName = SimulationProperties.SellingCost;
        }
        base.inventoryList.Bind(inventories, restrictedSlots, itemFormattedPricePropertyName, false, disableUnequipableItem);
    }

    protected override void InventoryListPanel_OnItemSelected(InventoryListPanel sender, InventoryGuiItem inventoryGuiItem)
    {
        // Selection only updates the action button here; in this class RefreshDialog is called
        // only from RefreshContent.
        if (this.ItemAction != null)
        {
            this.RefreshBuyItemButton();
        }
    }

    /// <summary>
    /// The bar is hidden when there is no merchant or health component, or when the merchant is
    /// invincible. Otherwise its right edge is set to 100 times the health ratio: a ratio of 0.4
    /// gives PercentRight 40.
    /// </summary>
    protected void RefreshLifeBar()
    {
        if (this.MerchantHealth != null && this.Merchant != null && this.Merchant.HealthCpnt != null && !this.Merchant.HealthCpnt.IsInvincible)
        {
            this.lifeBar.Visible = true;
            this.MerchantHealth.PercentRight = 100f * this.Merchant.HealthCpnt.GetHealthRatio();
        }
        else
        {
            this.lifeBar.Visible = false;
        }
    }

    /// <summary>
    /// Chooses the dialog key from the mode, then the selection, then DealDone, in that priority. A
    /// selection wins over DealDone, so the done line appears only when nothing is selected, which
    /// is why OnCurrentItemBought and OnCurrentItemSold clear the selection. Without a Dungeon
    /// singleton the label is left untouched.
    /// </summary>
    protected void RefreshDialog()
    {
        Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
        if (dungeon == null)
        {
            return;
        }
        string dialogText = string.Empty;
        if (this.IsBuying)
        {
            if (InventoryListPanel.SelectedGuiItem != null && InventoryListPanel.SelectedGuiItem.GetItem() != null)
            {
                if (InventoryListPanel.SelectedGuiItem.GetItem().CanBuy(this.Merchant))
                {
                    dialogText = this.Merchant.GetDialogLocalizedTextByName(NPCMerchantConfig.NPCDialog_Merchant_PurchaseItemSelected);
                }
                else
                {
                    // The key is suffixed with the currency config name, so each currency needs
                    // its own dialog entry.
                    dialogText = this.Merchant.GetDialogLocalizedTextByName(NPCMerchantConfig.NPCDialog_Merchant_PurchaseNotEnoughResource + this.Merchant.CurrencyCfg.Name);
                }
            }
            else if (this.DealDone)
            {
                dialogText = this.Merchant.GetDialogLocalizedTextByName(NPCMerchantConfig.NPCDialog_Merchant_PurchaseDone);
            }
            else
            {
                dialogText = this.Merchant.GetDialogLocalizedTextByName(NPCMerchantConfig.NPCDialog_Merchant_PurchaseIntroduction);
            }
        }
        else if (InventoryListPanel.SelectedGuiItem != null)
        {
            dialogText = this.Merchant.GetDialogLocalizedTextByName(NPCMerchantConfig.NPCDialog_Merchant_SaleItemSelected);
        }
        else if (this.DealDone)
        {
            dialogText = this.Merchant.GetDialogLocalizedTextByName(NPCMerchantConfig.NPCDialog_Merchant_SaleDone);
        }
        else
        {
            dialogText = this.Merchant.GetDialogLocalizedTextByName(NPCMerchantConfig.NPCDialog_Merchant_SaleIntroduction);
        }
        this.MerchantDialogLabel.Text = dialogText;
    }

    /// <summary>
    /// With a selection, the label follows the mode. In buy mode the button is enabled at full
    /// alpha only when the item can be bought, and is otherwise disabled at half alpha; in sell
    /// mode it is always enabled. Without a selection, the action area is hidden and the button
    /// disabled.
    /// </summary>
    private void RefreshBuyItemButton()
    {
        Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
        if (dungeon == null)
        {
            return;
        }
        if (InventoryListPanel.SelectedGuiItem != null)
        {
            if (this.IsBuying)
            {
                this.ItemActionLabel.Text = AgeLocalizer.Instance.LocalizeString("%MerchantBuyItemTitle");
                if (InventoryListPanel.SelectedGuiItem.GetItem() != null && InventoryListPanel.SelectedGuiItem.GetItem().CanBuy(this.Merchant))
                {
                    this.ItemActionButton.AgeTransform.Enable = true;
                    this.ItemActionButton.AgeTransform.Alpha = 1f;
                }
                else
                {
                    this.ItemActionButton.AgeTransform.Enable = false;
                    this.ItemActionButton.AgeTransform.Alpha = 0.5f;
                }
            }
            else
            {
                this.ItemActionLabel.Text = AgeLocalizer.Instance.LocalizeString("%MerchantSellItemTitle");
                this.ItemActionButton.AgeTransform.Enable = true;
                this.ItemActionButton.AgeTransform.Alpha = 1f;
            }
            this.ItemAction.Visible = true;
        }
        else
        {
            this.ItemAction.Visible = false;
            this.ItemActionButton.AgeTransform.Enable = false;
        }
    }

    /// <summary>
    /// Switches to buy mode; does nothing when no merchant is bound. The selection is cleared
    /// before rebinding so an item from the sell list is not carried over. With forceRefresh, a
    /// refresh is requested and, on gamepad, the first entry is marked for selection.
    /// </summary>
    public virtual void DisplayBuyInventory(bool forceRefresh = false)
    {
        if (this.Merchant != null)
        {
            this.BuyToggle.State = true;
            this.SellToggle.State = false;
            this.IsBuying = true;
            base.inventoryList.SelectItem(null);
            base.Bind(new Inventory[]
            {
                this.Merchant.CurrentInventory
            }, null);
            if (forceRefresh)
            {
                this.NeedRefresh = true;
                this.SelectFirstInventoryItem();
            }
        }
    }

    /// <summary>
    /// Switches to sell mode and binds every dungeon inventory; limited merchants skip this
    /// entirely. If there is no Dungeon singleton, the toggles and IsBuying have already changed
    /// but the list is not rebound.
    /// </summary>
    public virtual void DisplaySellInventory(bool forceRefresh = false)
    {
        if (!this.Merchant.MerchantConfig.IsLimited)
        {
            this.BuyToggle.State = false;
            this.SellToggle.State = true;
            this.IsBuying = false;
            base.inventoryList.SelectItem(null);
            Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
            if (dungeon != null)
            {
                base.Bind(dungeon.Inventories, null);
                if (forceRefresh)
                {
                    this.NeedRefresh = true;
                    this.SelectFirstInventoryItem();
                }
            }
        }
    }

    public void SelectFirstInventoryItem()
    {
        // Mouse users keep an empty selection; only gamepad users get a first entry picked.
        if (this.inputService.CurrentControlScheme == ControlScheme.Gamepad)
        {
            this.selectItemAtIndex = 0;
        }
    }

    private void OnItemActionButtonClick()
    {
        this.ApplyItemAction();
    }

    /// <summary>
    /// Refuses any item whose inventory owner is not this merchant. Sends the item's category, its
    /// unique ID and the local player ID to the server, and does not change any inventory itself;
    /// OnCurrentItemBought updates the panel afterward.
    /// </summary>
    protected virtual void BuyCurrentItem()
    {
        if (InventoryListPanel.SelectedGuiItem == null || InventoryListPanel.SelectedGuiItem.GetItem() == null)
        {
            return;
        }
        InventoryItem item = InventoryListPanel.SelectedGuiItem.GetItem();
        if (item.CurrentInventory.ParentSimMB != this.Merchant)
        {
            Cyrotor.Diagnostics.LogError("Cannot buy an item not in merchant inventory!", new object[0]);
            return;
        }
        this.Merchant.NetSyncElement.SendRPCToServer(UniqueIDRPC.NPCMerchant_RequestBuyItemFromMerchantPanel, new object[]
        {
            item.UniqueIDCategory,
            item.UniqueID,
            SingletonManager.Get<GameNetworkManager>(true).GetLocalPlayerID()
        });
    }

    /// <summary>
    /// Clearing the selection first lets RefreshDialog reach the purchase-done line, since a
    /// selection takes priority over DealDone.
    /// </summary>
    public virtual void OnCurrentItemBought()
    {
        base.inventoryList.SelectItem(null);
        this.DealDone = true;
        this.NeedRefresh = true;
    }

    /// <summary>
    /// On gamepad, the selected item's index and its owning list are captured before the request,
    /// so that the same index can be selected again afterward and focus stays in place. Items held
    /// in any NPCMerchant inventory are refused.
    /// </summary>
    protected virtual void SellCurrentItem()
    {
        if (InventoryListPanel.SelectedGuiItem == null || InventoryListPanel.SelectedGuiItem.GetItem() == null)
        {
            return;
        }
        int itemIndex = -1;
        InventoryListPanel inventoryListPanel = null;
        if (this.inputService.CurrentControlScheme == ControlScheme.Gamepad)
        {
            InventoryItemSelectable itemSelectable = InventoryListPanel.SelectedGuiItem.GetComponent<InventoryItemSelectable>();
            if (itemSelectable != null)
            {
                itemIndex = itemSelectable.Index;
                inventoryListPanel = InventoryListPanel.SelectedGuiItem.GetInventoryListPanel();
            }
        }
        InventoryItem item = InventoryListPanel.SelectedGuiItem.GetItem();
        if (item.CurrentInventory.ParentSimMB is NPCMerchant)
        {
            Cyrotor.Diagnostics.LogError("Cannot sell an item from a merchant inventory!", new object[0]);
            return;
        }
        this.Merchant.NetSyncElement.SendRPCToServer(UniqueIDRPC.NPCMerchant_RequestSellItemFromMerchantPanel, new object[]
        {
            item.UniqueIDCategory,
            item.UniqueID,
            SingletonManager.Get<GameNetworkManager>(true).GetLocalPlayerID()
        });
        if (itemIndex >= 0 && inventoryListPanel != null)
        {
            inventoryListPanel.SelectItemAtIndex(itemIndex);
        }
    }

    public void OnCurrentItemSold()
    {
        // Same steps as OnCurrentItemBought; in sell mode this leads RefreshDialog to the
        // sale-done line.
        base.inventoryList.SelectItem(null);
        this.DealDone = true;
        this.NeedRefresh = true;
    }

    public void OnSwitchBuyButtonClick()
    {
        // Toggle handlers always force a refresh and a gamepad first-item selection.
        this.DisplayBuyInventory(true);
    }

    public void OnSwitchSellButtonClick()
    {
        this.DisplaySellInventory(true);
    }

    private void OnHit(AttackInfo hit)
    {
        // Runs on every hit to the bound merchant, through the subscription managed by the
        // Merchant setter.
        this.RefreshLifeBar();
    }

    private void OnDungeonFIDSChanged()
    {
        // Any FIDS change requests a full refresh, which rebuilds the dialog and action-button
        // state from CanBuy.
        this.NeedRefresh = true;
    }

    /// <summary>
    /// Returns the selectable manager's current element only while the panel is visible and not
    /// hiding; if that element is of another type, the cast gives null.
    /// </summary>
    private InventoryItemSelectable GetChildItemSelected()
    {
        if (base.IsVisible && !base.IsHiding)
        {
            Selectable currentCategorySelectedElement = this.selectableManager.GetCurrentCategorySelectedElement();
            if (currentCategorySelectedElement != null)
            {
                return currentCategorySelectedElement as InventoryItemSelectable;
            }
        }
        return null;
    }
}
