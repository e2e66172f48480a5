/*
 * Adds or removes a fixed set of size, margin and visibility changes on the sibling AgeTransform.
 * It tracks whether they are in place, so a call that would not change that state does nothing.
 * Subclasses decide when by calling SetModifierApplication, and offsets grow by half on the
 * high-definition UI.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public abstract class AgeTransformModifier : MonoBehaviour
{
    /// <summary>
    /// When set, applying forces Visible to visible, and removing forces it to the opposite value.
    /// </summary>
    [SerializeField]
    public bool setVisibility;

    [SerializeField]
    public bool visible;

    [SerializeField]
    public float widthOffset;

    [SerializeField]
    public float heightOffset;

    [SerializeField]
    public float leftMarginOffset;

    [SerializeField]
    public float rightMarginOffset;

    [SerializeField]
    public float topMarginOffset;

    [SerializeField]
    public float bottomMarginOffset;

    /// <summary>
    /// True while the offsets are added in; SetModifierApplication reads it to skip calls that
    /// match the current state.
    /// </summary>
    protected bool isApplied;

    protected void SetModifierApplication(bool apply)
    {
        const float APPLY_SIGN = -1f;
        // Set to +1 when applying and -1 when removing, so the same offsets are added or
        // subtracted; a matching state returns before anything changes.
        float applyFactor = 0f;
        if (isApplied && !apply)
        {
            applyFactor = APPLY_SIGN;
        }
        else if (!isApplied && apply)
        {
            applyFactor = 1f;
        }
        else
        {
            return;
        }

        // apply or remove modifications
        IGuiSettingsService guiSettingsService = Services.GetService<IGuiSettingsService>();
        // Example: widthOffset 20 on the high-definition UI adds 30 on apply and subtracts 30 on
        // remove, as long as the setting is the same both times.
        float ratioFactor = guiSettingsService.HighDefinitionUI ? 1.5f : 1f;
        var ageTransform = GetComponent<AgeTransform>();
        if (setVisibility)
        {
            ageTransform.Visible = applyFactor > 0f ? visible : !visible;
        }
        ageTransform.Width += widthOffset * ratioFactor * applyFactor;
        ageTransform.Height += heightOffset * ratioFactor * applyFactor;
        ageTransform.PixelMarginLeft += leftMarginOffset * ratioFactor * applyFactor;
        ageTransform.PixelMarginRight += rightMarginOffset * ratioFactor * applyFactor;
        ageTransform.PixelMarginTop += topMarginOffset * ratioFactor * applyFactor;
        ageTransform.PixelMarginBottom += bottomMarginOffset * ratioFactor * applyFactor;

        // if hidden, reset the auto-resized parent
        if (!ageTransform.Visible)
        {
            AgeTransform panelAg = ageTransform.GetParent();
            if (panelAg != null)
            {
                if (panelAg.AutoResizeWidth)
                {
                    panelAg.Width = 0f;
                }
                if (panelAg.AutoResizeHeight)
                {
                    panelAg.Height = 0f;
                }
            }
        }
        // Recorded last, so the next call compares against the state this call just produced.
        isApplied = apply;
    }
}
