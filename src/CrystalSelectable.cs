/*
 * World target for a crystal module: after the base confirm, it sends every currently selected
 * hero to this crystal.
 */
using Cyrotor.Unity.Framework;

public class CrystalSelectable : GameSelectable
{
	private MajorModule crystal;

	protected virtual void Awake()
	{
		this.crystal = base.GetComponent<MajorModule>();
	}

	public override void Confirm(Control confirmedControl)
	{
		base.Confirm(confirmedControl);
		foreach (Hero hero in Hero.SelectedHeroes)
		{
			hero.MoveToCrystal(this.crystal);
		}
	}
}
