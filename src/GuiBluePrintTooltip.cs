/*
 * Builds a blueprint tooltip as a vertical stack of title, effect list, description and build
 * cost. OnShow resets the panel height to its top margin. Each Refresh step then sets its
 * container's Y to the running height and adds that container's height plus VerticalSpacing, so
 * the four calls must keep this order. Effect lines come from the blueprint module's simulation
 * properties that differ from their base value and have a localized template. Each line is shown
 * by a pooled child item. The blueprint context is set on show and cleared on hide.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System; 

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuiBluePrintTooltip : GuiPanelFeature
{
  [SerializeField]
  private AgePrimitiveLabel titleLabel;
  [SerializeField]
  private AgeTransform titleContainer;
  [SerializeField]
  private AgeTransform effectsContainer;
  [SerializeField]
  private Transform effectPrefab;
  [SerializeField]
  private AgePrimitiveLabel descriptionLabel;
  [SerializeField]
  private AgeTransform descriptionContainer;
  [SerializeField]
  private AgePrimitiveLabel buildCostLabel;
  [SerializeField]
  private AgeTransform buildCostContainer;
  /// <summary>
  /// Decimal places used with Math.Round on each effect value before it goes into the text;
  /// Math.Round throws for values outside 0 to 15.
  /// </summary>
  [SerializeField]
  private int maxDecimals;
  private BluePrintConfig bluePrintContext;

  public override StaticString InternalName
  {
    get
    {
      return (StaticString) "BluePrint";
    }
    protected set
    {
    }
  }

  protected override IEnumerator OnShow(params object[] parameters)
  {
    // The context must be a BluePrintConfig; any other object makes the cast yield null, and
    // reading Name on the next line then throws.
    this.bluePrintContext = this.context as BluePrintConfig;
    GuiElement guiElement;
    // With no GuiElement registered under the blueprint name, the title shows a diagnostic text
    // and the tooltip hides itself without doing any layout.
    if (!this.GuiService.GuiPanelHelper.TryGetGuiElement(this.bluePrintContext.Name, out guiElement))
    {
      this.titleLabel.Text = "Missing GuiElement: " + (string) this.bluePrintContext.Name;
      this.Hide(true);
    }
    else
    {
      // Layout starts from the top margin and every Refresh call adds its block plus one
      // VerticalSpacing.
      this.AgeTransform.Height = this.AgeTransform.VerticalMargin;
      this.RefreshTitle(guiElement);
      this.RefreshEffectsList();
      this.RefreshDescription(guiElement);
      this.RefreshBuildCost();
      // The last block added one spacing too many, so it is taken off and the bottom margin is
      // added. Example with margin 10, spacing 5 and blocks of 20, 30, 40 and 15: 10 → 35 → 70 →
      // 115 → 135, then 130, then 140.
      this.AgeTransform.Height = this.AgeTransform.Height - this.AgeTransform.VerticalSpacing;
      this.AgeTransform.Height = this.AgeTransform.Height + this.AgeTransform.VerticalMargin;
      yield return base.OnShow(parameters);
    }
  }

  protected override IEnumerator OnHide(bool instant)
  {
    // The context is dropped on hide; the next OnShow reads it again from the current context.
    this.bluePrintContext = (BluePrintConfig) null;
    yield return base.OnHide(instant);
  }

  private List<string> GetEffectListFromSim()
  {
    List<string> effectStrs = new List<string>();
    SimulationObject moduleSimObj = this.bluePrintContext.GetModuleSimObj();
    for (int index = 0; index < moduleSimObj.Properties.Count; ++index)
    {
      SimulationProperty property = moduleSimObj.Properties[index];
      // Properties whose "%Module_Prop_" key localizes to null or empty are skipped, so only
      // properties with a template are listed.
      string key = AgeLocalizer.Instance.LocalizeStringDefaults("%Module_Prop_" + (string) property.Name, (string) null);
      if (!string.IsNullOrEmpty(key))
      {
        float propertyValue = property.Value;
        // Only properties whose value differs from their base value count as effects; the floats
        // are compared exactly.
        if ((double) propertyValue != (double) property.BaseValue)
        {
          // Properties whose name ends in "Percent" are scaled by 100 before display, so 0.25
          // appears as 25.
          if (property.Name.ToString().EndsWith("Percent"))
            propertyValue = GenericUtilities.RoundHalfAwayFromZero(100f * propertyValue);
          // The value is rounded to maxDecimals and replaces "$Value" in the template; 1.2345 with
          // maxDecimals 2 gives 1.23.
          float roundedValue = (float) Math.Round((double) propertyValue, this.maxDecimals);
          effectStrs.Add(key.Replace("$Value", roundedValue.ToString()));
        }
      }
    }
    // An optional extra key is parsed against the same simulation object and added as the last
    // effect line.
    if (!string.IsNullOrEmpty(this.bluePrintContext.AdditionalLocalizationKey))
      effectStrs.Add(AgeTooltip.ParseEffectString(this.bluePrintContext.AdditionalLocalizationKey, moduleSimObj));
    return effectStrs;
  }

  private void RefreshTitle(GuiElement guiElement)
  {
    this.titleLabel.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
    // The container sits at the running height, then the height grows by the container's height
    // plus spacing.
    this.titleContainer.Y = this.AgeTransform.Height;
    this.AgeTransform.Height = this.AgeTransform.Height + (this.titleContainer.Height + this.AgeTransform.VerticalSpacing);
  }

  private void RefreshEffectsList()
  {
    List<string> effectListFromSim = this.GetEffectListFromSim();
    // The container height is reset to zero because RefreshEffect uses it as the running Y offset
    // for each item.
    this.effectsContainer.Height = 0.0f;
    // One child is reserved per effect from effectPrefab; RefreshChildrenIList then calls
    // RefreshEffect for each string in list order.
    this.effectsContainer.ReserveChildren(effectListFromSim.Count, this.effectPrefab, "Effect");
    this.effectsContainer.RefreshChildrenIList<string>(effectListFromSim, new AgeTransform.RefreshTableItem<string>(this.RefreshEffect), true, false);
    // This follows the same pattern as the panel: remove the trailing spacing, then add the
    // margin. An empty list ends at margin minus spacing.
    this.effectsContainer.Height = this.effectsContainer.Height - this.effectsContainer.VerticalSpacing;
    this.effectsContainer.Height = this.effectsContainer.Height + this.effectsContainer.VerticalMargin;
    this.effectsContainer.Y = this.AgeTransform.Height;
    this.AgeTransform.Height = this.AgeTransform.Height + (this.effectsContainer.Height + this.AgeTransform.VerticalSpacing);
  }

  private void RefreshDescription(GuiElement guiElement)
  {
    this.descriptionLabel.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
    // The container height is taken from the label's height plus its top and bottom pixel margins.
    this.descriptionContainer.Height = this.descriptionLabel.AgeTransform.Height + this.descriptionLabel.AgeTransform.PixelMarginTop + this.descriptionLabel.AgeTransform.PixelMarginBottom;
    this.descriptionContainer.Y = this.AgeTransform.Height;
    this.AgeTransform.Height = this.AgeTransform.Height + (this.descriptionContainer.Height + this.AgeTransform.VerticalSpacing);
  }

  private void RefreshBuildCost()
  {
    float industryCost = this.bluePrintContext.GetModuleConfig().GetIndustryCost();
    // The industry cost replaces "$industryCost" in the localized title using the float's default
    // ToString, without rounding.
    this.buildCostLabel.Text = AgeLocalizer.Instance.LocalizeString("%BluePrintBuildCostTitle").Replace("$industryCost", industryCost.ToString());
    this.buildCostContainer.Y = this.AgeTransform.Height;
    this.AgeTransform.Height = this.AgeTransform.Height + (this.buildCostContainer.Height + this.AgeTransform.VerticalSpacing);
  }

  private void RefreshEffect(AgeTransform tableItem, string effectStr, int index)
  {
    // The item is sized to its text first. It is then placed at the container's current height,
    // which starts at zero, and the container grows by the item height plus spacing.
    tableItem.GetComponent<SkillEffectItem>().RefreshContent(effectStr);
    tableItem.Y = this.effectsContainer.Height;
    this.effectsContainer.Height = this.effectsContainer.Height + (tableItem.Height + this.effectsContainer.VerticalSpacing);
  }
}
