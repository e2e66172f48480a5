/// <summary>
/// Base selectable for transfer rows, holding a settable line number and the player list panel
/// looked up in Awake.
/// </summary>
public class TransferResourceSelectable : AGESelectable
{
	protected TabPlayerListPanel tabPlayerListPanel;

	public int LineNumber { get; set; }

	protected override void Awake()
	{
		base.Awake();
		this.tabPlayerListPanel = SingletonManager.Get<TabPlayerListPanel>(true);
	}
}
