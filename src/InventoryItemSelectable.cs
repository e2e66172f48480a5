/*
 * Gamepad handling for one item cell in an inventory list. Confirm picks the cell's item and
 * passes it to whichever is visible, the heroes equipment panel or the merchant panel. Select and
 * unselect report the item, or nulls, to that same panel. Hiding the cell while it is the current
 * category's selection hides the controller prompt text on both the shared and the backpack
 * inventory panels.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class InventoryItemSelectable : AGERowSelectable
{
	private InventoryPanel sharedInventoryPanel;

	private InventoryPanel backpackInventoryPanel;

	private SelectableManager selectableManager;

	private TabHeroesEquipmentPanel heroesEquipmentPadPanel;

	private MerchantPadPanel merchantPadPanel;

	private AGESelectable _parentAGESelectable;

	public InventoryGuiItem InventoryGuiItem { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		this.InventoryGuiItem = base.GetComponent<InventoryGuiItem>();
		this.sharedInventoryPanel = SingletonManager.Get<InventoryPanel>(true);
		// The backpack panel is taken from the shared panel, so the shared panel must exist first.
		this.backpackInventoryPanel = this.sharedInventoryPanel.SubInventoryPanel;
		this.selectableManager = SingletonManager.Get<SelectableManager>(true);
		this.heroesEquipmentPadPanel = SingletonManager.Get<TabHeroesEquipmentPanel>(false);
		this.merchantPadPanel = (SingletonManager.Get<MainGameScreen>(true).MerchantPanel as MerchantPadPanel);
	}

	public override void Confirm(Control confirmedControl)
	{
		// Empty cells ignore confirm. The base confirm is never called here, so no simulated click
		// happens even for filled cells.
		if (this.InventoryGuiItem != null && this.InventoryGuiItem.CurrentItem != null)
		{
			this.InventoryGuiItem.SelectItem();
			if (this.heroesEquipmentPadPanel.IsVisible)
			{
				this.heroesEquipmentPadPanel.OnItemConfirmed(this.InventoryGuiItem);
			}
			else if (this.merchantPadPanel.IsVisible)
			{
				this.merchantPadPanel.OnItemConfirmed(this.InventoryGuiItem);
			}
		}
	}

	public override void OnSelect(bool silent = false)
	{
		base.OnSelect(silent);
		// An empty cell reports nothing when selected, yet unselecting always clears the visible
		// panel.
		if (this.InventoryGuiItem != null && this.InventoryGuiItem.CurrentItem != null)
		{
			if (this.heroesEquipmentPadPanel.IsVisible)
			{
				this.heroesEquipmentPadPanel.OnItemSelected(this.InventoryGuiItem.CurrentItem, null);
			}
			else if (this.merchantPadPanel.IsVisible)
			{
				this.merchantPadPanel.OnItemSelected(this.InventoryGuiItem.CurrentItem, null);
			}
		}
	}

	public override void OnUnselect()
	{
		base.OnUnselect();
		if (this.heroesEquipmentPadPanel.IsVisible)
		{
			this.heroesEquipmentPadPanel.OnItemSelected(null, null);
		}
		else if (this.merchantPadPanel.IsVisible)
		{
			this.merchantPadPanel.OnItemSelected(null, null);
		}
	}

	public override void SetDisplay(bool display)
	{
		base.SetDisplay(display);
		// The prompt is hidden only when this cell is the current selection, so hiding other cells
		// leaves it alone.
		if (!display && this.selectableManager.GetCurrentCategorySelectedElement() == this)
		{
			this.HideInputText();
		}
	}

	private void HideInputText()
	{
		this.backpackInventoryPanel.XboxInputText.Visible = false;
		this.sharedInventoryPanel.XboxInputText.Visible = false;
	}
}
