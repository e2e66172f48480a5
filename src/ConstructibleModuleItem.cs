/*
 * A selectable entry in a construction list that shows one blueprint: title, description, small
 * icon, industry cost and a "new" marker, plus a tooltip that carries the blueprint. Bind must
 * come before RefreshContent or RefreshCost because both read the bound config. Unbind clears the
 * config and detaches it from the tooltip. RefreshDestructionItem reuses the same item as the
 * destruction entry, drawn from a fixed GUI element. A click calls Select, which hands the item to
 * the OnSelected delegate.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ConstructibleModuleItem : MonoBehaviour
{
    /// <summary>
    /// Receives the item that was selected, so one handler can serve many items.
    /// </summary>
    public delegate void OnSelectedHandler(ConstructibleModuleItem panel);

    // Events
    public ConstructibleModuleItem.OnSelectedHandler OnSelected;

    // Fields
    [SerializeField]
    private AgeControlToggle toggle;

    [SerializeField]
    private AgePrimitiveImage icon;

    [SerializeField]
    private AgePrimitiveLabel okCostLabel;

    [SerializeField]
    private AgePrimitiveLabel koCostLabel;

    [SerializeField]
    private AgePrimitiveLabel title;

    [SerializeField]
    private AgePrimitiveLabel description;

    [SerializeField]
    private AgeTransform newIcon;

    private BluePrintConfig bpConfig;
    /// <summary>
    /// Taken from the same GameObject in Awake; it may be null, so each use checks it.
    /// </summary>
    private AgeTooltip tooltip;

    public BluePrintConfig BPConfig 
    {
        get
        {
            return this.bpConfig;
        }
    }

    public void Bind(BluePrintConfig bpConfig)
    {
        this.bpConfig = bpConfig;
    }

    /// <summary>
    /// Clears the tooltip's ClientData as well, so the tooltip no longer holds the unbound
    /// blueprint.
    /// </summary>
    public void Unbind()
    {
        this.bpConfig = null;
        if (this.tooltip != null)
        {
            this.tooltip.ClientData = null;
        }
    }

    /// <summary>
    /// Both labels get the same text, and only visibility tells the player whether they can afford
    /// the blueprint. Example: cost 30 with an industry stock of 25 shows koCostLabel; a stock of
    /// 30 or more shows okCostLabel.
    /// </summary>
    public void RefreshCost()
    {
        if (this.okCostLabel != null && this.koCostLabel != null)
        {
            float cost = this.bpConfig.GetModuleConfig().GetIndustryCost();
            this.okCostLabel.Text = cost.ToString() + "#REVERT# \\7701\\";                        
            
            this.koCostLabel.Text = cost.ToString() + "#REVERT# \\7701\\";
            if (Player.LocalPlayer.IndustryStock < cost)
            {
                this.okCostLabel.AgeTransform.Visible = false;
                this.koCostLabel.AgeTransform.Visible = true;
            }
            else
            {
                this.okCostLabel.AgeTransform.Visible = true;
                this.koCostLabel.AgeTransform.Visible = false;
            }
        }
    }

    /// <summary>
    /// Resets the toggle to off and tags it with the blueprint name. It then refreshes cost and
    /// "new" marker and fills title, description and icon from the GUI element named after the
    /// blueprint. A missing element or icon is logged, and the previous text and image stay.
    /// </summary>
    public void RefreshContent(IGuiPanelHelper helper, bool isNew)
    {
        if (this.toggle != null)
        {
            this.toggle.State = false;
            this.toggle.OnSwitchData = this.bpConfig.Name;
        }

        this.RefreshCost();

        if (this.newIcon != null)
        {
            this.newIcon.Visible = isNew;
        }

        GuiElement guiElement;
        if (helper.TryGetGuiElement(this.bpConfig.Name, out guiElement))
        {
            if (this.title != null)
            {
                this.title.Text = guiElement.Title;
            }

            if (this.description != null)
            {
                this.description.Text = guiElement.Description;
            }

            if (this.icon != null)
            {
                Texture2D texture;
                if (helper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
                {
                    this.icon.Image = texture;
                }
                else
                {
                    Diagnostics.LogError("Unable to find small icon for \"" + this.bpConfig.Name + "\"");
                }
            }
        }
        else
        {
            Diagnostics.LogError("Unable to find GUI element for \"" + this.bpConfig.Name + "\"");
        }

        // Tooltips of class "BluePrint" get the blueprint both as content name and as client data.
        if (this.tooltip != null)
        {
            this.tooltip.Class = "BluePrint";
            this.tooltip.Content = this.bpConfig.Name;
            this.tooltip.ClientData = this.bpConfig;
        }
    }
    
    /// <summary>
    /// Draws the destruction entry: cost labels and "new" marker are hidden, and icon and tooltip
    /// come from the "DestructionItem" GUI element. If that element is missing, the icon and
    /// tooltip are left unchanged.
    /// </summary>
    public void RefreshDestructionItem(IGuiPanelHelper helper)
    {
        this.koCostLabel.AgeTransform.Visible = false;
        this.okCostLabel.AgeTransform.Visible = false;
        this.newIcon.Visible = false;

        GuiElement guiElement;
        if (helper.TryGetGuiElement("DestructionItem", out guiElement))
        {
            if (this.icon != null)
            {
                Texture2D texture;
                if (helper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
                {
                    this.icon.Image = texture;
                }
                else
                {
                    Diagnostics.LogError("Unable to find small icon for \"" + this.bpConfig.Name + "\"");
                }
            }

            if (this.tooltip != null)
            {
                // An empty class with the element's description as content gives a plain-text
                // tooltip instead of a blueprint tooltip.
                this.tooltip.Class = string.Empty;
                this.tooltip.Content = guiElement.Description;
            }
        }
    }

    public void HideNewIcon()
    {
        if (this.newIcon != null)
        {
            this.newIcon.Visible = false;
        }
    }

    /// <summary>
    /// Does nothing when no handler has been assigned to OnSelected.
    /// </summary>
    public void Select()
    {
        if (this.OnSelected != null)
        {
            this.OnSelected(this);
        }
    }

    protected void Awake()
    {
        this.tooltip = this.GetComponent<AgeTooltip>();
    }

    // Messages
    private void OnClick()
    {
        this.Select();
    }
}
