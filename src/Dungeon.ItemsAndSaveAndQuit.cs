/*
 * Reads the player's per-frame input on the dungeon screen and turns it into camera moves, hero
 * selection, skill, heal and rest orders, and held modifier modes. It also handles item purchase
 * and sale charges and the networked moves between the backpack and shared inventories. Each
 * inventory move runs as two remote calls: a request handler checks the item and then broadcasts a
 * matching "do" call. Every peer then checks the item again before moving it. Save-and-quit
 * follows the same broadcast pattern: one generated save key is sent to all peers, and each peer
 * saves under it and returns to the main menu.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public partial class Dungeon : SimMonoBehaviour
{
    private void CheckInputs()
	{
		// Without window focus no input is read at all, so keys pressed in another application
		// never reach the game.
		if (!Cyrotor.Unity.Framework.Application.HasFocus)
		{
			return;
		}
		// Pause is refused while any blocking panel is open; the hero panel blocks it only under
		// non-Default control schemes.
		if (IsDisplayed && !gameMenuPanel.IsVisible && !endLevelPanel.IsVisible && !gameOverPanel.IsVisible && !victoryPanel.IsVisible && (!heroPanel.IsVisible || inputManager.CurrentControlScheme == ControlScheme.Default) && gameControlManager.CanPauseGame() && inputManager.GetControlDown(Control.Pause))
		{
			gameControlManager.ToggleGamePause();
			if (inputManager.CurrentControlScheme == ControlScheme.Console)
			{
				SingletonManager.Get<TurnPanel>().XboxIcon.StartAllModifiers(inOrOut: true);
			}
		}
		// Escape closes the topmost popup first; the game menu toggles only when no popup is open,
		// no requester is shown and the scheme is not Console.
		if (inputManager.KeyboardShortcutEnabled && EnableGameMenuOrCloseTopMenuControl && inputManager.GetControlDown(Control.EscapeBehavior))
		{
			if (PopupMenuPanel.GetTopPopupMenuPanel() != null)
			{
				PopupMenuPanel.CloseTopPopupMenuPanelForEscapeBehavior();
			}
			else if (IsDisplayed && !requesterPanel.IsVisible && inputManager.CurrentControlScheme != ControlScheme.Console)
			{
				gameMenuPanel.ToggleVisibility();
			}
		}
		// Once the level is over or the game menu is open, nothing below runs, including the
		// held-mode release handling at the end.
		if (IsLevelOver || gameMenuPanel.IsVisible)
		{
			return;
		}
		SelectionCategoryConfig currentCategoryConfig = selectableManager.GetCurrentCategoryConfig();
		if (!currentCategoryConfig.EnableNonContextualControl)
		{
			return;
		}
		// Both counts are taken once per call, so a selection made later in this same call (select
		// all, group, next/previous) is not seen by the single-hero checks below until the next
		// frame.
		int selectedHeroCount = ((Hero.SelectedHeroes != null) ? Hero.SelectedHeroes.Count : 0);
		int recruitedHeroCount = ((Hero.LocalPlayerActiveRecruitedHeroes != null) ? Hero.LocalPlayerActiveRecruitedHeroes.Count : 0);
		if (!IsDisplayed)
		{
			return;
		}
		if (inputManager.CurrentControlScheme != ControlScheme.Default || inputManager.KeyboardShortcutEnabled)
		{
			// Outside the Default scheme this block always runs; under Default it runs only when
			// keyboard shortcuts are enabled.
			if (inputManager.GetControlDown(Control.Chat))
			{
				chatPanelInGame.Focus();
			}
			if (inputManager.CurrentControlScheme == ControlScheme.Default)
			{
				// Under Default, MapView toggles the tactical map, while MapViewCheat shows it
				// only while held: it switches on press and back on release.
				if (inputManager.GetControlDown(Control.MapView))
				{
					gameCameraManager.ToggleTacticalMapCamera();
				}
				else if (inputManager.GetControlDown(Control.MapViewCheat))
				{
					gameCameraManager.SwitchToTacticalMapCamera();
				}
				else if (inputManager.GetControlUp(Control.MapViewCheat))
				{
					gameCameraManager.SwitchToGameCamera();
				}
			}
			else if (selectableManager.CurrentCategory.Category == SelectionCategory.ConstructionMode && inputManager.GetControlDown(Control.MapView))
			{
				gameCameraManager.SwitchToTacticalMapCamera();
				if (inputManager.CurrentControlScheme == ControlScheme.Console)
				{
					SingletonManager.Get<ConstructionModeInitialPane>().HeroesPanelIcon.StartAllModifiers(inOrOut: true);
				}
			}
			else if (inputManager.GetControlUp(Control.MapView))
			{
				gameCameraManager.SwitchToGameCamera();
			}
			if (inputManager.CurrentControlScheme == ControlScheme.Default)
			{
				// Up and down are exclusive in one frame, as are left and right, but one vertical
				// and one horizontal move can combine.
				if (inputManager.GetControl(Control.CameraUp))
				{
					gameCameraManager.MoveToward(Vector3.back);
				}
				else if (inputManager.GetControl(Control.CameraDown))
				{
					gameCameraManager.MoveToward(Vector3.forward);
				}
				if (inputManager.GetControl(Control.CameraLeft))
				{
					gameCameraManager.MoveToward(Vector3.right);
				}
				else if (inputManager.GetControl(Control.CameraRight))
				{
					gameCameraManager.MoveToward(Vector3.left);
				}
				if (inputManager.GetControlDown(Control.FocusCrystal) && !gameCameraManager.IsTacticalMapActive())
				{
					gameCameraManager.Focus(CrystalTfm.position);
				}
			}
			if (inputManager.CurrentControlScheme != ControlScheme.Console || selectableManager.CurrentCategory.Category != SelectionCategory.BuildMenu)
			{
				if (recruitedHeroCount >= 1 && !heroPanel.IsVisible && inputManager.GetControlDown(Control.SelectAllHeroes))
				{
					Hero.SelectAllHeroes();
				}
				else
				{
					// Only the first group control found pressed is handled, because of the break;
					// it either stores the current selection in that group or recalls it,
					// depending on the assignation mode held below.
					bool groupControlPressed = false;
					for (int i = 0; i < GameControlManager.HeroGroupCount; i++)
					{
						Control control = selectHeroControlByIndex[i];
						if (!inputManager.GetControlDown(control))
						{
							continue;
						}
						groupControlPressed = true;
						if (gameControlManager.HeroGroupAssignationMode)
						{
							gameControlManager.AssignHeroGroup(i);
						}
						else
						{
							SelectHeroGroup(i);
						}
						break;
					}
					if (!groupControlPressed && !heroPanel.IsVisible)
					{
						bool selectNextPressed = inputManager.GetControlDown(Control.SelectNextHero);
						bool selectPreviousPressed = inputManager.GetControlDown(Control.SelectPreviousHero);
						// With fewer than two recruited heroes, cycling is skipped, since it would
						// only reselect the same hero.
						if (recruitedHeroCount > 1 && (selectNextPressed || selectPreviousPressed))
						{
							// When nothing is selected, or the selected hero is not in the list,
							// IndexOf yields -1 and the walk starts from before the first hero.
							int currentIndex = -1;
							if (selectedHeroCount > 0)
							{
								currentIndex = Hero.LocalPlayerActiveRecruitedHeroes.IndexOf(Hero.SelectedHeroes[0]);
							}
							int targetIndex = currentIndex;
							targetIndex = ((!selectNextPressed) ? (targetIndex + 1) : (targetIndex - 1));
							// Adding the count before the modulo keeps the index non-negative,
							// e.g. 3 heroes with the first selected and Next pressed: 0 - 1 = -1,
							// (-1 + 3) % 3 = 2, the last hero.
							targetIndex = (targetIndex + recruitedHeroCount) % recruitedHeroCount;
							Hero.LocalPlayerActiveRecruitedHeroes[targetIndex].Select();
						}
					}
				}
			}
			if (selectedHeroCount == 1 && inputManager.GetControlDown(Control.StickCam))
			{
				gameCameraManager.StickTo(Hero.SelectedHeroes[0].transform);
			}
			if (selectedHeroCount == 1)
			{
				bool canActivateSkills = true;
				// On Console, an open hero panel takes the skill buttons, so skills are blocked
				// there.
				if (inputManager.CurrentControlScheme == ControlScheme.Console)
				{
					HeroPanel consoleHeroPanel = SingletonManager.Get<HeroPanel>();
					if (consoleHeroPanel != null && consoleHeroPanel.IsVisible)
					{
						canActivateSkills = false;
					}
				}
				if (canActivateSkills)
				{
					if (inputManager.GetControlDown(Control.ActiveSkill1))
					{
						Hero.SelectedHeroes[0].ActivateActiveSkill(0);
					}
					else if (inputManager.GetControlDown(Control.ActiveSkill2))
					{
						Hero.SelectedHeroes[0].ActivateActiveSkill(1);
					}
				}
			}
			if (selectedHeroCount == 1 && inputManager.GetControl(Control.FocusHero))
			{
				Hero.SelectedHeroes[0].Focus();
			}
			if (inputManager.CurrentControlScheme == ControlScheme.Default)
			{
				if (constructionPanel != null)
				{
					// Each cycle control passes a fixed slot number to
					// RotateCategoryModuleSelection; only one of these actions fires per frame.
					if (inputManager.GetControlDown(Control.CycleModulesForward))
					{
						constructionPanel.RotateCategoryModuleSelection(0);
					}
					else if (inputManager.GetControlDown(Control.CycleModulesBackward))
					{
						constructionPanel.RotateCategoryModuleSelection(1);
					}
					else if (inputManager.GetControlDown(Control.CycleModules1))
					{
						constructionPanel.RotateCategoryModuleSelection(2);
					}
					else if (inputManager.GetControlDown(Control.CycleModules2))
					{
						constructionPanel.RotateCategoryModuleSelection(3);
					}
					else if (inputManager.GetControlDown(Control.DestructionMode))
					{
						constructionPanel.ToggleModuleDestructionMode();
					}
				}
				if (inputManager.GetControlDown(Control.SharedInventory))
				{
					mainGameScreen.ToggleSharedInventoryPanel();
				}
				if (inputManager.GetControlDown(Control.Status))
				{
					gameControlManager.ToggleHeroStatsPanelDisplay();
				}
			}
			HeroPanel currentHeroPanel = SingletonManager.Get<HeroPanel>();
			bool heroPanelVisible = false;
			if (currentHeroPanel != null)
			{
				heroPanelVisible = currentHeroPanel.IsVisible;
			}
			// Heal and rest need a ship config that allows healing; on Console they are also
			// blocked while the hero panel is visible.
			if (selectedHeroCount > 0 && ShipConfig != null && !ShipConfig.ForbidHeal && (inputManager.CurrentControlScheme != ControlScheme.Console || !heroPanelVisible))
			{
				if (inputManager.GetControlDown(Control.Heal))
				{
					HeroListPanel heroListPanel = SingletonManager.Get<HeroListPanel>();
					for (int j = 0; j < selectedHeroCount; j++)
					{
						Hero.SelectedHeroes[j].Heal();
						// Each healed hero's item in the hero list plays its button modifiers as
						// feedback, with mouse-driven modifiers excluded.
						heroListPanel.GetHeroItem(Hero.SelectedHeroes[j]).OpenButton.StartAllModifiers(inOrOut: true, excludeMouse: true);
					}
				}
				if (inputManager.GetControlDown(Control.Bivouac))
				{
					for (int k = 0; k < selectedHeroCount; k++)
					{
						Hero.SelectedHeroes[k].Rest();
					}
				}
			}
		}
		CrystalLiftPanel crystalLiftPanel = SingletonManager.Get<CrystalLiftPanel>();
		// Room-power mode stays on only while the control is held; while the crystal lift panel is
		// visible neither press nor release is processed.
		if (crystalLiftPanel != null && !crystalLiftPanel.IsVisible)
		{
			if (inputManager.GetControlDown(Control.RoomPower))
			{
				gameControlManager.SetRoomPowerToggleMode(on: true);
			}
			else if (inputManager.GetControlUp(Control.RoomPower))
			{
				gameControlManager.SetRoomPowerToggleMode(on: false);
			}
		}
		if (inputManager.CurrentControlScheme == ControlScheme.Default)
		{
			// These three modes mirror the held state of their controls: on at press, off at
			// release.
			if (inputManager.GetControlDown(Control.ConstructionMultiBuild))
			{
				gameControlManager.MultipleModuleConstructionsMode = true;
			}
			else if (inputManager.GetControlUp(Control.ConstructionMultiBuild))
			{
				gameControlManager.MultipleModuleConstructionsMode = false;
			}
			if (inputManager.GetControlDown(Control.MultiHeroSelection))
			{
				gameControlManager.MultipleHeroSelectionMode = true;
			}
			else if (inputManager.GetControlUp(Control.MultiHeroSelection))
			{
				gameControlManager.MultipleHeroSelectionMode = false;
			}
			if (inputManager.GetControlDown(Control.HeroGroupAssignation))
			{
				gameControlManager.HeroGroupAssignationMode = true;
			}
			else if (inputManager.GetControlUp(Control.HeroGroupAssignation))
			{
				gameControlManager.HeroGroupAssignationMode = false;
			}
			if (inputManager.EdgeScrollingEnabled && !cameraDragSupport.IsDragging)
			{
				Vector2 gameMousePosition = gameCameraManager.GetGameMousePosition();
				ScreenResolution currentDisplayResolution = gameResolutionManager.GetCurrentDisplayResolution();
				// Edge scrolling compares the game mouse position to a border of
				// EdgeScrollingBordersWidth pixels on each screen side, e.g. width 1920 and border
				// 10 scrolls at x <= 10 or x >= 1910; it is suspended while the camera is being
				// dragged.
				if (gameMousePosition.x <= (float)inputManager.EdgeScrollingBordersWidth)
				{
					gameCameraManager.MoveToward(Vector3.right);
				}
				else if (gameMousePosition.x >= (float)(currentDisplayResolution.Width - inputManager.EdgeScrollingBordersWidth))
				{
					gameCameraManager.MoveToward(Vector3.left);
				}
				if (gameMousePosition.y <= (float)inputManager.EdgeScrollingBordersWidth)
				{
					gameCameraManager.MoveToward(Vector3.forward);
				}
				else if (gameMousePosition.y >= (float)(currentDisplayResolution.Height - inputManager.EdgeScrollingBordersWidth))
				{
					gameCameraManager.MoveToward(Vector3.back);
				}
			}
			// A negative wheel axis (scrolling down) switches to the tactical map, unless the
			// mouse is over UI.
			if (IsDisplayed && !AgeManager.IsMouseCovered && UnityEngine.Input.GetAxis("MouseWheel") < 0f)
			{
				gameCameraManager.SwitchToTacticalMapCamera();
			}
		}
	}

    /// <summary>
    /// Recalls a stored hero group by matching each stored config name against the recruited
    /// heroes, adding each match to the selection. The first stored name is also flagged through
    /// the second Select argument.
    /// </summary>
    private void SelectHeroGroup(int index)
	{
		if (gameControlManager.HeroGroups != null && index >= 0 && index < gameControlManager.HeroGroups.Length && gameControlManager.HeroGroups[index] != null)
		{
			StaticString[] heroGroup = gameControlManager.HeroGroups[index];
			for (int i = 0; i < heroGroup.Length; i++)
			{
				for (int j = 0; j < Hero.LocalPlayerActiveRecruitedHeroes.Count; j++)
				{
					if (Hero.LocalPlayerActiveRecruitedHeroes[j].Config.Name == heroGroup[i])
					{
						Hero.LocalPlayerActiveRecruitedHeroes[j].Select(addToGroup: true, i == 0);
						break;
					}
				}
			}
		}
		else if (index > 0 && index <= Hero.LocalPlayerActiveRecruitedHeroes.Count)
		{
			Hero.LocalPlayerActiveRecruitedHeroes[index - 1].Select(addToGroup: true);
		}
	}

    /// <summary>
    /// Validates that the item is still in a merchant's stock and charges for it when required. It
    /// returns false when the item is elsewhere or the local player cannot pay.
    /// </summary>
    public bool RequestBuyItem(InventoryItem item)
	{
		// An item found outside any merchant inventory is logged and removed from the inventory it
		// is in before failing.
		if (item.CurrentInventory == null || item.CurrentInventory.ParentSimMB == null || !(item.CurrentInventory.ParentSimMB is NPCMerchant))
		{
			Diagnostics.LogError("Dungeon.BuyItem: item is not in merchant inventory! ({0})", (item.CurrentInventory != null) ? item.CurrentInventory.Name.ToString() : "none");
			if (item.CurrentInventory != null)
			{
				item.CurrentInventory.RemoveItem(item);
			}
			return false;
		}
		FIDS currency = (item.CurrentInventory.ParentSimMB as NPCMerchant).CurrencyCfg.Currency;
		// Outside multiplayer, mustPay stays false and nothing is consumed here. In multiplayer
		// the item is paid for only when its currency is not split: Dust follows SplitDust, every
		// other currency follows SplitFIS.
		bool mustPay = false;
		if (gameNetManager.IsMultiplayerSession())
		{
			mustPay = ((!(currency == FIDS.Dust)) ? (!MultiplayerConfig.SplitFIS) : (!MultiplayerConfig.SplitDust));
		}
		if (mustPay && !Player.LocalPlayer.ConsumeFIDS(item.GetCostForCurrency(currency), currency))
		{
			Diagnostics.LogError("Dungeon.BuyItem: not enough resources!");
			return false;
		}
		return true;
	}

    /// <summary>
    /// Credits the sale to the local player by consuming a negative amount of the merchant
    /// currency. It returns false when the item may not be sold or the refund fails.
    /// </summary>
    public bool RequestSellItem(InventoryItem item, FIDS merchantCurrency)
	{
		// The location check applies only in multiplayer with a shared, non-split inventory: the
		// item must then be in the shared or backpack inventory.
		if (gameNetManager.IsMultiplayerSession() && !MultiplayerConfig.SplitInventory)
		{
			if (item.CurrentInventory == null || item.CurrentInventory.ParentSimMB == null || (item.CurrentInventory.Name != Inventory.SharedInventoryName && item.CurrentInventory.Name != Inventory.BackpackInventoryName))
			{
				Diagnostics.LogError("Dungeon.SellItem: item is not in general or backpack inventory! ({0})", (item.CurrentInventory != null) ? item.CurrentInventory.Name.ToString() : "none");
				return false;
			}
		}
		// Outside multiplayer the refund is always attempted; in multiplayer it is skipped when
		// the currency is split, using the same Dust/SplitDust and other/SplitFIS rule as buying.
		bool mustRefund = true;
		if (gameNetManager.IsMultiplayerSession())
		{
			if ((merchantCurrency == FIDS.Dust && MultiplayerConfig.SplitDust) || (merchantCurrency != FIDS.Dust && MultiplayerConfig.SplitFIS))
			{
				mustRefund = false;
			}
		}
		if (mustRefund && !Player.LocalPlayer.ConsumeFIDS(-item.GetSellingCostForCurrency(merchantCurrency), merchantCurrency))
		{
			Diagnostics.LogError("Dungeon.SellItem: couldn't refund item!");
			return false;
		}
		return true;
	}

    /// <summary>
    /// Request side of the move to the shared inventory. It only checks the item and broadcasts the
    /// do-call; the item itself does not move here.
    /// </summary>
    private void RPC_RequestMoveItemToSharedInventory(StaticString itemUniqueIDCategory, int itemUniqueID, ulong moverPlayerID)
	{
		InventoryItem item = InventoryItem.GetItem(itemUniqueIDCategory, itemUniqueID);
		if (item == null)
		{
			return;
		}
		// Under the Console scheme the backpack-location check is skipped, so the ownership check
		// alone decides.
		if (item.CurrentInventory != BackpackInventory && inputManager.CurrentControlScheme != ControlScheme.Console)
		{
			Diagnostics.LogError("Trying to move {0} item to shared inventories but it's not in backpack inventory ({1})!", item.Name, (item.CurrentInventory != null) ? item.CurrentInventory.Name.ToString() : "<NULL>");
		}
		else if (item.OwnerPlayerID != moverPlayerID)
		{
			Diagnostics.LogError("Trying to move {0} item from backpack inventories but it's owned by another player ({1})!", item.Name, item.OwnerPlayerID);
		}
		else
		{
			NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoMoveItemToSharedInventory, itemUniqueIDCategory, itemUniqueID, moverPlayerID);
		}
	}

	/// <summary>
	/// Runs on every peer after the broadcast and checks the item again, since its state may have
	/// changed since the request.
	/// </summary>
	private void RPC_DoMoveItemToSharedInventory(StaticString itemUniqueIDCategory, int itemUniqueID, ulong moverPlayerID)
	{
		InventoryItem item = InventoryItem.GetItem(itemUniqueIDCategory, itemUniqueID);
		if (item == null)
		{
			return;
		}
		if (item.CurrentInventory != BackpackInventory && inputManager.CurrentControlScheme != ControlScheme.Console)
		{
			Diagnostics.LogError("Trying to move {0} item to shared inventories but it's not in backpack inventory ({1})!", item.Name, (item.CurrentInventory != null) ? item.CurrentInventory.Name.ToString() : "<NULL>");
			return;
		}
		if (item.OwnerPlayerID != moverPlayerID)
		{
			Diagnostics.LogError("Trying to move {0} item from backpack inventories but it's owned by another player ({1})!", item.Name, item.OwnerPlayerID);
			return;
		}
		// The new owner is the local player ID of the peer running this call, set before the item
		// moves.
		item.OwnerPlayerID = gameNetManager.GetLocalPlayerID();
		item.MoveToInventory(SharedInventory);
	}

    /// <summary>
    /// Unlike the shared-inventory request, this request checks only the item's location, not who
    /// owns it.
    /// </summary>
    private void RPC_RequestMoveItemToBackpackInventory(StaticString itemUniqueIDCategory, int itemUniqueID, ulong moverPlayerID)
	{
		InventoryItem item = InventoryItem.GetItem(itemUniqueIDCategory, itemUniqueID);
		if (item == null)
		{
			return;
		}
		if (item.CurrentInventory != SharedInventory && inputManager.CurrentControlScheme != ControlScheme.Console)
		{
			Diagnostics.LogError("Trying to move {0} item to backpack inventories but it's not in shared inventory ({1})!", item.Name, (item.CurrentInventory != null) ? item.CurrentInventory.Name.ToString() : "<NULL>");
		}
		else
		{
			NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoMoveItemToBackpackInventory, itemUniqueIDCategory, itemUniqueID, moverPlayerID);
		}
	}

	private void RPC_DoMoveItemToBackpackInventory(StaticString itemUniqueIDCategory, int itemUniqueID, ulong moverPlayerID)
	{
		InventoryItem item = InventoryItem.GetItem(itemUniqueIDCategory, itemUniqueID);
		if (item == null)
		{
			return;
		}
		if (item.CurrentInventory != SharedInventory && inputManager.CurrentControlScheme != ControlScheme.Console)
		{
			Diagnostics.LogError("Trying to move {0} item to backpack inventories but it's not in shared inventory ({1})!", item.Name, (item.CurrentInventory != null) ? item.CurrentInventory.Name.ToString() : "<NULL>");
			return;
		}
		// The moving player becomes the item's owner before it enters the backpack.
		item.OwnerPlayerID = moverPlayerID;
		item.MoveToInventory(BackpackInventory);
	}

	/// <summary>
	/// An unknown item, or one already in no inventory, is ignored.
	/// </summary>
	private void RPC_DoRemoveItem(StaticString itemUniqueIDCategory, int itemUniqueID)
	{
		InventoryItem item = InventoryItem.GetItem(itemUniqueIDCategory, itemUniqueID);
		if (item != null && item.CurrentInventory != null)
		{
			item.CurrentInventory.RemoveItem(item);
		}
	}

    /// <summary>
    /// Early failures for an unstarted, hidden or finished level add no error. Clients get
    /// ForbiddenFromClients. A non-idle game phase or any activating module gives
    /// ForbiddenDuringEvent. Only the first failing rule is reported.
    /// </summary>
    public bool CanSaveDungeon(List<GuiError> guiErrors = null)
	{
		if (!IsStarted || !IsDisplayed)
		{
			return false;
		}
		if (IsLevelOver)
		{
			return false;
		}
		if (!gameNetManager.IsServerOrSinglePlayer())
		{
			GuiError.Add(guiErrors, ForbiddenFromClients);
			return false;
		}
		if (CurrentGamePhase != GamePhase.Idle || ActivatingModuleCount >= 1)
		{
			GuiError.Add(guiErrors, ForbiddenDuringEvent);
			return false;
		}
		return true;
	}

    public void SaveAndQuit()
	{
		if (!CanSaveDungeon(null))
		{
			Diagnostics.LogError("Dungeon.SaveAndQuit: cannot save game!");
			return;
		}
		// The key is generated once here and sent to all peers, so every peer saves under the same
		// key.
		string saveKey = GameSave.GenerateSaveKey();
		NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoSaveAndQuit, saveKey);
	}

    private void RPC_DoSaveAndQuit(string saveKey)
	{
		if (!gameNetManager.IsServerOrSinglePlayer())
		{
			// Clients are first shown a requester message about the save.
			requesterPanel.Display(AgeLocalizer.Instance.LocalizeString("%SaveAndQuit_ClientMessage"), null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle");
		}
		// A save failure is only logged, so the return to the main menu below still happens
		// whether or not saving succeeded.
		try
		{
			SaveGameData(saveKey);
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Exception raised while saving game: {0}\n{1}", ex.Message, ex.StackTrace);
		}
		Services.GetService<IGameControlService>().GoBackToMainMenu();
	}
}
