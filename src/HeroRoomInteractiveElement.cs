/*
 * Room interaction GUI for a hero that re-checks its visibility whenever any hero is recruited. It
 * shows only while the hero is recruitable and not yet recruited.
 */
using UnityEngine;

public class HeroRoomInteractiveElement : RoomInteractiveElement {
	protected Hero hero;

	protected override void Awake () {
		base.Awake ();
		hero = GetComponent<Hero>();

		Hero.OnHeroRecruited += new Hero.HeroRecruitedEventHandler(RefreshGUIVisibility);
	}

	protected override void OnDestroy () {
		base.OnDestroy ();
		Hero.OnHeroRecruited -= new Hero.HeroRecruitedEventHandler(RefreshGUIVisibility);
	}

	protected override bool ShouldGUIBeDisplayed () {
		// Don't show the recruit option if the hero is already recruited
		return base.ShouldGUIBeDisplayed () && !hero.IsRecruited && hero.IsRecruitable;
	}
}
