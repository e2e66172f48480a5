/*
 * Tactical map marker shown only while its serialized hero is in Hero.SelectedHeroes.
 */
using UnityEngine;

public class HeroSelectMarkerTacticalMapElement : TacticalMapElement
{	
	[SerializeField]
	private Hero hero;


	protected override bool ShouldBeDisplayed()
	{
		return base.ShouldBeDisplayed() && Hero.SelectedHeroes.Contains(hero);
	}
}
