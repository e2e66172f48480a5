/*
 * Shows one or more inventories in a popup, with an optional backpack sub-panel, and moves the
 * selected item into the shown inventories. OnLoad builds the list panel from a prefab. OnShow
 * binds the show parameters, subscribes to hero-stats and item-selection events and registers the
 * panel as MainGameScreen.CurrentInventoryPanel; OnHide undoes each of these. Bind turns loose
 * parameters into an Inventory array plus restricted slots, stores them and detects a single
 * merchant inventory. OnPanelButtonClick picks a target among the shown inventories, then asks the
 * server by RPC for shared/backpack moves and otherwise moves the item locally.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using GameUI.Scripts;

public class InventoryPanel : PopupMenuPanel
{
	[SerializeField]
	AgeTransform iventoryListContainer = null;

	[SerializeField]
	Transform inventoryListPrefab = null;	

	[SerializeField]
	AgeControlToggle inventoryToggle = null;

	[SerializeField]
	SubInventoryPanel subInventoryPanel = null;

	[SerializeField]
	AgeTransform xboxInputText = null;

	[SerializeField]
	protected AgeTransform tooltipDock = null;

	/// <summary>
	/// Null until OnLoad runs; Unbind, RefreshContent and OnHeroSelected dereference it without a
	/// check, so they need OnLoad first.
	/// </summary>
	protected InventoryListPanel inventoryList = null;
	protected TutorialManager tutorialManager = null;
	/// <summary>
	/// Set by Bind: true only when exactly one inventory is bound and its ParentSimMB is an
	/// NPCMerchant.
	/// </summary>
	protected bool isMerchantPanel = false;
	protected NPCMerchant merchant = null;
	protected SelectableManager selectableManager = null;
	IInputService inputService = null;

	#region Properties

	public Inventory[] Inventories { get; protected set; }

	public SubInventoryPanel SubInventoryPanel { get { return this.subInventoryPanel; } }

	public AgeTransform XboxInputText { get { return this.xboxInputText; } }

	#endregion

	#region Unity Behaviours
	
	protected override void Awake()
	{
		base.Awake();
		selectableManager = SingletonManager.Get<SelectableManager>();
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// parameters[0] may be an Inventory array or a single Inventory; anything else, or no
	/// parameters, leaves inventories null. parameters[1] is used as restricted slots only if it is
	/// an EquipmentSlot array. The sub-panel, when present, is bound to the dungeon backpack with
	/// those same slots.
	/// </summary>
	public virtual void Bind(params object[] parameters)
	{
		Inventory[] inventories = null;
		EquipmentSlot[] restrictedSlots = null;
		if (parameters.Length >= 1)
		{
			if (parameters[0] is Inventory[])
			{
				inventories = parameters[0] as Inventory[];
			}
			else if (parameters[0] is Inventory)
			{
				// A single inventory is wrapped so the rest of the code only handles arrays.
				inventories = new Inventory[] { (parameters[0] as Inventory)};
			}
			if (parameters.Length >= 2 && parameters[1] is EquipmentSlot[])
			{
				restrictedSlots = parameters[1] as EquipmentSlot[];
			}
		}

		this.Bind(inventories, restrictedSlots);

		if(this.subInventoryPanel != null )
		{
			this.subInventoryPanel.Bind(SingletonManager.Get<Dungeon>().BackpackInventory, restrictedSlots);
		}
	}

	protected void Bind(Inventory inventory, EquipmentSlot[] restrictedSlots = null)
	{
		this.Bind(new Inventory[] { inventory }, restrictedSlots);
	}
	
	/// <summary>
	/// The list is bound before Inventories is stored, so an override of BindInventoryList still
	/// sees the previously bound Inventories.
	/// </summary>
	protected void Bind(Inventory[] inventories, EquipmentSlot[] restrictedSlots = null)
	{
		this.BindInventoryList(inventories, restrictedSlots);

		this.Inventories = inventories;
		// Example: one inventory owned by a merchant gives true; two inventories give false even
		// if the first belongs to a merchant; null gives false.
		this.isMerchantPanel = (this.Inventories != null && this.Inventories.Length == 1 && this.Inventories[0].ParentSimMB is NPCMerchant);

		this.merchant = (this.isMerchantPanel == true ? this.Inventories[0].ParentSimMB as NPCMerchant : null);
	}

	/// <summary>
	/// isMerchantPanel is left as is here and is recomputed on the next Bind.
	/// </summary>
	public virtual void Unbind()
	{
		this.inventoryList.Unbind();
		this.Inventories = null;
		this.merchant = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();

		this.inventoryList.RefreshContent(base.GuiService.GuiPanelHelper);

		if (this.subInventoryPanel != null)
		{
			this.subInventoryPanel.RefreshContent();
		}
	}

	public virtual void OnItemAction()
	{
	}

	/// <summary>
	/// Same effect as the hero-stats event handler: the hero's slots restrict both lists and a
	/// refresh is flagged; a null hero changes nothing.
	/// </summary>
	public void OnHeroSelected(Hero selectedHero)
	{
		if (selectedHero != null)
		{
			this.inventoryList.RestrictedSlots = selectedHero.EquipmentSlots;
			if (this.subInventoryPanel != null)
			{
				this.subInventoryPanel.inventoryList.RestrictedSlots = selectedHero.EquipmentSlots;
			}
			this.NeedRefresh = true;
		}
	}

	/// <summary>
	/// Extension point for subclasses; the default forwards inventories and slots with fixed extra
	/// arguments.
	/// </summary>
	protected virtual void BindInventoryList(Inventory[] inventories, EquipmentSlot[] restrictedSlots = null)
	{
		this.inventoryList.Bind(inventories, restrictedSlots, null, true, false);
	}

	#endregion

	#region Guify Callbacks

	/// <summary>
	/// Services are resolved here, and inputService is read by OnShow, OnHide and
	/// OnPanelButtonClick, so those rely on OnLoad having run.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		this.tutorialManager = SingletonManager.Get<TutorialManager>();

		inputService = Services.GetService<IInputService>();

		this.UseRefreshLoop = true;

		Transform newItem = Transform.Instantiate(this.inventoryListPrefab) as Transform;
		// The new list is parented and named, and its AgeTransform is initialised before the
		// InventoryListPanel is loaded.
		newItem.parent = this.iventoryListContainer.transform;
		newItem.name = "InventoryList";
		newItem.GetComponent<AgeTransform>().Init();
		
		this.inventoryList = newItem.GetComponent<InventoryListPanel>();
		this.inventoryList.Load();
		// The list gets the shared tooltip dock and a back-reference to this panel.
		this.inventoryList.TooltipDock = this.tooltipDock;
		this.inventoryList.InventoryPanel = this;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// Binding comes before inventoryList.Show so the list already has its inventories when
		// shown.
		this.Bind(parameters);

		if(this.subInventoryPanel != null)
		{
			this.subInventoryPanel.AgeTransform.Visible = true;
		}

		this.inventoryList.Show(parameters);
		// These subscriptions are removed again in OnHide.
		base.gameEventManager.OnDisplayedHeroStatsRefreshed += new DisplayedHeroStatsRefreshedEventHandler(this.HeroStatsPanel_OnDisplayedHeroStatsRefreshed);
		this.gameEventManager.OnItemListSelected += new ItemListSelectedEventHandler(this.InventoryListPanel_OnItemSelected);

		MainGameScreen.CurrentInventoryPanel = this;

		if (this.inventoryToggle != null)
		{
			// The toggle shows as on for ordinary inventories and off for a merchant panel.
			this.inventoryToggle.State = !this.isMerchantPanel;
		}
		yield return base.OnShow(parameters);

		// With the mouse scheme the construction category is cleared, the player list hidden and
		// the tutorial centred; the research panels are hidden for every scheme.
		if (inputService.CurrentControlScheme == ControlScheme.Mouse)
		{
			ConstructionPanel constructionPanel = SingletonManager.Get<ConstructionPanel>();
			constructionPanel.UnselectCurrentCategory();
		}

		SingletonManager.Get<ResearchPanel>().Hide();
		SingletonManager.Get<ResearchingPanel>().Hide();

		if (inputService.CurrentControlScheme == ControlScheme.Mouse)
		{
			SingletonManager.Get<PlayerListPanel>().Hide();
		}

		this.NeedRefresh = true;

		if (inputService.CurrentControlScheme == ControlScheme.Mouse)
		{
			if (TutorialManager.IsEnable && this.tutorialManager != null)
			{
				this.tutorialManager.MovePanelCenter();
			}
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Refreshing stops before waiting a frame, so no refresh runs against a list that is about
		// to be unbound.
		this.NeedRefresh = false;
		
		yield return null;
		
		this.inventoryList.Hide(instant);
		// Unbind runs after the list is hidden and clears Inventories and merchant.
		this.Unbind();

		base.gameEventManager.OnDisplayedHeroStatsRefreshed -= new DisplayedHeroStatsRefreshedEventHandler(this.HeroStatsPanel_OnDisplayedHeroStatsRefreshed);
		
		if (this.inventoryList != null)
		{
			this.gameEventManager.OnItemListSelected -= new ItemListSelectedEventHandler(this.InventoryListPanel_OnItemSelected);
		}

		MainGameScreen.CurrentInventoryPanel = null;

		if (this.inventoryToggle != null)
		{
			// The toggle is reset to off whatever its state was on show.
			this.inventoryToggle.State = false;
		}

		if (inputService.CurrentControlScheme == ControlScheme.Mouse)
		{
			if (TutorialManager.IsEnable && this.tutorialManager != null)
			{
				// Mirrors OnShow: the tutorial panel goes back to the left for the mouse scheme.
				this.tutorialManager.MovePanelLeft();
			}
		}

		yield return base.OnHide(instant);
	}

	#endregion

	#region Event Callbacks

	protected virtual void InventoryListPanel_OnItemSelected(InventoryListPanel sender, InventoryGuiItem inventoryGuiItem)
	{ }

	/// <summary>
	/// A refreshed hero restricts both the main list and the sub-panel list to that hero's
	/// equipment slots.
	/// </summary>
	protected virtual void HeroStatsPanel_OnDisplayedHeroStatsRefreshed(Hero selectedHero)
	{
		if (selectedHero != null)
		{
			this.inventoryList.RestrictedSlots = selectedHero.EquipmentSlots;
			if (this.subInventoryPanel != null)
			{
				this.subInventoryPanel.inventoryList.RestrictedSlots = selectedHero.EquipmentSlots;
			}
			this.NeedRefresh = true;
		}
	}

	#endregion

	#region GUI Interface
	
	/// <summary>
	/// The close button has been clicked, close the panel.
	/// </summary>
	protected virtual void OnCloseButtonClick()
	{
		this.ClosePanel();
	}

	/// <summary>
	/// When this panel is the main screen's shared inventory panel, closing only switches that
	/// display off; any other instance closes normally.
	/// </summary>
	public override void ClosePanel()
	{
		MainGameScreen mainGameScreen = SingletonManager.Get<MainGameScreen>();

		if (mainGameScreen != null && this == mainGameScreen.SharedInventoryPanel)
		{
			mainGameScreen.SetSharedInventoryPanelDisplay(false);
		}
		else
		{
			base.ClosePanel();
		}
	}

	/// <summary>
	/// A Panel button has been clicked
	/// </summary>
	public virtual void OnPanelButtonClick()
	{
		// Stop if there is no selected item
		if (InventoryListPanel.SelectedGuiItem == null || (InventoryItem) InventoryListPanel.SelectedGuiItem.GetItem() == null)
		{
			return;
		}

		// The selected GUI item is known to hold an InventoryItem here because of the check above.
		InventoryItem inventoryItem = (InventoryItem) InventoryListPanel.SelectedGuiItem.GetItem();

		// Stop if the item is already in the visible inventory
		for (int i = 0; i < this.Inventories.Length; i++)
		{
			if (inventoryItem.CurrentInventory == this.Inventories[i])
			{
				return;
			}
		}

		Dungeon dungeon = SingletonManager.Get<Dungeon>();

		// The target is chosen among the shown inventories for the item's owner; null means none
		// has room, which raises a backpack-full error notification.
		Inventory inventory = Inventory.GetBestAvailableInventory(this.Inventories, inventoryItem.OwnerPlayerID);
		if (inventory == null)
		{
			dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_BackpackFull"));
			return;
		}

		// The parent list is captured before the move so its selection can be cleared afterwards.
		InventoryListPanel parentInventoryListPanel = InventoryListPanel.SelectedGuiItem.GetInventoryListPanel();

		Cyrotor.StaticString inventoryNameTo = inventory.Name;
		ulong localPlayerMGM = SingletonManager.Get<GameNetworkManager>().GetLocalPlayerID();
		EquipmentSlotItem equipmentSlotItem = InventoryListPanel.SelectedGuiItem as EquipmentSlotItem;

		if (equipmentSlotItem != null)
		{
			// An item moved out of an equipment slot is unequipped first.
			equipmentSlotItem.Slot.UnequipItem(true, true);
		}

		// The source name is empty for an equipped item, otherwise it is the item's current
		// inventory name.
		Cyrotor.StaticString inventoryNameItem = (Cyrotor.StaticString)(equipmentSlotItem == null ? inventoryItem.CurrentInventory.Name.ToString() : string.Empty);

		// To shared is sent as an RPC when the source is the backpack or an equipment slot; to
		// backpack when the source is shared or an equipment slot. Example: an equipped item moved
		// to shared has an empty source and takes the first branch. Any other pair is logged and
		// moved locally.
		if (inventoryNameTo == Inventory.SharedInventoryName && (inventoryNameItem == Inventory.BackpackInventoryName || string.IsNullOrEmpty((string)inventoryNameItem)))
		{
			dungeon.NetSyncElement.SendRPCToServer(SingletonRPC.Dungeon_RequestMoveItemToSharedInventory, inventoryItem.UniqueIDCategory, inventoryItem.UniqueID, localPlayerMGM);
		}
		else if (inventoryNameTo == Inventory.BackpackInventoryName && (inventoryNameItem == Inventory.SharedInventoryName || string.IsNullOrEmpty((string)inventoryNameItem)))
		{
			dungeon.NetSyncElement.SendRPCToServer(SingletonRPC.Dungeon_RequestMoveItemToBackpackInventory, inventoryItem.UniqueIDCategory, inventoryItem.UniqueID, localPlayerMGM);
		}
		else
		{
			Diagnostics.LogError("Moving item from {0} to {1} (shouldn't happen)!", inventoryNameItem, inventoryNameTo);
			inventoryItem.MoveToInventory(inventory, false);
		}

		// UnselectDetailPanel
		if (parentInventoryListPanel != null)
		{
			// Clearing the selection also clears the item detail shown for it.
			parentInventoryListPanel.SelectItem(null);
		}

		// With the Core1 scheme the last item of the main list is selected, so controller focus
		// stays inside the list after the move.
		if (inputService.CurrentControlScheme == ControlScheme.Core1
			&& this.inventoryList != null 
			&& this.inventoryList.ChildrenItems != null
			&& this.inventoryList.ChildrenItems.Count > 0)
		{
			InventoryItemSelectable last = this.inventoryList.ChildrenItems[this.inventoryList.ChildrenItems.Count - 1];
			last.KeepDisplayOnStart = true;
			selectableManager.Select(last, false);
		}
	}

	#endregion
}
