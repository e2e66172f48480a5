/// <summary>
/// Resource row whose select and unselect notify the player list panel's resource handlers with the
/// row's line number; on unselect the panel is notified before the base runs.
/// </summary>
public class TransferFIDSSelectable : TransferResourceSelectable
{
	public override void OnSelect(bool silent = false)
	{
		base.OnSelect(silent);
		this.tabPlayerListPanel.OnSelectResource(this.LineNumber);
	}

	public override void OnUnselect()
	{
		this.tabPlayerListPanel.OnUnselectResource(this.LineNumber);
		base.OnUnselect();
	}
}
