/*
 * Small popup near a crystal target: over a major module it offers to unplug the crystal, over a
 * module slot it shows the plug group. Both display methods need at least one selected hero. They
 * anchor the panel to the target through GameToScreenPositionSync and show exactly one of the two
 * button groups. Any hero selection change hides it, and hiding clears the module and the anchor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;

public class CrystalPanel : AutoCloseGuiPanel
{
	[SerializeField]
	public AgeTransform UnplugGroup;
	[SerializeField]
	public AgeTransform PlugGroup;

	private MajorModule module = null;

	public void DisplayForModule(MajorModule module)
	{
		if (Hero.SelectedHeroes.Count <= 0)
			return;

		// Kept for OnUnplugButtonClicked; only this method sets it, and OnHide clears it.
		this.module = module;
		GetComponent<GameToScreenPositionSync>().GameEntityTfm = module.transform;

		UnplugGroup.Visible = true;
		PlugGroup.Visible = false;

		Show();
	}

	public void DisplayForSlot(ModuleSlot slot)
	{
		if (Hero.SelectedHeroes.Count <= 0)
			return;

		GetComponent<GameToScreenPositionSync>().GameEntityTfm = slot.transform;

		UnplugGroup.Visible = false;
		PlugGroup.Visible = true;

		Show();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.module = null;
		GetComponent<GameToScreenPositionSync>().GameEntityTfm = null;

		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		IGameEventService gameEventManager = Services.GetService<IGameEventService>();
		gameEventManager.OnHeroSelectionChanged += this.OnHeroSelectionChanged;
	}

	private void OnUnplugButtonClicked()
	{
		Diagnostics.Assert(this.module != null);
		Diagnostics.Assert(Hero.SelectedHeroes.Count > 0, "No selected hero");

		// Every selected hero is ordered to the module's crystal, then the popup closes.
		foreach (Hero hero in Hero.SelectedHeroes)
		{
			hero.MoveToCrystal(this.module);
		}

		Hide();
	}

	private void OnHeroSelectionChanged()
	{
		Hide();
	}
}
