/*
 * Shows one hero skill as an icon, a level label and a tooltip. Bind stores the hero and skill.
 * RefreshContent then uses the skill's config to fill the icon from the GUI panel helper and to
 * set the tooltip and level label. Unbind clears the tooltip and both references. The tooltip is
 * fetched in Awake, so Unbind and RefreshContent rely on Awake having run first.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SkillItem : MonoBehaviour
{
	public void Bind(Hero hero, Skill skill)
	{
		this.hero = hero;
		this.skill = skill;
	}

	public virtual void Unbind()
	{
		this.tooltip.Content = string.Empty;
		this.tooltip.ClientData = null;
		this.hero = null;
		this.skill = null;
	}

	public virtual void RefreshContent()
	{
		if (this.skill != null)
		{
			IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
			GuiElement guiElement;
			guiPanelHelper.TryGetGuiElement(this.skill.Config.BaseName, out guiElement);
			if (guiElement != null)
			{
				Texture2D image;
				// The small icon fills the image and both normal states of an attached image
				// switch. The large icon, if found, fills its hover states.
				if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
				{
					this.icon.Image = image;
					if (this.icon.GetComponent<AgeModifierImageSwitch>())
					{
						this.icon.GetComponent<AgeModifierImageSwitch>().NormalImage = image;
						this.icon.GetComponent<AgeModifierImageSwitch>().OnImage = image;
						if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out image))
						{
							this.icon.GetComponent<AgeModifierImageSwitch>().HoverImage = image;
							this.icon.GetComponent<AgeModifierImageSwitch>().HoverOnImage = image;
						}
					}
				}
				this.tooltip.Content = guiElement.Description;
			}
			this.tooltip.Content = this.skill.Config.BaseName;
			this.tooltip.ClientData = this.skill;
			// A preview level above zero is always shown. Otherwise the configured level is shown
			// only when above 1, so a level-1 skill hides the label.
			if (this.skill.PreviewLevel > 0)
			{
				this.levelLabel.SetText(this.skill.PreviewLevel.ToString(), true);
				this.levelLabel.AgeTransform.Visible = true;
				return;
			}
			this.levelLabel.SetText(this.skill.Config.Level.ToString(), false);
			this.levelLabel.AgeTransform.Visible = (this.skill.Config.Level > 1);
		}
	}

	protected virtual void Awake()
	{
		this.tooltip = base.GetComponent<AgeTooltip>();
	}

	protected Hero hero;

	protected Skill skill;

	[SerializeField]
	private AgePrimitiveImage icon;

	[SerializeField]
	private GuiSkillLevelLabel levelLabel;

	private AgeTooltip tooltip;
}
