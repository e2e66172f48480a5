using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor;
using UnityEngine;
using System.Collections;

public class HeroBiographyPanel : GuiPanel
{
    [SerializeField]
    private AgeTransform parentContainer;

    [SerializeField]
    private AgePrimitiveLabel heroBiographyLabel;

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        StaticString heroName = StaticString.Empty;
        if (parameters.Length > 0 && parameters[0] is StaticString)
        {
            heroName = parameters[0] as StaticString;
        }

        AgeTransform competitorSlotTransform = null;
        if (parameters.Length > 1 && parameters[1] is AgeTransform)
        {
            competitorSlotTransform = parameters[1] as AgeTransform;
        }

        // Reset the bio size
        heroBiographyLabel.AgeTransform.Height = 0.0f;

        if (heroName != StaticString.Empty)
        {
            GuiElement guiElement;
            if (false == base.GuiService.GuiPanelHelper.TryGetGuiElement(heroName, out guiElement))
            {
                heroBiographyLabel.ForceText(string.Format("Missing GuiElement: {0}", heroName));
            }
            else
            {
                heroBiographyLabel.ForceText(AgeLocalizer.Instance.LocalizeString(guiElement.Description));
            }
        }

        // Set the panel height based on the label height + the margins
        AgeTransform labelTransform = heroBiographyLabel.AgeTransform;
        this.AgeTransform.Height = labelTransform.Height + labelTransform.PixelMarginTop + labelTransform.PixelMarginBottom;

        // Optimize to fit the tab
        if (competitorSlotTransform != null)
        {
            // Try to bind the panel Top with the Tab in order to support multiple tab display scenario
            this.AgeTransform.Y = competitorSlotTransform.Y;

            // Check if the panel is going to overlap with the backdrop, if so we need to adjust
            float panelBottom = this.AgeTransform.Y + this.AgeTransform.Height;
            if (panelBottom > this.parentContainer.Height)
            {
                this.AgeTransform.Y -= (panelBottom - this.parentContainer.Height);
            }
        }
    }
}
