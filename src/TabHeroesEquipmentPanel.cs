/*
 * Equipment tab showing one pad per active recruited hero of the local player; it also drives
 * moving an item to a holder. Confirming an item registers and highlights every holder that can
 * take it, and unregisters the other registered selectables. RestoreNormalSelection undoes this
 * from the two lists those steps fill. Showing hooks hero-list changes and both dungeon
 * inventories' removals, so removing the confirmed item cancels the transfer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TabHeroesEquipmentPanel : TabBasePanel
{
	protected override void Awake()
	{
		base.Awake();
		this.gameControlService = Services.GetService<IGameControlService>();
		this.selectableManager = SingletonManager.Get<SelectableManager>(true);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// The dungeon is fetched on the first show, and its two item-removed handlers are hooked
		// then.
		if (this.dungeon == null)
		{
			this.dungeon = SingletonManager.Get<Dungeon>(true);
			this.dungeon.SharedInventory.OnItemRemoved += this.Inventory_OnItemRemoved;
			this.dungeon.BackpackInventory.OnItemRemoved += this.Inventory_OnItemRemoved;
		}
		Services.GetService<IGameEventService>().OnHeroListChanged += this.RefreshContent;
		yield return base.OnShow(parameters);
		this.gameControlService.SetSharedInventoryPanelDisplay(true);
		this.RefreshContent();
		this.RestoreNormalSelection(false);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.gameControlService.SetSharedInventoryPanelDisplay(false);
		this.unregisteredSelectables.Clear();
		this.statsTable.Visible = false;
		Services.GetService<IGameEventService>().OnHeroListChanged -= this.RefreshContent;
		if (this.dungeon == null)
		{
			this.dungeon = SingletonManager.Get<Dungeon>(true);
			this.dungeon.SharedInventory.OnItemRemoved -= this.Inventory_OnItemRemoved;
			this.dungeon.BackpackInventory.OnItemRemoved -= this.Inventory_OnItemRemoved;
		}
		yield return base.OnHide(instant);
		yield break;
	}

	/// <summary>
	/// Rebuilds only while visible. Pads from the previous build are unbound and forgotten.
	/// RefreshHeroStatItem then binds and records each new pad in heroEquipmentPanels, which
	/// OnItemSelected searches.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (base.IsVisible)
		{
			for (int i = 0; i < this.heroEquipmentPanels.Count; i++)
			{
				this.heroEquipmentPanels[i].Unbind();
			}
			this.heroEquipmentPanels.Clear();
			this.heroTable.ReserveChildren(Hero.LocalPlayerActiveRecruitedHeroes.Count, this.heroEquipementPanelPrefab, "HeroStatPadItem");
			this.heroTable.RefreshChildrenArray(Hero.LocalPlayerActiveRecruitedHeroes.ToArray(), new AgeTransform.RefreshTableItem<Hero>(this.RefreshHeroStatItem), true, false);
		}
	}

	private void RefreshHeroStatItem(AgeTransform tableItem, Hero hero, int index)
	{
		HeroEquipementPadPanel component = tableItem.GetComponent<HeroEquipementPadPanel>();
		this.heroEquipmentPanels.Add(component);
		// The hero is read back by index from the list the rows were built from. Every pad shares
		// this panel's comparison labels, value labels and tooltip dock.
		component.Bind(Hero.LocalPlayerActiveRecruitedHeroes[index], this.healthLevelUpLabel, this.healthRegenLevelUpLabel, this.defenseLevelUpLabel, this.moveSpeedLevelUpLabel, this.dpsLevelUpLabel, this.attackPowerLevelUpLabel, this.attackCooldownLevelUpLabel, this.witLevelUpLabel, this.tooltipDock, this.healthLabel, this.healthRegenLabel, this.defenseLabel, this.moveSpeedLabel, this.dpsLabel, this.attackPowerLabel, this.attackCooldownLabel, this.witLabel);
	}

	/// <summary>
	/// Transfer buttons show while the inventory list has a selected GUI item, select buttons
	/// otherwise, enabled only for a non-null item. With a hero and a confirmed item, the stats
	/// table opens on that hero's pad. If no pad matches, the table keeps its visibility. Otherwise
	/// it is hidden.
	/// </summary>
	public void OnItemSelected(InventoryItem item, Hero hero = null)
	{
		this.transferButtonsTable.Visible = (InventoryListPanel.SelectedGuiItem != null);
		this.selectButtonsTable.Visible = (InventoryListPanel.SelectedGuiItem == null);
		this.selectButtonsTable.Enable = (item != null);
		if (hero != null && this.currentItem != null)
		{
			for (int i = 0; i < this.heroEquipmentPanels.Count; i++)
			{
				if (this.heroEquipmentPanels[i].BoundHero == hero)
				{
					this.statsTable.Visible = true;
					this.heroEquipmentPanels[i].RefreshStatBonuses(this.currentItem);
					return;
				}
			}
			return;
		}
		this.statsTable.Visible = false;
	}

	public void OnItemConfirmed(GuiItem guiItem)
	{
		TabHeroesEquipmentPanel.OnItemConfirmed(guiItem, out this.currentGuiItem, out this.currentItem, this.unregisteredSelectables, this.registeredSelectables, this.inventoriesSelectable, this.selectionCategoryName);
	}

	/// <summary>
	/// Results come back through the out parameters and the two caller lists. Candidates are the
	/// selectables of the named category plus the inventory selectables. registeredSelectables is
	/// only appended to, so it must be cleared between confirms, as RestoreNormalSelection does.
	/// </summary>
	public static void OnItemConfirmed(GuiItem guiItem, out GuiItem currentGuiItem, out InventoryItem currentItem, List<Selectable> unregisteredSelectables, List<ItemHolderSelectable> registeredSelectables, InventorySelectable[] inventoriesSelectable, string selectionCategoryName)
	{
		currentGuiItem = guiItem;
		currentItem = guiItem.GetItem();
		unregisteredSelectables.Clear();
		SelectableManager selectableManager = SingletonManager.Get<SelectableManager>(true);
		// A new list, so adding the inventory selectables leaves the manager's category list
		// unchanged.
		List<Selectable> list = new List<Selectable>(selectableManager.SelectablesByCategoryName[selectionCategoryName]);
		list.AddRange(inventoriesSelectable);
		for (int i = 0; i < list.Count; i++)
		{
			ItemHolderSelectable itemHolderSelectable = list[i] as ItemHolderSelectable;
			if (itemHolderSelectable != null)
			{
				// A holder other than the item's own selectable that can take the item is
				// registered, highlighted and recorded, and skips the unregister step. Any other
				// holder loses its highlight.
				if (list[i] != guiItem.Selectable && itemHolderSelectable.CanHoldItem(currentItem))
				{
					itemHolderSelectable.Register();
					itemHolderSelectable.SetHighlight(true);
					registeredSelectables.Add(itemHolderSelectable);
					continue;
				}
				itemHolderSelectable.SetHighlight(false);
			}
			// Every non-target that is still registered is unregistered and remembered, so exactly
			// these can be registered again later.
			if (list[i].IsRegistered)
			{
				unregisteredSelectables.Add(list[i]);
				list[i].Unregister();
			}
		}
	}

	/// <summary>
	/// Returns the tab to browsing. It resets the buttons and stats table and unhighlights the last
	/// targets. It re-registers what the confirm unregistered, unregisters the inventory
	/// selectables, then empties both lists and clears the selection. With
	/// restorePreviousItemSelected, focus returns to the confirmed item before it is forgotten.
	/// </summary>
	public void RestoreNormalSelection(bool restorePreviousItemSelected = false)
	{
		this.transferButtonsTable.Visible = false;
		this.selectButtonsTable.Visible = true;
		this.selectButtonsTable.Enable = true;
		this.statsTable.Visible = false;
		for (int i = 0; i < this.unregisteredSelectables.Count; i++)
		{
			this.unregisteredSelectables[i].Register();
		}
		for (int j = 0; j < this.inventoriesSelectable.Length; j++)
		{
			this.inventoriesSelectable[j].Unregister();
		}
		for (int k = 0; k < this.registeredSelectables.Count; k++)
		{
			this.registeredSelectables[k].SetHighlight(false);
		}
		this.unregisteredSelectables.Clear();
		this.registeredSelectables.Clear();
		InventoryListPanel.SelectItemStatic(null);
		this.currentItem = null;
		if (restorePreviousItemSelected && this.currentGuiItem != null)
		{
			this.selectableManager.Select(this.currentGuiItem.Selectable, false);
		}
		this.currentGuiItem = null;
	}

	/// <summary>
	/// Removing the confirmed item from either dungeon inventory cancels the transfer; other
	/// removals are ignored.
	/// </summary>
	public void Inventory_OnItemRemoved(InventoryItem item)
	{
		if (item == this.currentItem)
		{
			this.RestoreNormalSelection(false);
		}
	}

	[SerializeField]
	private AgeTransform heroTable;

	[SerializeField]
	private Transform heroEquipementPanelPrefab;

	[SerializeField]
	private AgeTransform statsTable;

	[SerializeField]
	private AgeTransform selectButtonsTable;

	[SerializeField]
	private AgeTransform transferButtonsTable;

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
	private InventorySelectable[] inventoriesSelectable;

	[SerializeField]
	private AgeTransform tooltipDock;

	[SerializeField]
	private AgePrimitiveLabel healthLabel;

	[SerializeField]
	private AgePrimitiveLabel healthRegenLabel;

	[SerializeField]
	private AgePrimitiveLabel defenseLabel;

	[SerializeField]
	private AgePrimitiveLabel moveSpeedLabel;

	[SerializeField]
	private AgePrimitiveLabel dpsLabel;

	[SerializeField]
	private AgePrimitiveLabel attackPowerLabel;

	[SerializeField]
	private AgePrimitiveLabel attackCooldownLabel;

	[SerializeField]
	private AgePrimitiveLabel witLabel;

	private IGameControlService gameControlService;

	private SelectableManager selectableManager;

	/// <summary>
	/// Selectables that OnItemConfirmed unregistered and RestoreNormalSelection registers again.
	/// </summary>
	private List<Selectable> unregisteredSelectables = new List<Selectable>();

	private List<ItemHolderSelectable> registeredSelectables = new List<ItemHolderSelectable>();

	private InventoryItem currentItem;

	private GuiItem currentGuiItem;

	private Dungeon dungeon;

	private List<HeroEquipementPadPanel> heroEquipmentPanels = new List<HeroEquipementPadPanel>();

	/// <summary>
	/// Category key taken once from the enum name; it selects candidate holders from the selectable
	/// manager.
	/// </summary>
	private readonly string selectionCategoryName = SelectionCategory.HeroStatsPanel_Equipment.ToString();
}
