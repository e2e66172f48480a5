/*
 * Skill level label that is tinted green in preview mode and otherwise uses the tint it had at
 * Awake.
 */
using UnityEngine;

public class GuiSkillLevelLabel : AgePrimitiveLabel
{
    [SerializeField]
    private float previewRightMargin;

    private Color initialColor;

    protected override void Awake()
    {
        base.Awake();
        this.initialColor = this.TintColor;
    }

    public void SetText(string text, bool previewMode)
    {
        this.TintColor = (previewMode) ? Color.green : this.initialColor;
        this.Text = text;
    }
}
