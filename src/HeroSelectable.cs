/*
 * World target for a hero: after the base confirm, every selected hero moves to this hero.
 */
using Cyrotor.Unity.Framework;

public class HeroSelectable : GameSelectable
{
	private Hero hero;

	protected virtual void Awake()
	{
		this.hero = base.GetComponent<Hero>();
	}

	public override void Confirm(Control confirmedControl)
	{
		base.Confirm(confirmedControl);
		foreach (Hero hero in Hero.SelectedHeroes)
		{
			hero.MoveToHero(this.hero);
		}
	}
}
