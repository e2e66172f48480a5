/// <summary>
/// Selectable for an Xbox player card, adding no behaviour to its AGESelectable base.
/// </summary>
public class XboxPlayerCardSelectable : AGESelectable
{
}
