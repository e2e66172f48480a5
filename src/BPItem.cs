/*
 * Shows one blueprint entry in the interface. Bind stores a BluePrintConfig. RefreshContent reads
 * that config to fill the category and module icons, the module title, a level label and every
 * tooltip. Unbind blanks those tooltips and drops the config. RefreshContent dereferences the
 * bound config throughout, so Bind has to come before it.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class BPItem : MonoBehaviour
{
    /// <summary>
    /// Set by Bind and cleared by Unbind, so it is null outside those calls.
    /// </summary>
    protected BluePrintConfig bpConfig;

    [SerializeField]
    private AgePrimitiveImage categoryImg;
    [SerializeField]
    private AgePrimitiveImage moduleImg;
    [SerializeField]
    private AgePrimitiveLabel moduleNameLabel;
    [SerializeField]
    private AgePrimitiveLabel levelLabel;
    [SerializeField]
    private AgeTooltip[] tooltips;

    public void Bind(BluePrintConfig bpConfig)
    {
        this.bpConfig = bpConfig;
    }

    public virtual void Unbind()
    {
        foreach (AgeTooltip tooltip in tooltips)
        {
            tooltip.Content = string.Empty;
            tooltip.ClientData = null;
        }

        this.bpConfig = null;
    }

    public virtual void RefreshContent()
    {
        GuiElement guiElement;
        Texture2D texture;
        IGuiPanelHelper service = Services.GetService<IGuiService>().GuiPanelHelper;
        // The category icon is looked up by the category's string form. When any lookup fails, an
        // error is logged and the image shown before stays in place.
        if (service.TryGetGuiElement(this.bpConfig.ModuleCategory.ToString(), out guiElement))
        {
            if (service.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
                this.categoryImg.Image = texture;
            else
                Diagnostics.LogError("Unable to find small icon for \"" + this.bpConfig.ModuleCategory + "\"");
        }
        else
            Diagnostics.LogError("Unable to find GUI element for \"" + this.bpConfig.ModuleCategory + "\"");
        if (service.TryGetGuiElement(this.bpConfig.Name, out guiElement))
        {
            this.moduleNameLabel.Text = guiElement.Title;
            if (service.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
                this.moduleImg.Image = texture;
            else
                Diagnostics.LogError("Unable to find small icon for \"" + this.bpConfig.Name + "\"");
        }
        else
            Diagnostics.LogError("Unable to find GUI element for \"" + this.bpConfig.Name + "\"");
        // Level 1 is labelled as new. Otherwise the label compares this config with the blueprint
        // currently unlocked for the same category and module. For example, with the unlocked
        // blueprint at level 2 and this config at level 3, $level1 becomes 2 and $level2 becomes
        // 3.
        if (this.bpConfig.ModuleLevel == 1)
        {
            this.levelLabel.Text = AgeLocalizer.Instance.LocalizeString("%BluePrintLevelNew");
        }
        else
        {
            BluePrintConfig unlockedBluePrint = SingletonManager.Get<Dungeon>().GetModuleUnlockedBluePrint(this.bpConfig.ModuleCategory, this.bpConfig.ModuleName);
            this.levelLabel.Text = AgeLocalizer.Instance.LocalizeString("%BluePrintLevelUp").Replace("$level1", unlockedBluePrint.ModuleLevel.ToString()).Replace("$level2", this.bpConfig.ModuleLevel.ToString());
        }

        // Each tooltip gets the blueprint name as its content and the config itself as client
        // data, and Unbind resets both.
        foreach (AgeTooltip tooltip in tooltips)
        {
            tooltip.Content = this.bpConfig.Name;
            tooltip.ClientData = this.bpConfig;
        }
    }
}
