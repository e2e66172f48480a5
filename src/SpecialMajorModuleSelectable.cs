/// <summary>
/// Selectable for a special major module; on confirmation, after the base handling, it orders every
/// currently selected hero to move to that module.
/// </summary>
public class SpecialMajorModuleSelectable : GameSelectable
{
	private SpecialMajorModule specialMajorModule;

	protected virtual void Awake()
	{
		this.specialMajorModule = base.GetComponent<SpecialMajorModule>();
	}

	public override void Confirm(Control confirmedControl)
	{
		base.Confirm(confirmedControl);
		foreach (Hero hero in Hero.SelectedHeroes)
		{
			hero.MoveToSpecialMajorModule(this.specialMajorModule);
		}
	}
}
