/// <summary>
/// Hero row whose select and unselect notify the player list panel's hero handlers with the row's
/// line number; on unselect the panel is notified before the base runs.
/// </summary>
public class TransferHeroSelectable : TransferResourceSelectable
{
	public override void OnSelect(bool silent = false)
	{
		base.OnSelect(silent);
		this.tabPlayerListPanel.OnSelectHero(this.LineNumber);
	}

	public override void OnUnselect()
	{
		this.tabPlayerListPanel.OnUnselectHero(this.LineNumber);
		base.OnUnselect();
	}
}
