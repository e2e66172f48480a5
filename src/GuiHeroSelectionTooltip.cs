/*
 * Shows the hero-selection tooltip. It looks up the profile's game stats entry whose ConfigName
 * matches the tooltip content and hands it to the competitor slot before the base show runs.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GuiHeroSelectionTooltip : GuiPanelFeature
{
  [SerializeField]
  private CompetitorSlot competitorSlot;
  private HeroGameStatsData heroGameStats;

  public override StaticString InternalName
  {
    get
    {
      return (StaticString) "HeroSelection";
    }
    protected set
    {
    }
  }

  protected override IEnumerator OnShow(params object[] parameters)
  {
    // FirstOrDefault yields null when no entry matches, and that null is passed to UpdateHero.
    this.heroGameStats = UserProfile.Data.HeroesGameStats.FirstOrDefault<HeroGameStatsData>((Func<HeroGameStatsData, bool>) (s => s.ConfigName == (StaticString) this.content));
    this.competitorSlot.UpdateHero(this.heroGameStats, true);
    yield return base.OnShow(parameters);
  }
}
