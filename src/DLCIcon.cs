/*
 * Sets up the icon for one DLC. It looks up the GUI element named after the DLC, uses it to fill
 * the tooltip with the localized description and the image with the small icon, and tints the
 * image with unavailableColor when the DLC is not available.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class DLCIcon : MonoBehaviour
{
    public DLCIcon()
    {
    }

    /// <summary>
    /// If no GUI element matches, the tooltip and image keep their current content, but the
    /// availability tint is still applied.
    /// </summary>
    public void Init(DLC dlc)
    {
        IGuiService service = Services.GetService<IGuiService>();
        GuiElement guiElement;
        if (service.GuiPanelHelper.TryGetGuiElement(dlc.Name, out guiElement))
        {
            tooltip.Content = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
            Texture2D texture2D;
            if (service.GuiPanelHelper.TryGetTextureFromIcon(guiElement, global::GuiPanel.IconSize.Small, out texture2D))
            {
                img.Image = texture2D;
            }
        }

        if (dlc.IsAvailable()) {
            return;
        }
        
        img.TintColor = unavailableColor;
    }

    [SerializeField]
    private AgeTooltip tooltip;

    [SerializeField]
    private AgePrimitiveImage img;

    [SerializeField]
    private Color unavailableColor;
}
