/// <summary>
/// Base for tab panels; CanNavigate allows navigation unless a subclass overrides it.
/// </summary>
public class TabBasePanel : GuiPanel
{
	public virtual bool CanNavigate()
	{
		return true;
	}
}
