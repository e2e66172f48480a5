/// <summary>
/// Sends every currently selected hero to the NPCMerchant on the same GameObject when this
/// selectable is confirmed, after the base confirm runs.
/// </summary>
public class MerchantSelectable : GameSelectable
{
    private NPCMerchant merchant;

    protected virtual void Awake()
    {
        this.merchant = base.GetComponent<NPCMerchant>();
    }

    public override void Confirm(Control confirmedControl)
    {
        base.Confirm(confirmedControl);
        foreach (var hero in Hero.SelectedHeroes)
        {
            hero.MoveToNPC(this.merchant);
        }
    }
}
