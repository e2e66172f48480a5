/*
 * A label for signed differences. Numeric zero is shown as empty text, positive values get a "+"
 * and green, and negative values get red, with reverseColor swapping the two colours. Non-numeric
 * text restores the colour saved in Awake.
 */
using UnityEngine;

public class GUIComparingLabel : AgePrimitiveLabel
{
    public GUIComparingLabel()
    {
    }

    /// <summary>
    /// This property hides the base Text rather than overriding it, so only access through this
    /// type's reference goes through SetText.
    /// </summary>
    public string Text
    {
        get
        {
            return base.Text;
        }
        set
        {
            this.SetText(value);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.defaultColor = this.TintColor;
    }

    public void SetText(string text)
    {
        float parsedValue;
        if (float.TryParse(text, out parsedValue))
        {
            // Zero keeps whatever tint was last set. Positive text is rebuilt from the parsed
            // float, so "2.50" is shown as "+2.5".
            if (parsedValue == 0f)
            {
                text = string.Empty;
            }
            else if (parsedValue > 0f)
            {
                text = "+" + parsedValue;
                this.TintColor = (this.reverseColor ? Color.red : Color.green);
            }
            else
            {
                this.TintColor = (this.reverseColor ? Color.green : Color.red);
            }
        }
        else
        {
            this.TintColor = this.defaultColor;
        }

        base.Text = text;
    }

    [SerializeField]
    private bool reverseColor;

    private Color defaultColor;
}
