/*
 * Fills a title label and a value label for one dungeon statistic, using the GUI element named by
 * the statistic to choose both the title and how the value is formatted.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class DungeonStatisticsElement : MonoBehaviour
{
    public DungeonStatisticsElement()
    {
    }

    /// <summary>
    /// An empty description shows the value rounded half away from zero. A localized description
    /// that contains "$Value" has the rounded number put in its place. A raw description key
    /// starting with "FORMAT/TIME" shows the rounded seconds as hh:mm:ss, so 3725.4 gives 01:02:05;
    /// the days part is not shown, so 90000 gives 01:00:00. Any other description leaves the value
    /// label unchanged.
    /// </summary>
    public void SetContent(StaticString statName, float value)
    {
        IGuiService service = Services.GetService<IGuiService>();
        Diagnostics.Assert(service != null);
        IGuiPanelHelper guiPanelHelper = service.GuiPanelHelper;
        Diagnostics.Assert(guiPanelHelper != null);
        GuiElement guiElement = null;
        guiPanelHelper.TryGetGuiElement(statName, out guiElement);
        Diagnostics.Assert(guiElement != null);

        statisticsTitle.Text = guiElement.Title;
        if (string.IsNullOrEmpty(guiElement.Description))
        {
            statisticsValue.Text = GenericUtilities.RoundHalfAwayFromZeroToInt(value).ToString();
        }
        else
        {
            string value2 = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
            if (value2.Contains("$Value"))
            {
                statisticsValue.Text = value2.Replace("$Value", GenericUtilities.RoundHalfAwayFromZeroToInt(value).ToString());
            }
            else if (guiElement.Description.StartsWith("FORMAT/TIME"))
            {
                statisticsValue.Text = string.Format("{0:hh\\:mm\\:ss}", TimeSpan.FromSeconds((double)GenericUtilities.RoundHalfAwayFromZeroToInt(value)));
            }
        }
    }

    [SerializeField]
    private AgePrimitiveLabel statisticsTitle;

    [SerializeField]
    private AgePrimitiveLabel statisticsValue;
}
