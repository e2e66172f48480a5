/*
 * Displays a hero's small portrait for the name given to Bind, which must be called before
 * RefreshContent.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor;
using UnityEngine;

public class HeroHighScorePortraitPanel : GuiPanel
{
    [SerializeField]
    private AgePrimitiveImage heroImage;

    private StaticString heroName;

    public void Bind(StaticString heroName)
    {
        this.heroName = heroName;
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        IGuiPanelHelper guiPanelHelper = Cyrotor.Unity.Framework.Services.GetService<IGuiService>().GuiPanelHelper;
        // The helper is fetched from the IGuiService on each refresh rather than cached.
        Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

        GuiElement heroGuiElement;
        Texture2D texture;
        // If either lookup fails, heroImage keeps its current image.
        if (guiPanelHelper.TryGetGuiElement(this.heroName, out heroGuiElement)
            && guiPanelHelper.TryGetTextureFromIcon(heroGuiElement, GuiPanel.IconSize.Small, out texture))
        {
            this.heroImage.Image = texture;
        }
    }
}
