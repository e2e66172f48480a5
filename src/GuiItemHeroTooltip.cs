/*
 * Builds a hero item tooltip. It looks up the item's title and description through the GUI panel
 * helper and collects the item's simulation properties that carry modifiers. It fills a table with
 * one effect row per property, then sizes the panel from the name, description and table heights.
 * OnShow reads the item from the panel context, RefreshItemEffect is the per-row callback that
 * grows the table height as rows are bound, and OnHide clears the stored item.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiItemHeroTooltip : GuiPanelFeature
{
	public AgePrimitiveLabel ItemName;

	public AgePrimitiveLabel ItemDescription;

	public AgeTransform ItemEffectsTable;

	public Transform ItemEffectPrefab;

	public AgeTransform NameContainer;

	public AgeTransform DescriptionContainer;

    /// <summary>
    /// Item shown by the current OnShow; set to null in OnHide.
    /// </summary>
    private InventoryItem itemContext;

	public override StaticString InternalName { get { return "ItemHero"; } protected set { } }

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.itemContext = this.context as InventoryItem;

        IGuiPanelHelper helper = this.GuiService.GuiPanelHelper;
        GuiElement itemElement = null;
        this.DescriptionContainer.Height = 0;
        // Gift items share one GUI element looked up under a fixed key, while other items use
        // their config name. If the lookup fails, both labels keep whatever text they already had.
        if (helper.TryGetGuiElement(this.itemContext.IsGift ? "Gift" : this.itemContext.ItemConfig.Name.ToString(), out itemElement))
        {
            this.ItemName.Text = AgeLocalizer.Instance.LocalizeString(itemElement.Title);
            this.ItemDescription.Text = AgeLocalizer.Instance.LocalizeString(itemElement.Description);
        }

		List<SimulationProperty> list = new List<SimulationProperty>();
		// Gifts get no effect rows. For other items, cost, selling cost and attack range are
		// skipped, and a property is listed only if at least one modifier provider feeds it.
		if (!this.itemContext.IsGift)
		{
            for (int i = 0; i < this.itemContext.SimulationObject.Properties.Count; i++)
            {
                if (this.itemContext.SimulationObject.Properties.Data[i].Name == SimulationProperties.Cost)
                    continue;
                if (this.itemContext.SimulationObject.Properties.Data[i].Name == SimulationProperties.SellingCost)
                    continue;
                if (this.itemContext.SimulationObject.Properties.Data[i].Name == SimulationProperties.AttackRange)
                    continue;
                if (this.itemContext.SimulationObject.Properties.Data[i].ModifierProviders != null && this.itemContext.SimulationObject.Properties.Data[i].ModifierProviders.Count > 0)
                {
                    list.Add(this.itemContext.SimulationObject.Properties.Data[i]);
                }
            }
        }
        // The table height is reset before the refresh because RefreshItemEffect adds each bound
        // row's height plus the table's vertical spacing to it.
        this.ItemEffectsTable.Height = 0;
		this.ItemEffectsTable.ReserveChildren(list.Count, this.ItemEffectPrefab, "ItemEffect");
		this.ItemEffectsTable.RefreshChildrenIList<SimulationProperty>(list, new AgeTransform.RefreshTableItem<SimulationProperty>(this.RefreshItemEffect), true, false);
        if (!string.IsNullOrEmpty(this.ItemDescription.Text))
        {
            // The description is laid out first so that its label height is current when the
            // container height is derived from it.
            this.ItemDescription.ComputeText();
            this.DescriptionContainer.Height = this.ItemDescription.AgeTransform.Height + this.ItemDescription.AgeTransform.PixelMarginTop + this.ItemDescription.AgeTransform.PixelMarginBottom;
            // Each row added one trailing spacing, and one is taken off here. For example, name
            // 20, description 30, and two rows of 16 with spacing 4 give a table of 40 and a panel
            // of 20 + 30 + 40 - 4 = 86.
            this.AgeTransform.Height = this.NameContainer.Height + this.DescriptionContainer.Height + this.ItemEffectsTable.Height - this.ItemEffectsTable.VerticalSpacing;
            this.DescriptionContainer.Visible = true;
        }
        else
        {
            this.AgeTransform.Height = this.NameContainer.Height + this.ItemEffectsTable.Height;
            this.DescriptionContainer.Visible = false;
        }
        yield return base.OnShow(parameters);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.itemContext = null;
		yield return base.OnHide(instant);
		yield break;
	}

    private void RefreshItemEffect(AgeTransform tableItem, SimulationProperty property, int index)
    {
        GuiItemHeroEffectPanel component = tableItem.GetComponent<GuiItemHeroEffectPanel>();
        // Rows without the effect panel component are neither bound nor counted in the table
        // height.
        if (component != null)
        {
            component.Bind(property);
            component.RefreshContent();
            this.ItemEffectsTable.Height += tableItem.Height + this.ItemEffectsTable.VerticalSpacing;
        }
    }
}
