/*
 * Runs a merchant NPC that sells an inventory priced in a configured currency and links itself to
 * a shop module, teleporting to a free one when it can. Setup goes through InitForEvent or
 * InitForSaveRestore into the private Init. The owning client rolls items from the shared static
 * availableItemHeroArray and broadcasts them, so each peer builds the inventory in
 * RPC_FillInventory. A teleport spans two animation events: StartTeleport records the destination
 * and reserves the module, the teleport-out end moves and links the merchant, and the teleport-in
 * end clears the state. Trades run as request RPCs checked on the server, which broadcast Do RPCs
 * that move the item and settle currency.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Audio;

public class NPCMerchant : NPC
{
	public Inventory CurrentInventory { get; private set; }
	public CurrencyConfig CurrencyCfg { get; private set; }
	public float GiftCost { get; set; }
	public MajorModule LinkedModule { get { return this.linkedModule; } }
	public NPCMerchantConfig MerchantConfig { get { return this.merchantConfig; } }
	/// <summary>
	/// True from StartTeleport until the teleport-in end event, or until a failed teleport-out
	/// clears the destination.
	/// </summary>
	public bool IsTeleporting { get { return teleportDest != null; } }

	[SerializeField] protected float introDialogDuration;
	[SerializeField] private Vector3 moduleShopPosOffset;

	private NPCMerchantConfig merchantConfig;
	private MajorModule linkedModule;
	private Room teleportDest;
	private bool displayDialogOnArrival;
	private SpriteAnimationRuntime2 tacticMapAnim;
	private SelectableManager selectableManager;
	private IAudioEventService audioEventService;

	protected override void Awake()
	{
		base.Awake();
		audioEventService = Cyrotor.Unity.Framework.Services.GetService<IAudioEventService>();
		TacticalMapElement tacticalMapElement = GetComponentInChildren<TacticalMapElement>();
		if (tacticalMapElement != null)
		{
			tacticMapAnim = tacticalMapElement.GetComponent<SpriteAnimationRuntime2>();
		}
	}

	public void InitForEvent(ulong ownerPlayerID, NPCConfig config, Room spawnRoom, CurrencyConfig currencyConfig, bool displayDialog)
	{
		// Fresh merchant: random inventory is rolled and a teleport to a free shop module is
		// allowed.
		Init(ownerPlayerID, config, spawnRoom, currencyConfig, displayDialog);
	}

	public void InitForSaveRestore(ulong ownerPlayerID, NPCConfig config, Room spawnRoom, CurrencyConfig currencyConfig, bool isInShop)
	{
		// Restored merchant: no dialog, no random roll and no teleport; one already in a shop is
		// linked at once in its spawn room.
		Init(ownerPlayerID, config, spawnRoom, currencyConfig, false, false, isInShop);

		if (isInShop)
		{
			LinkWithShop(spawnRoom, true);
		}
	}

	private void Init(ulong ownerPlayerID, NPCConfig config, Room spawnRoom, CurrencyConfig currencyConfig, bool displayDialog = true, bool buildRandomInventory = true, bool forbidTeleport = false)
	{
		// Base Init must run first: it sets Config, registers the room and creates
		// InteractionInstigators that later steps use.
		base.Init(ownerPlayerID, config, spawnRoom);
		Diagnostics.Assert(this.Config is NPCMerchantConfig);
		this.selectableManager = SingletonManager.Get<SelectableManager>();
		this.merchantConfig = this.Config as NPCMerchantConfig;
		this.CurrencyCfg = currencyConfig;

		BuildInventory(spawnRoom, buildRandomInventory);

		// When this branch is taken but no listed module can receive a merchant, nothing teleports
		// and no dialog is shown either, because the dialog is only in the else branch.
		if (!forbidTeleport && MajorModule.UnlinkedShopModules.Count > 0 && CanTeleport())
		{
			MajorModule targetShopModule = MajorModule.UnlinkedShopModules.FirstOrDefault(module => module.CanReceiveMerchant);
			if (targetShopModule != null)
			{
				StartTeleport(targetShopModule.RoomElement.ParentRoom, displayDialog);
			}
		}
		else if (displayDialog)
		{
			DisplayDialog();
		}

		spriteAnim.MonitorAnimEvent("OnTeleportOutEnd", OnTeleportOutEndAnimEvent);
		spriteAnim.MonitorAnimEvent("OnTeleportInEnd", OnTeleportInEndAnimEvent);

		if(tacticMapAnim != null && this.CurrencyCfg != null)
		{
			// The currency enum value is passed as the float animation parameter.
			tacticMapAnim.SetFloat(SpriteAnimationFloat.FIDSType, (int)this.CurrencyCfg.Currency);
		}
	}

	public override void BeginInteraction(Hero instigator)
	{
		IGameCameraService sceneCameraService = Cyrotor.Unity.Framework.Services.GetService<IGameCameraService>();
		// Interaction is refused while the tactical map is shown, the camera is switching, or any
		// merchant panel is already open.
		if (sceneCameraService.IsTacticalMapActive() || sceneCameraService.IsSwitchingCamera)
		{
			return;
		}

		MainGameScreen uiManager = SingletonManager.Get<MainGameScreen>();
		if (uiManager.MerchantPanel != null && uiManager.MerchantPanel.IsVisible)
		{
			return;
		}

		// A merchant in mid-teleport ignores interaction.
		if (teleportDest == null)
		{
			base.BeginInteraction(instigator);

			IGameControlService client = Cyrotor.Unity.Framework.Services.GetService<IGameControlService>();
			client.ClosePanelsAtStartOfInteraction();

			uiManager.DisplayInventoryPanel(uiManager.MerchantPanel, new object[] { this });
			// This handler removes itself when the panel hides, so each opening adds one
			// subscription.
			uiManager.MerchantPanel.OnHidePanel += MerchantPanel_OnHidePanel;
			uiManager.MerchantPanel.DisplayBuyInventory(true);

			SelectableManager selectableManager = SingletonManager.Get<SelectableManager>();
			selectableManager.SetCategory(SelectionCategory.HeroStatsPanel_Merchant, -1, false);
		}
	}
	public override void CancelInteraction(Hero instigator)
	{
		base.CancelInteraction(instigator);
		OnInteractionInterrupted();
	}
	public override void EndInteraction(Hero instigator)
	{
		base.EndInteraction(instigator);
		OnInteractionInterrupted();
	}
	private void OnInteractionInterrupted()
	{
		MerchantPanel merchantPanel = SingletonManager.Get<MainGameScreen>().MerchantPanel;
		// Only hides the panel when it is the active inventory panel and belongs to this merchant,
		// so another merchant's open panel is left alone.
		if (merchantPanel == MainGameScreen.CurrentInventoryPanel && merchantPanel.Merchant == this)
		{
			merchantPanel.Hide(false);
		}

		// Hide hero panel for mouse control
		if (Cyrotor.Unity.Framework.Services.GetService<IInputService>().CurrentControlScheme == ControlScheme.Mouse)
		{
			HeroPanel heroPanel = SingletonManager.Get<HeroPanel>();
			if (heroPanel.IsVisible)
			{
				heroPanel.Hide(false);
			}
		}

		// Update selection
		if (selectableManager.CurrentCategory.Category == SelectionCategory.HeroStatsPanel_Merchant || 
			selectableManager.CurrentCategory.Category == SelectionCategory.HeroStatsPanel)
		{
			selectableManager.SetCategory(SelectionCategory.RoomForMove, -1, true);
		}
	}

	/// <summary>
	/// Example: dustValue 20 with ExchangeRate 1.5 gives 30.
	/// </summary>
	public float GetCurrentPriceFor(float dustValue)
	{
		return dustValue * this.CurrencyCfg.ExchangeRate;
	}

	protected override void OnDeath(ulong attackerOwnerPlayerID)
	{
		base.OnDeath(attackerOwnerPlayerID);

		// Frees the linked module and asks another merchant to take the module of the room this
		// merchant stands in.
		if (linkedModule != null)
		{
			this.linkedModule.CanReceiveMerchant = true;
			this.linkedModule.HealthCpnt.OnDeath -= OnLinkedModuleDeath;
			linkedModule = null;
			AttractMerchant(this.RoomElement.ParentRoom.MajorModule);
		}
	}

	private void BuildInventory(Room spawnRoom, bool buildRandomInventory = true)
	{
		// The inventory name is formatted from this merchant's unique ID.
		this.CurrentInventory = new Inventory(string.Format(Inventory.MerchantInventoryName, this.UniqueID.ID), this);

		if (buildRandomInventory)
		{
			// Only the owning client rolls items; other peers get them through the fill RPC.
			if (this.NetSyncElement.IsOwnedByLocalPlayer())
			{
				int itemsCount = RandomGenerator.RangeInt(this.merchantConfig.ItemsCountMin, this.merchantConfig.ItemsCountMax);
                // Example: dungeon level 5 with relative min -1 and max 2 gives item levels 4 to
                // 7.
                int minItemLevel = this.dungeon.Level + this.merchantConfig.ItemsRelativeLevelMin;
				int maxItemLevel = this.dungeon.Level + this.merchantConfig.ItemsRelativeLevelMax;
				// Rounds half away from zero, e.g. floor surface 2.5 gives 3 and -2.5 gives -3.
				int worldLevel = spawnRoom.FloorSurface.RoundHalfAwayFromZeroToInt();
				ItemHeroConfig pickedItemCfg;
				RarityConfig pickedRarityCfg;
				StaticString rarityName;

				List<InventoryItemData> itemDatas = new List<InventoryItemData>();
				// Constant items come first and are never gifts.
				if (this.merchantConfig.ConstantItems != null)
				{
					for (int j = 0; j < this.merchantConfig.ConstantItems.Length; j++)
					{
						itemDatas.Add(new InventoryItemData(this.merchantConfig.ConstantItems[j].Name, merchantConfig.ConstantItems[j].Rarity, this.NetSyncElement.OwnerPlayerID, false));
					}
				}

				for (int i = 0; i < itemsCount; i++)
				{
					pickedItemCfg = ProbabilityConfig.PickRandomElementByLevelRange(NPCMerchant.availableItemHeroArray, dungeon.OpenRoomsCount, worldLevel, minItemLevel, maxItemLevel);
					// Stops rolling on the first miss, so the inventory may hold fewer than
					// itemsCount random items.
					if(pickedItemCfg == null)
					{
						Diagnostics.LogError("[NPCMerchant] BuildInventory: no item found for dungeon levels [" + minItemLevel + ", " + maxItemLevel + "]");
						break;
					}

					pickedRarityCfg = pickedItemCfg.PickRandomRarityParametersByLevelRange(dungeon.OpenRoomsCount, worldLevel, minItemLevel, maxItemLevel);
					// Reset each pass so an item with no picked rarity gets a null rarity rather
					// than the previous item's.
					rarityName = null;
					if (pickedRarityCfg != null)
					{
						rarityName = pickedRarityCfg.Name;
					}
					itemDatas.Add(new InventoryItemData(pickedItemCfg.Name, rarityName, this.NetSyncElement.OwnerPlayerID, this.MerchantConfig.SellsGiftItems));
				}

				// The full list, constant and random, is broadcast so peers build items from the
				// same names and rarities.
				this.NetSyncElement.SendRPCToAll(UniqueIDRPC.NPCMerchant_FillInventory, itemDatas);
			}
		}
		else
		{
			AddInventoryDescriptor();
		}
	}

	private void RPC_FillInventory(List<InventoryItemData> itemDatas)
	{
		// GiftCost becomes the average cost of gift items, e.g. gift costs 100 and 140 give 120,
		// but only while GiftCost is still 0, so a later fill keeps the first value.
		float giftCostSum = 0f;
		float giftNb = 0f;
		for(int i = 0; i < itemDatas.Count; ++i)
		{
			InventoryItem item = InventoryItem.BuildInventoryItem(itemDatas[i].ItemDescName, itemDatas[i].RarityDescName, this.CurrentInventory, this.NetSyncElement.OwnerPlayerID, true, itemDatas[i].IsGift);
			if(this.GiftCost == 0f && itemDatas[i].IsGift)
			{
				giftCostSum += item.GetPropertyValue(SimulationProperties.Cost);
				giftNb++;
			}
		}
		if (this.MerchantConfig.SellsGiftItems && this.GiftCost == 0f && giftNb > 0f)
		{
			this.GiftCost = giftCostSum / giftNb;
		}
		AddInventoryDescriptor();
	}

	private void AddInventoryDescriptor()
	{
		// GiftItemCost is written even when it is 0, then the optional "Inventory_" descriptor for
		// this config is added.
		this.CurrentInventory.SetPropertyBaseValue(SimulationProperties.GiftItemCost, this.GiftCost);
		SimulationDescriptor inventoryDesc = GetDBDescriptorByName("Inventory_" + Config.Name);
		if (inventoryDesc != null)
		{
			this.CurrentInventory.AddDescriptor(inventoryDesc);
		}
	}

	public static void AttractMerchant(MajorModule shopModule)
	{
		Room moduleRoom = shopModule.RoomElement.ParentRoom;
		// OrderBy on the boolean puts the module's own room first, since false sorts before true,
		// and keeps the other rooms in their order.
		Room[] openedRooms = SingletonManager.Get<Dungeon>().OpenedRooms.OrderBy(r => r != moduleRoom).ToArray();
		foreach (Room room in openedRooms)
		{
			foreach (NPC npc in room.NPCs)
			{
				NPCMerchant merchant = npc as NPCMerchant;
				// The first unlinked merchant that can teleport is sent, and the search ends
				// there.
				if (merchant != null && merchant.linkedModule == null && merchant.CanTeleport())
				{
					merchant.StartTeleport(moduleRoom);
					return;
				}
			}
		}

		// Reached only when no merchant was free.
		shopModule.UpdateMerchantLink(false);
	}

	private void StartTeleport(Room teleportDest, bool displayDialog = false)
	{
		// A room without a major module cannot be a destination.
		if (teleportDest == null || teleportDest.MajorModule == null)
		{
			Diagnostics.LogError("NPC Merchant is trying to teleport to nowhere");
			return;
		}

		this.teleportDest = teleportDest;
		this.displayDialogOnArrival = displayDialog;
		// Reserves the module now so other searches skip it during the animation, and interaction
		// animations stay off until arrival.
		teleportDest.MajorModule.CanReceiveMerchant = false;

		spriteAnim.Trigger(SpriteAnimationTrigger.OnTeleportOut, true, true);
		forbidInteractionAnim = true;
	}

	private void OnTeleportOutEndAnimEvent()
	{
		spriteAnim.Trigger(SpriteAnimationTrigger.OnTeleportIn, true, true);

		// The module may have been lost during the teleport-out animation; then the destination is
		// dropped.
		if (teleportDest != null && teleportDest.MajorModule != null)
		{
			LinkWithShop(teleportDest);
		}
		else
		{
			this.teleportDest = null;
		}
	}

	private void LinkWithShop(Room room, bool saveRestore = false)
	{
		// Registers with the merchant's current parent room, then moves it next to the module
		// using moduleShopPosOffset.
		this.RoomElement.ParentRoom.OnNPCEnter(this);
		this.transform.position = room.MajorModule.transform.position + this.moduleShopPosOffset;

		this.linkedModule = room.MajorModule;
		// A restored link never went through StartTeleport, so the module is reserved here
		// instead.
		if(saveRestore)
		{
			this.linkedModule.CanReceiveMerchant = false;
		}
		room.MajorModule.HealthCpnt.OnDeath += OnLinkedModuleDeath;

		room.MajorModule.UpdateMerchantLink(true);
	}

	private void OnTeleportInEndAnimEvent()
	{
		if (teleportDest != null)
		{
			if (displayDialogOnArrival)
			{
				displayDialogOnArrival = false;
				DisplayDialog();
			}

			teleportDest = null;
			forbidInteractionAnim = false;
			spriteAnim.Trigger(SpriteAnimationTrigger.OnSalute, true, true);
		}
	}

	private bool CanTeleport()
	{
		// Blocked while teleporting or when the config is limited; a missing merchant config
		// allows teleporting.
		return !IsTeleporting && (merchantConfig == null || !merchantConfig.IsLimited);
	}

	private void DisplayDialog()
	{
		SelectionCategoryConfig category = this.selectableManager.GetCurrentCategoryConfig();
		// Shown only when the current selection category allows non-contextual control and this
		// client owns the merchant.
		if (category.EnableNonContextualControl && this.NetSyncElement.IsOwnedByLocalPlayer())
		{
			IGameCameraService sceneCaméraService = Cyrotor.Unity.Framework.Services.GetService<IGameCameraService>();
			// The camera is left alone during the tactical map or a camera switch, and gamepad
			// skips the zoom, but the dialog, jingle and room selection still happen.
			if (!sceneCaméraService.IsTacticalMapActive() && !sceneCaméraService.IsSwitchingCamera)
			{
				sceneCaméraService.Focus(this.transform.position);

				if (Cyrotor.Unity.Framework.Services.GetService<IInputService>().CurrentControlScheme != ControlScheme.Gamepad)
				{
					sceneCaméraService.ZoomIn(LerpType.Linear, null);
				}
			}

			SingletonManager.Get<DialogPanel>().Display(AgeLocalizer.Instance.LocalizeString(this.merchantConfig.IntroDialogs.GetRandom().Text),
				this.transform, Vector2.zero, this.RoomElement.ParentRoom.CenterPosition, duration: this.introDialogDuration);
			audioEventService.Play2DEvent("Master/Jingles/Merchant");

			this.RoomElement.ParentRoom.SelectableForMove.Select();
		}
	}

	private void MerchantPanel_OnHidePanel()
	{
		// End NPC interaction
		MainGameScreen uiManager = SingletonManager.Get<MainGameScreen>();
		// Unsubscribes first so this handler runs once per panel opening.
		uiManager.MerchantPanel.OnHidePanel -= MerchantPanel_OnHidePanel;

		for (int i = 0; i < this.InteractionInstigators.Count; ++i)
		{
			Hero instigator = this.InteractionInstigators[i];
			// The end animation is only triggered for heroes still interacting and when an
			// animator exists.
			if (instigator.IsInteracting && spriteAnim != null && spriteAnim.Animator != null)
			{
				this.spriteAnim.Trigger(SpriteAnimationTrigger.OnInteractionEnd, true, true);
			}

			instigator.EndNPCInteraction();
		}
	}

	private void OnRightClickDown(ClickDownInfo clickInfo)
	{
		// With no selected hero the click is left to propagate.
		if (Hero.SelectedHeroes.Count > 0)
		{
			foreach(Hero hero in Hero.SelectedHeroes)
			{
				// Heroes carrying a crystal move to the merchant's room instead of walking to the
				// merchant.
				if(hero.HasCrystal)
				{
					hero.MoveToRoom(RoomElement.ParentRoom, forceCrystalCarryingWarning: true, forbidAutoExplore: true);
				}
				else
				{
					hero.MoveToNPC(this);
				}
			}

			// Stop mouse click propagation
			Cyrotor.Unity.Framework.Services.GetService<IInputService>().StopClickEventPropagation();
		}
	}

	private void OnLinkedModuleDeath(ulong attackerOwnerPlayerID = 0)
	{
		this.linkedModule = null;
		// Takes the first unlinked module in the list without checking CanReceiveMerchant.
		if (MajorModule.UnlinkedShopModules.Count > 0)
		{
			StartTeleport(MajorModule.UnlinkedShopModules[0].RoomElement.ParentRoom);
		}
	}

	//BUY ITEM FROM MERCHANT
	private void RPC_RequestBuyItemFromMerchantPanel(StaticString itemUniqueIDCategory, int itemUniqueID, ulong buyerID)
	{
		// Only server or single-player may validate a purchase; RequestBuyItem decides, and only
		// success is broadcast.
		if(!this.gameNetManager.IsServerOrSinglePlayer())
		{
			Diagnostics.LogError(name + " > NPCMerchant.RPC_RequestBuyItemFromMerchantPanel should only be called on server side!");
			return;
		}
		InventoryItem item = InventoryItem.GetItem(itemUniqueIDCategory, itemUniqueID);

		if (item == null)
		{
			return;
		}
		if (base.dungeon.RequestBuyItem(item))
		{
			this.NetSyncElement.SendRPCToAll(UniqueIDRPC.NPCMerchant_DoBuyItemFromMerchantPanel, itemUniqueIDCategory, itemUniqueID, buyerID);
		}
	}
	private void RPC_DoBuyItemFromMerchantPanel(StaticString itemUniqueIDCategory, int itemUniqueID, ulong buyerID)
	{
		// Runs on each peer; an item that cannot be found is skipped.
		InventoryItem item = InventoryItem.GetItem(itemUniqueIDCategory, itemUniqueID);

		if (item == null)
		{
			return;
		}

		FIDS currency = this.CurrencyCfg.Currency;
		bool isBuyer = (buyerID == gameNetManager.GetLocalPlayerID());
		// Example: in multiplayer with Dust unsplit, a Dust purchase sets isBuyer false on every
		// peer, so no local player pays here.
		if (gameNetManager.IsMultiplayerSession())
		{
			if ((currency == FIDS.Dust && !MultiplayerConfig.SplitDust) ||
				(currency != FIDS.Dust && !MultiplayerConfig.SplitFIS))
			{
				isBuyer = false;
			}
		}

		// A failed payment aborts before the item moves.
		if(isBuyer && !Player.LocalPlayer.ConsumeFIDS(item.GetCostForCurrency(currency), currency))
		{
			Diagnostics.LogError("NPCMerchant.RPC_DoBuyItemFromMerchantPanel: not enough resources!");
			return;
		}

		if(isBuyer && item.IsGift)
		{
			ItemHero.SendItemAcquisitionNotification(new ItemHeroElement(item));
			audioEventService.Play2DEvent("Master/GUI/DeathMerchant_Buy");
		}

		bool addToSelectedHeroInv = true;
		// addToSelectedHeroInv is always true, so the item goes to the buyer's best available
		// inventory.
		item.MoveToInventory(addToSelectedHeroInv ? this.dungeon.GetBestAvailableInventoryForPlayer(buyerID) : null);
		item.OwnerPlayerID = buyerID;

		MerchantPanel merchantPanel = SingletonManager.Get<MainGameScreen>().MerchantPanel;
		merchantPanel.OnCurrentItemBought();
	}

	//SELL ITEM TO MERCHANT
	private void RPC_RequestSellItemFromMerchantPanel(StaticString itemUniqueIDCategory, int itemUniqueID, ulong sellerID)
	{
		// Selling is validated only where IsServer holds.
		if (!this.gameNetManager.IsServer())
		{
			Diagnostics.LogError(name + " > NPCMerchant.RPC_RequestSellItemFromMerchantPanel should only be called on server side!");
			return;
		}
		InventoryItem item = InventoryItem.GetItem(itemUniqueIDCategory, itemUniqueID);

		if (item == null)
		{
			return;
		}
		if (dungeon.RequestSellItem(item, this.CurrencyCfg.Currency))
		{
			this.NetSyncElement.SendRPCToAll(UniqueIDRPC.NPCMerchant_DoSellItemFromMerchantPanel, itemUniqueIDCategory, itemUniqueID, sellerID);
		}
	}
	private void RPC_DoSellItemFromMerchantPanel(StaticString itemUniqueIDCategory, int itemUniqueID, ulong sellerID)
	{
		InventoryItem item = InventoryItem.GetItem(itemUniqueIDCategory, itemUniqueID);

		if (item == null)
		{
			return;
		}

		FIDS currency = this.CurrencyCfg.Currency;
		// IsSeller can only become true in a multiplayer session with this currency split, and
		// only on the seller's own client.
		bool IsSeller = false;
		if (gameNetManager.IsMultiplayerSession())
		{
			if ((currency == FIDS.Dust && MultiplayerConfig.SplitDust) ||
				(currency != FIDS.Dust && MultiplayerConfig.SplitFIS))
			{
				IsSeller = (sellerID == gameNetManager.GetLocalPlayerID());
			}
		}

		// The selling cost is negated before it is passed to ConsumeFIDS.
		if (IsSeller && !Player.LocalPlayer.ConsumeFIDS(-item.GetSellingCostForCurrency(currency), currency))
		{
			Diagnostics.LogError("NPCMerchant.RPC_DoBuyItemFromMerchantPanel: not enough resources!");
			return;
		}

		item.MoveToInventory(this.CurrentInventory);

		MerchantPanel merchantPanel = SingletonManager.Get<MainGameScreen>().MerchantPanel;
		merchantPanel.OnCurrentItemSold();
	}

	public static void BuildAvailableItemHeroList()
	{
		Cyrotor.Unity.Framework.IDatabase<ItemConfig> itemDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ItemConfig>();
		DLCController dlcManager = SingletonManager.Get<DLCController>();
		// Items are kept only when the DLC controller allows them and the ship config does not
		// list them.
		List<string> unavailableItems = SingletonManager.Get<Dungeon>().ShipConfig.UnavailableItems.ToList();

		ItemConfig[] allItems = itemDatabase.GetValues().Where(item => dlcManager.IsObjectAvailable(DLCObjectType.Item, item.Name)
			&& !unavailableItems.Contains(item.Name)).ToArray();

        List<ItemHeroConfig> availableConfigs = new List<ItemHeroConfig>();
        for (int i = 0; i < allItems.Length; ++i)
        {
            // Only hero item configs end up in the array.
            if(allItems[i] is ItemHeroConfig)
            {
                availableConfigs.Add(allItems[i] as ItemHeroConfig);
            }
        }

        NPCMerchant.availableItemHeroArray = availableConfigs.ToArray();
	}

	/// <summary>
	/// Shared by every merchant and null until BuildAvailableItemHeroList runs; random inventory
	/// rolls read it.
	/// </summary>
	private static ItemHeroConfig[] availableItemHeroArray = null;
}
