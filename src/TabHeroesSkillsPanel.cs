/*
 * Skills tab showing one skills line per active recruited hero of the local player; it reports
 * which line, and so which hero, is selected. Showing hooks the hero-list event after the base
 * show and rebuilds, and hiding unhooks it. Each rebuild unbinds and destroys all lines before
 * creating new ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class TabHeroesSkillsPanel : TabBasePanel
{
	/// <summary>
	/// Only lines that are visible with alpha above zero count, and the first selected one wins.
	/// Returns null when none is selected.
	/// </summary>
	public HeroSkillsPadLine GetSelectedSkillsLine()
	{
		for (int i = 0; i < this.heroSkillsLinesTable.GetChildren().Count; i++)
		{
			AgeTransform ageTransform = this.heroSkillsLinesTable.GetChildren()[i];
			if (ageTransform.Visible && ageTransform.Alpha > 0f)
			{
				HeroSkillsPadLine component = ageTransform.GetComponent<HeroSkillsPadLine>();
				if (component.Selected)
				{
					return component;
				}
			}
		}
		return null;
	}

	public Hero GetSelectedHero()
	{
		HeroSkillsPadLine selectedSkillsLine = this.GetSelectedSkillsLine();
		if (selectedSkillsLine != null)
		{
			return selectedSkillsLine.BoundHero;
		}
		return null;
	}

	/// <summary>
	/// Skipped while hidden. With no heroes, the table is left empty after its children are
	/// destroyed.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (base.IsVisible)
		{
			List<HeroSkillsPadLine> children = this.heroSkillsLinesTable.GetChildren<HeroSkillsPadLine>(true);
			for (int i = 0; i < children.Count; i++)
			{
				children[i].Unbind();
			}
			this.heroSkillsLinesTable.DestroyAllChildren();
			if (Hero.LocalPlayerActiveRecruitedHeroes.Count > 0)
			{
				this.heroSkillsLinesTable.ReserveChildren(Hero.LocalPlayerActiveRecruitedHeroes.Count, this.heroSkillsLinePrefab, "HeroStatPadItem");
				this.heroSkillsLinesTable.RefreshChildrenArray(Hero.LocalPlayerActiveRecruitedHeroes.ToArray(), new AgeTransform.RefreshTableItem<Hero>(this.RefreshHeroSkillsLine), true, false);
			}
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		Services.GetService<IGameEventService>().OnHeroListChanged -= this.RefreshContent;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		Services.GetService<IGameEventService>().OnHeroListChanged += this.RefreshContent;
		this.RefreshContent();
		yield break;
	}

	private void RefreshHeroSkillsLine(AgeTransform tableItem, Hero hero, int index)
	{
		HeroSkillsPadLine component = tableItem.GetComponent<HeroSkillsPadLine>();
		// Each line receives its index and the shared tooltip dock along with its hero.
		component.Bind(hero, index, this.tooltipDock);
		component.RefreshContent();
	}

	[SerializeField]
	private AgeTransform heroSkillsLinesTable;

	[SerializeField]
	private Transform heroSkillsLinePrefab;

	[SerializeField]
	private AgeTransform tooltipDock;
}
