/*
 * Shows one effect string. Bind stores it, and RefreshContent sets the height to line height times
 * line count plus top margin, for example 18 × 3 + 4 = 58.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SkillEffectPanel : GuiPanel
{
  [SerializeField]
  private AgePrimitiveLabel label;
  private string effectStr;

  public void Bind(string effectStr)
  {
    this.effectStr = effectStr;
  }

  public override void RefreshContent()
  {
    base.RefreshContent();
    this.label.Text = this.effectStr;
    this.label.ComputeText();
    this.AgeTransform.Height =(float) this.label.Font.LineHeight * (float) this.label.TextLines.Count + this.label.AgeTransform.PixelMarginTop;
  }
}
