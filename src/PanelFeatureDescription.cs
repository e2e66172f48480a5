/*
 * Shows a single description text and sizes the panel to it. Text that fits on one line shrinks
 * the panel to the text width, while longer text keeps the width captured in Awake.
 */
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class PanelFeatureDescription : GuiPanelFeature
{
	public AgePrimitiveLabel Description;

	public override Cyrotor.StaticString InternalName
	{
		get
		{
			return "Description";
		}
		protected set
		{
		}
	}

	/// <summary>
	/// Panel width captured in Awake, used on every show as the wrapping width and the upper bound
	/// on panel width.
	/// </summary>
	public float DefaultWidth { get; set; }

	protected override void Awake()
	{
		base.Awake();
		this.DefaultWidth = base.AgeTransform.Width;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// The label height is reset and its width set to the default width minus its horizontal
		// margins, so the new text wraps against that width.
		this.Description.AgeTransform.Height = 0f;
		this.Description.AgeTransform.Width = this.DefaultWidth - this.Description.AgeTransform.PixelMarginLeft - this.Description.AgeTransform.PixelMarginRight;
		// Sources are tried in order: a content string starting with % is localized directly, then
		// a description provider context, then a GUI entity's Gui, then a GUI element looked up by
		// content. If none apply, the content itself is localized.
		if (this.content.StartsWith("%"))
		{
			this.Description.ForceText(AgeLocalizer.Instance.LocalizeString(this.content));
		}
		else if (this.context is IDescriptionFeatureProvider)
		{
			this.Description.ForceText(AgeLocalizer.Instance.LocalizeString((this.context as IDescriptionFeatureProvider).Description));
		}
		else
		{
			IGuiEntity guiEntity = this.context as IGuiEntity;
			if (this.context != null && guiEntity != null && guiEntity.Gui != null)
			{
				this.Description.ForceText(AgeLocalizer.Instance.LocalizeString(guiEntity.Gui.Description));
			}
			else
			{
				GuiElement element;
				if (this.GuiService.GuiPanelHelper.TryGetGuiElement(this.content, out element))
				{
					this.Description.ForceText(AgeLocalizer.Instance.LocalizeString(element.Description));
				}
				else
				{
					this.Description.ForceText(AgeLocalizer.Instance.LocalizeString(this.content));
				}
			}
		}
		// With empty text the panel keeps its previous size. For a single line, the width is the
		// measured text width plus the left and right margins.
		if (!string.IsNullOrEmpty(this.Description.Text))
		{
			base.AgeTransform.Height = this.Description.AgeTransform.Height + this.Description.AgeTransform.PixelMarginTop + this.Description.AgeTransform.PixelMarginBottom;
			if (this.Description.TextLines.Count == 1)
			{
				base.AgeTransform.Width = this.Description.Font.ComputeTextWidth(this.Description.TextLines[0], false, false) + this.Description.AgeTransform.PixelMarginLeft + this.Description.AgeTransform.PixelMarginRight;
			}
			else
			{
				base.AgeTransform.Width = this.DefaultWidth;
			}
		}
        yield return base.OnShow(parameters);
		yield break;
	}
}
