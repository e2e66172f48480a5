/*
 * Drives the radial construction wheel: a row of category toggles and the options for the selected
 * category, laid out on an ellipse. OnLoad fixes four module categories; any category item whose
 * index is past that list is treated as destruction, which shows a single destruction option bound
 * to null. Selecting a category unselects the previous one, updates the label, the major/minor
 * flags and events on the game-control and event services, and rebuilds the options. While shown,
 * UpdateLoop reads dial and stick input each frame. checkedModuleNames records the modules the
 * player has selected, and it controls the "new" icons on both the options and the categories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ConstructionModeSelectionPane : GuiPanel
{
	public override void RefreshContent()
	{
		base.RefreshContent();
		// Category icons are refreshed before the options are rebuilt; both read
		// checkedModuleNames.
		this.RefreshNewIconInCategoryItems();
		this.RefreshAvailableModules();
	}

	protected override void Awake()
	{
		base.Awake();
		this.gameControlManager = Services.GetService<IGameControlService>();
		this.gameEventManager = Services.GetService<IGameEventService>();
		this.inputService = Services.GetService<IInputService>();
		this.selectableManager = SingletonManager.Get<SelectableManager>(true);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.doUpdate = false;
		// The handler is added again in OnShow, so repeated show and hide cycles do not stack
		// subscriptions.
		this.gameEventManager.OnDungeonFIDSChanged -= this.OnDungeonFIDSChanged;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		// -1 means no category is selected; UnselectCategoryByIndex does nothing in that state,
		// and OnShow replaces it with 0.
		this.currentCategoryIndex = -1;
		this.currentModuleIndex = -1;
		// The order defines the indices: 0 is MajorModule, which SelectCategoryByIndex treats as
		// the major category, 1 to 3 are minor, and any index from 4 on is destruction.
		this.moduleCategories = new List<ModuleCategory>();
		this.moduleCategories.Add(ModuleCategory.MajorModule);
		this.moduleCategories.Add(ModuleCategory.MinorModule_Support);
		this.moduleCategories.Add(ModuleCategory.MinorModule_Offense);
		this.moduleCategories.Add(ModuleCategory.MinorModule_Debuff);
		yield return base.OnLoad();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		SingletonManager.Get<StelePanel>(true).Hide(true);
		this.gameEventManager.OnDungeonFIDSChanged += this.OnDungeonFIDSChanged;
		// The last category is kept across hides, so only the first showing defaults to index 0.
		if (this.currentCategoryIndex < 0)
		{
			this.currentCategoryIndex = 0;
		}
		// This already rebuilds the options, and RefreshContent below rebuilds them once more
		// after the icons are updated.
		this.SelectCategoryByIndex(this.currentCategoryIndex);
		this.doUpdate = true;
		base.StartCoroutine(this.UpdateLoop());
		this.RefreshContent();
		this.selectionWheel.StartAllModifiers(true, false);
		yield break;
	}

	private int GetCurrentCategoryModuleCount()
	{
		return this.constructionOptionsContainer.ComputeVisibleChildren();
	}

	private void OnDungeonFIDSChanged()
	{
		this.RefreshContent();
	}

	private void OnModuleSelected(ConstructibleModuleItem selectedModulePanel)
	{
		// Linear search over the visible children; if the item is not found, currentModuleIndex
		// keeps its previous value.
		int currentCategoryModuleCount = this.GetCurrentCategoryModuleCount();
		for (int i = 0; i < currentCategoryModuleCount; i++)
		{
			if (this.constructionOptionsContainer.GetChildren()[i].GetComponent<ConstructibleModuleItem>() == selectedModulePanel)
			{
				this.currentModuleIndex = i;
				break;
			}
		}
		List<AgeTransform> children = this.constructionOptionsContainer.GetChildren();
		if (children.Count > 0 && this.currentModuleIndex >= 0)
		{
			AgeControlToggle moduleToggle = children[this.currentModuleIndex].GetComponent<AgeControlToggle>();
			// A List allows the same name to be added more than once; the Contains checks only
			// need one entry.
			this.checkedModuleNames.Add(moduleToggle.OnSwitchData);
			children[this.currentModuleIndex].GetComponent<ConstructibleModuleItem>().HideNewIcon();
			this.RefreshNewIconInCategoryItems();
		}
	}

	private void RefreshAvailableModules()
	{
		// Items are unbound before their objects are destroyed, so each one drops its blueprint
		// binding.
		this.UnbindConstructibleModuleItems();
		this.constructionOptionsContainer.DestroyAllChildren();
		if (this.currentCategoryIndex < this.moduleCategories.Count)
		{
			Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
			List<BluePrintConfig> categoryUnlockedBluePrints = dungeon.GetCategoryUnlockedBluePrints(this.moduleCategories[this.currentCategoryIndex]);
			this.totalItems = categoryUnlockedBluePrints.Count;
			// A single option sits at angle 0. Otherwise the first option starts one spread to the
			// left: with a spread of 30, three options sit at -30, 0 and 30 degrees.
			if (this.totalItems <= 1)
			{
				this.moduleInitialAngle = 0f;
			}
			else
			{
				this.moduleInitialAngle = -this.moduleAngleSpread;
			}
			this.constructionOptionsContainer.ReserveChildren(categoryUnlockedBluePrints.Count, this.constructionOptionPrefab, "Module");
			this.constructionOptionsContainer.RefreshChildrenIList<BluePrintConfig>(categoryUnlockedBluePrints, new AgeTransform.RefreshTableItem<BluePrintConfig>(this.SetupModuleItem), true, false);
		}
		else
		{
			// A single null entry makes SetupModuleItem build the destruction option instead of a
			// blueprint option.
			List<BluePrintConfig> destructionEntries = new List<BluePrintConfig>();
			destructionEntries.Add(null);
			this.moduleInitialAngle = 0f;
			this.constructionOptionsContainer.ReserveChildren(1, this.destructionOptionPrefab, "Module");
			this.constructionOptionsContainer.RefreshChildrenIList<BluePrintConfig>(destructionEntries, new AgeTransform.RefreshTableItem<BluePrintConfig>(this.SetupModuleItem), true, false);
		}
	}

	private void SetupModuleItem(AgeTransform tableItem, BluePrintConfig bpConfig, int index)
	{
		ConstructibleModuleItem moduleItem = tableItem.GetComponent<ConstructibleModuleItem>();
		moduleItem.Bind(bpConfig);
		// Removing the handler before adding it keeps a reused item from calling OnModuleSelected
		// twice.
		if (moduleItem.OnSelected != null)
		{
			moduleItem.OnSelected -= this.OnModuleSelected;
		}
		moduleItem.OnSelected += this.OnModuleSelected;
		if (bpConfig != null)
		{
			// The second argument is true, showing the new icon, when this blueprint's name has
			// not been recorded as selected.
			moduleItem.RefreshContent(base.GuiService.GuiPanelHelper, !this.checkedModuleNames.Contains(moduleItem.BPConfig.Name));
		}
		else
		{
			moduleItem.RefreshDestructionItem(base.GuiService.GuiPanelHelper);
		}
		// The angle is in degrees from the top of the ellipse. 0.017453292 is pi/180, which
		// converts 90 minus the angle to radians. An angle of 0 gives 90 degrees, cos 0 and sin 1,
		// which puts the option at the horizontal center, one vertical radius from the center. An
		// angle of 30 gives cos 0.5, which moves it right.
		float angle = this.moduleInitialAngle + (float)index * this.moduleAngleSpread;
		float angleRadians = 0.017453292f * (90f - angle);
		float centerX = this.constructionOptionsContainer.X + 0.5f * this.constructionOptionsContainer.Width;
		float centerY = this.constructionOptionsContainer.Y + 0.5f * this.constructionOptionsContainer.Height;
		float radiusX = this.constructionOptionsContainer.Width * 0.5f;
		float radiusY = this.constructionOptionsContainer.Height * 0.5f;
		// Subtracting half the item's size puts the item's center on the ellipse rather than its
		// corner.
		tableItem.X = centerX + radiusX * Mathf.Cos(angleRadians) - 0.5f * tableItem.Width;
		tableItem.Y = centerY - radiusY * Mathf.Sin(angleRadians) - 0.5f * tableItem.Height;
		AgeTooltip ageTooltip = tableItem.AgeTooltip;
		if (ageTooltip != null)
		{
			// Every option's tooltip is anchored below the same dock rather than beside its own
			// item.
			ageTooltip.Anchor = this.tooltipDock;
			ageTooltip.AnchorMode = AgeTooltipAnchorMode.DOWN_MIDDLE;
		}
	}

	private void RefreshNewIconInCategoryItems()
	{
		Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
		// i only advances for items within moduleCategories; items past that list always get the
		// icon hidden.
		int i = 0;
		foreach (ConstructionCategoryItem constructionCategoryItem in this.constructionCategoryItems)
		{
			if (this.moduleCategories == null)
			{
				Diagnostics.LogError("null module categories", new object[0]);
			}
			if (i < this.moduleCategories.Count)
			{
				List<BluePrintConfig> categoryUnlockedBluePrints = dungeon.GetCategoryUnlockedBluePrints(this.moduleCategories[i]);
				bool newIconVisible = false;
				foreach (BluePrintConfig bluePrintConfig in categoryUnlockedBluePrints)
				{
					// A category shows the new icon if any unlocked blueprint in it has not been
					// selected; an empty category shows none.
					if (!this.checkedModuleNames.Contains(bluePrintConfig.Name))
					{
						newIconVisible = true;
						break;
					}
				}
				constructionCategoryItem.GetComponent<ConstructionCategoryItem>().SetNewIcon(newIconVisible);
				i++;
			}
			else
			{
				constructionCategoryItem.GetComponent<ConstructionCategoryItem>().SetNewIcon(false);
			}
		}
	}

	public void SelectCategoryByIndex(int categoryIndex)
	{
		// The previous category is unselected first. This fires its unselected event and sets
		// currentCategoryIndex to -1 before the new index is stored.
		this.UnselectCategoryByIndex(this.currentCategoryIndex);
		this.currentCategoryIndex = categoryIndex;
		this.constructionCategoryItems[this.currentCategoryIndex].Toggle.State = true;
		GuiElement guiElement;
		string guiElementName;
		if (this.currentCategoryIndex < this.moduleCategories.Count)
		{
			guiElementName = this.moduleCategories[this.currentCategoryIndex].ToString();
		}
		else
		{
			guiElementName = "BluePrintCategoryDestruction";
		}
		// If no GuiElement matches the name, the label keeps its previous text.
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiElementName, out guiElement))
		{
			this.currentCategoryLabel.Text = guiElement.Title;
		}
		// Index 0 sets the major flag, indices below the category count set the minor flag, and
		// destruction clears both without firing an event.
		if (categoryIndex == 0)
		{
			this.gameControlManager.IsMajorModuleCategorySelected = true;
			this.gameControlManager.IsMinorModuleCategorySelected = false;
			this.gameEventManager.TriggerMajorModuleCategorySelectedEvent();
		}
		else if (categoryIndex < this.moduleCategories.Count)
		{
			this.gameControlManager.IsMajorModuleCategorySelected = false;
			this.gameControlManager.IsMinorModuleCategorySelected = true;
			this.gameEventManager.TriggerMinorModuleCategorySelectedEvent();
		}
		else
		{
			this.gameControlManager.IsMajorModuleCategorySelected = false;
			this.gameControlManager.IsMinorModuleCategorySelected = false;
		}
		this.RefreshAvailableModules();
	}

	private void UnbindConstructibleModuleItems()
	{
		List<ConstructibleModuleItem> children = this.constructionOptionsContainer.GetChildren<ConstructibleModuleItem>(true);
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Unbind();
		}
	}

	private void UnselectCategoryByIndex(int categoryIndex)
	{
		// The -1 check uses the field, while the event choice uses the argument. The only caller
		// passes the current index, and a destruction index fires no event.
		if (this.currentCategoryIndex != -1)
		{
			this.constructionCategoryItems[this.currentCategoryIndex].Toggle.State = false;
			this.currentCategoryIndex = -1;
			if (categoryIndex == 0)
			{
				this.gameEventManager.TriggerMajorModuleCategoryUnselectedEvent();
				this.gameControlManager.IsMajorModuleCategorySelected = false;
			}
			else if (categoryIndex < this.moduleCategories.Count)
			{
				this.gameEventManager.TriggerMinorModuleCategoryUnselectedEvent();
				this.gameControlManager.IsMinorModuleCategorySelected = false;
			}
		}
	}

	private IEnumerator UpdateLoop()
	{
		while (this.doUpdate)
		{
			// Left stick or Menu in BuildMenu returns to RoomForMove. When that branch does not
			// fire, the dial checks run in any selection category.
			if (this.selectableManager.CurrentCategory.Category == SelectionCategory.BuildMenu && (this.inputService.GetControlDown(Control.LeftAnalogStick) || this.inputService.GetControlDown(Control.Menu)) && !base.IsShowing && !base.IsHiding)
			{
				this.selectableManager.SetCategory(SelectionCategory.RoomForMove, -1, false);
			}
			else if (this.inputService.GetControlDown(Control.RDial))
			{
				// Wraps forward: with five category items, index 4 goes to 0.
				int nextCategoryIndex = (this.currentCategoryIndex + 1) % this.constructionCategoryItems.Length;
				this.SelectCategoryByIndex(nextCategoryIndex);
			}
			else if (this.inputService.GetControlDown(Control.LDial))
			{
				// Length is added before subtracting so that index 0 wraps to Length - 1, because
				// the C# % operator keeps a negative sign.
				int previousCategoryIndex = (this.currentCategoryIndex + this.constructionCategoryItems.Length - 1) % this.constructionCategoryItems.Length;
				this.SelectCategoryByIndex(previousCategoryIndex);
			}
			// At full deflection the indicator moves thumbRange pixels; the vertical offset uses
			// the negated Y axis value.
			this.thumbStickGroup.PixelOffsetLeft = this.thumbRange * this.inputService.GetAxisValue(InputAxis.RAxisX);
			this.thumbStickGroup.PixelOffsetTop = -this.thumbRange * this.inputService.GetAxisValue(InputAxis.RAxisY);
			this.vector.Set(this.thumbStickGroup.PixelOffsetLeft, this.thumbStickGroup.PixelOffsetTop);
			// The icon is fully opaque while the stick is off center and half transparent when the
			// stick is at rest.
			this.selectIcon.Alpha = ((this.vector.magnitude > 0f) ? 1f : 0.5f);
			yield return null;
		}
		yield break;
	}

	[SerializeField]
	private AgeTransform selectionWheel;

	[SerializeField]
	private ConstructionCategoryItem[] constructionCategoryItems;

	[SerializeField]
	private AgeTransform constructionOptionsContainer;

	[SerializeField]
	private AgePrimitiveLabel currentCategoryLabel;

	[SerializeField]
	private Transform constructionOptionPrefab;

	[SerializeField]
	private Transform destructionOptionPrefab;

	[SerializeField]
	private AgeTransform thumbStickGroup;

	[SerializeField]
	private AgeTransform selectIcon;

	[SerializeField]
	private AgeTransform tooltipDock;

	/// <summary>
	/// Degrees between neighbouring options on the wheel.
	/// </summary>
	[SerializeField]
	private float moduleAngleSpread = 30f;

	/// <summary>
	/// Pixel offset of the thumbstick indicator at full deflection.
	/// </summary>
	[SerializeField]
	private float thumbRange = 30f;

	private AgeTransform DestructionItem;

	private List<ModuleCategory> moduleCategories;

	private int currentCategoryIndex;

	private int currentModuleIndex;

	private bool doUpdate;

	private int totalItems;

	private float moduleInitialAngle;

	private IGameControlService gameControlManager;

	private IGameEventService gameEventManager;

	private IInputService inputService;

	private SelectableManager selectableManager;

	/// <summary>
	/// Names recorded by OnModuleSelected; the list lasts for the panel's lifetime, across shows
	/// and hides.
	/// </summary>
	private List<string> checkedModuleNames = new List<string>();

	/// <summary>
	/// Holds the indicator offset so its length can be tested each frame.
	/// </summary>
	private Vector2 vector = default(Vector2);
}
