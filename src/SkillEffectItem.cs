/*
 * Sizes a list item to its text: the label height is zeroed, the text forced in, and the item
 * height set to the label height plus its top and bottom pixel margins.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SkillEffectItem : MonoBehaviour
{
  [SerializeField]
  private AgePrimitiveLabel label;

  public void RefreshContent(string effectStr)
  {
    this.label.AgeTransform.Height = 0.0f;
    this.label.ForceText(effectStr);
    this.GetComponent<AgeTransform>().Height = this.label.AgeTransform.Height + this.label.AgeTransform.PixelMarginTop + this.label.AgeTransform.PixelMarginBottom;
  }
}
