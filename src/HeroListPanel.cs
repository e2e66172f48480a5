/*
 * Keeps a row of hero portrait items in sync with the recruited heroes, and places the active
 * skills panel, stats panel and pointer arrow according to the current hero selection. OnShow
 * subscribes to the control and event services and then calls RefreshContent. RefreshContent
 * unbinds the old items, rebuilds the hero list, and binds each table child through
 * RefreshHeroPanel. Selection changes, level ups and stats panel changes all lead back to
 * OnHeroSelectionChanged or OnHeroStatsPanelChanged. OnHide removes the subscriptions that OnShow
 * added.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// Old UI code.
/// </summary>
public class HeroListPanel : GuiPanel
{
    /// <summary>
    /// Template that ReserveChildren instantiates for each slot; RefreshHeroPanel expects it to
    /// carry a HeroItem component.
    /// </summary>
    [SerializeField]
    private Transform heroPanelPrefab;

    [SerializeField]
    private AgeTransform heroItemsTable;

    /// <summary>
    /// Panel that displays the hero active skills
    /// </summary>
    [SerializeField]
    private HeroActiveSkillsPanel heroActiveSkillsPanel;

    /// <summary>
    /// Panel that displays hero stats
    /// </summary>
    [SerializeField]
    private HeroStatsPanel heroStatsPanel;

    /// <summary>
    /// Arrow that points at the selected hero's portrait while the active skills panel is visible.
    /// </summary>
    [SerializeField]
    private AgeTransform arrowTfm;

    /// <summary>
    /// Data source for the table, with one entry per slot; null entries stand for recently deceased
    /// heroes.
    /// </summary>
    private List<Hero> allHeroes = new List<Hero>();

    /// <summary>
    /// The method that refreshes the content of the panel
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        // Items drop their event subscriptions here before being rebound, since a slot may now
        // hold a different hero or none.
        this.UnbindHeroItems();

        this.BuildHeroesList();

        // The table width is zeroed before laying out the items and then copied to the panel, so
        // the panel follows the table as arranged for the current item count.
        this.heroItemsTable.Width = 0;
        // Makes sure the table has one child per allHeroes entry; the next call then passes each
        // entry, nulls included, to RefreshHeroPanel.
        this.heroItemsTable.ReserveChildren(this.allHeroes.Count, this.heroPanelPrefab, "HeroItem");
        this.heroItemsTable.RefreshChildrenIList<Hero>(this.allHeroes, RefreshHeroPanel);
        this.heroItemsTable.ArrangeChildren();

        this.AgeTransform.Width = this.heroItemsTable.Width;

        // Runs after the items are bound, because the skills panel and the arrow look up the
        // selected hero's item.
        this.OnHeroSelectionChanged();
    }

    /// <summary>
    /// Get the hero item associated with the hero.
    /// </summary>
    /// <param name="hero"></param>
    /// <returns></returns>
    public HeroItem GetHeroItem(Hero hero)
    {
        // Linear search over the table items; logs an error and returns null when no item is bound
        // to the hero.
        List<HeroItem> heroItems = this.heroItemsTable.GetChildren<HeroItem>();
        for (int i = 0; i < heroItems.Count; i++)
        {
            if (heroItems[i].Hero == hero)
            {
                return heroItems[i];
            }
        }

        Diagnostics.LogError("Unable to find hero panel for " + hero.name);

        return null;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        IGameControlService gameControlManager = Services.GetService<IGameControlService>();
        gameControlManager.OnHeroStatsPanelChanged += this.OnHeroStatsPanelChanged;

        IGameEventService gameEventManager = Services.GetService<IGameEventService>();
        gameEventManager.OnHeroListChanged += this.OnHeroListChanged;
        gameEventManager.OnHeroSelectionChanged += this.OnHeroSelectionChanged;
        this.RefreshContent();

        OnHeroSelectionChanged();
    }

    /// <summary>
    /// Removes the same three handlers that OnShow added, then lets the base class hide.
    /// </summary>
    protected override IEnumerator OnHide(bool instant)
    {
        IGameControlService gameControlManager = Services.GetService<IGameControlService>();
        gameControlManager.OnHeroStatsPanelChanged -= this.OnHeroStatsPanelChanged;
        IGameEventService gameEventManager = Services.GetService<IGameEventService>();
        gameEventManager.OnHeroListChanged -= this.OnHeroListChanged;
        gameEventManager.OnHeroSelectionChanged -= this.OnHeroSelectionChanged;

        yield return base.OnHide(instant);
    }

    /// <summary>
    /// Get the HeroItem of the only hero selected if only one hero is selected, else return null.
    /// </summary>
    /// <returns></returns>
    private HeroItem GetOnlySelectedHeroItem()
    {
        // Returns null unless exactly one hero is selected and an item is bound to that hero.
        if (Hero.SelectedHeroes.Count != 1)
            return null;

        List<HeroItem> heroItems = this.heroItemsTable.GetChildren<HeroItem>();
        for (int i = 0; i < heroItems.Count; i++)
        {
            if (heroItems[i].Hero == Hero.SelectedHeroes[0])
            {
                return heroItems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Construct the list of heroes that are displayed in the panel.
    /// </summary>
    private void BuildHeroesList()
    {
        // Detaches level-up handlers from the previous list before clearing it, so a hero added
        // again below is not subscribed twice.
        for(int i = 0; i < this.allHeroes.Count; i++)
        {
            if (this.allHeroes[i] != null)
            {
                this.allHeroes[i].OnLevelUp -= this.OnHeroLevelUp;
            }
        }

        this.allHeroes.Clear();

        // Heroes are placed inside the panel by order of recruitment.
        // Local player heroes first, then other players heroes.
        this.allHeroes.AddRange(Hero.LocalPlayerActiveRecruitedHeroes);
        this.allHeroes.AddRange(Hero.RemotePlayersActiveRecruitedHeroes);
        for (int i = 0; i < this.allHeroes.Count; i++)
        {
            if (this.allHeroes[i] != null)
            {
                this.allHeroes[i].OnLevelUp += this.OnHeroLevelUp;
            }
        }

        // Recently deceased heroes displayed at the end of the list.
        for (int i = 0; i < Hero.RecentlyDeceasedHeroes.Count; i++)
        {
            // Adds one null per deceased hero. For example, 3 local, 1 remote and 2 deceased
            // heroes give 6 entries, and the last two are null. HeroItem.Bind(null) leaves the
            // item empty, so it shows the dead-hero visuals.
            this.allHeroes.Add(null);
        }
    }

    private void UnbindHeroItems()
    {
        List<HeroItem> heroStatus = this.AgeTransform.GetChildren<HeroItem>();
        for (int i = 0; i < heroStatus.Count; i++)
        {
            heroStatus[i].Unbind();
        }
    }

    #region Events

    private void OnHeroListChanged()
    {
        this.RefreshContent();
    }

    /// <summary>
    /// The order matters: UpdateArrow reads heroActiveSkillsPanel.IsVisible, which
    /// UpdateActiveSkillsPanel sets first.
    /// </summary>
    private void OnHeroSelectionChanged()
    {
        this.UpdateHeroStatsPanel();
        this.UpdateActiveSkillsPanel();
        this.UpdateArrow();
    }

    /// <summary>
    /// A level up can change what the stats and skills panels show for the selected hero.
    /// </summary>
    private void OnHeroLevelUp()
    {
        this.OnHeroSelectionChanged();
    }

    /// <summary>
    /// Callback when the hero stat panel is shown
    /// </summary>
    /// <param name="on"></param>
    public void OnHeroStatsPanelChanged(bool on)
    {
        // The bool is not read; each item works out its toggle state from the HeroStatsPanel
        // singleton.
        List<HeroItem> heroItems = this.heroItemsTable.GetChildren<HeroItem>();
        for (int i = 0; i < heroItems.Count; i++)
        {
            heroItems[i].RefreshHeroStatsPanelToggle();
        }
    }
    #endregion

    /// <summary>
    /// Activate or desactivate the hero active skills panel
    /// </summary>
    private void UpdateActiveSkillsPanel()
    {
        // Hides the panel unless exactly one hero is selected and that hero has at least one
        // filtered active skill.
        if (Hero.SelectedHeroes.Count != 1 || Hero.SelectedHeroes[0].FilteredActiveSkills.Count == 0)
        {
            this.heroActiveSkillsPanel.Hide();
            this.heroActiveSkillsPanel.Unbind();
        }
        else
        {
            // Unbinds only when the selected hero changes; Bind then runs in both cases.
            if (this.heroActiveSkillsPanel.Hero != Hero.SelectedHeroes[0])
                this.heroActiveSkillsPanel.Unbind();
            this.heroActiveSkillsPanel.Bind(Hero.SelectedHeroes[0]);
            if (!this.heroActiveSkillsPanel.IsVisible)
                this.heroActiveSkillsPanel.Show();
            else
                this.heroActiveSkillsPanel.RefreshContent();
            if (this.heroActiveSkillsPanel.IsVisible)
            {
                HeroItem heroItem = this.GetHeroItem(Hero.SelectedHeroes[0]);
                // Centres the panel over the portrait. For example, table X 10, item X 200, item
                // width 80 and panel width 300 give 10+200+40−150 = 100. If 100+300 is greater
                // than this panel's width of 350, X is moved to 350−300 = 50.
                this.heroActiveSkillsPanel.AgeTransform.X = heroItemsTable.X + heroItem.AgeTransform.X + heroItem.AgeTransform.Width / 2 - this.heroActiveSkillsPanel.AgeTransform.Width / 2;
                if (this.heroActiveSkillsPanel.AgeTransform.X + heroActiveSkillsPanel.AgeTransform.Width > AgeTransform.Width)
                {
                    heroActiveSkillsPanel.AgeTransform.X = AgeTransform.Width - heroActiveSkillsPanel.AgeTransform.Width;
                }
            }
        }
    }

    private void UpdateHeroStatsPanel()
    {
        if (this.heroStatsPanel != null)
        {
            // With a single hero selected, the stats panel is rebound only if it is already
            // visible; it is never opened here.
            if (Hero.SelectedHeroes.Count == 1)
            {
                if (this.heroStatsPanel.IsVisible)
                {
                    this.heroStatsPanel.Unbind();
                    this.heroStatsPanel.Bind(Hero.SelectedHeroes[0], 0);
                    this.heroStatsPanel.RefreshContent();
                }
            }
            else
            {
                // With zero or several heroes selected, the stats panel is unbound and, if
                // visible, closed through the control service.
                this.heroStatsPanel.Unbind();

                if (this.heroStatsPanel.IsVisible)
                {
                    Services.GetService<IGameControlService>().SetHeroStatsPanelDisplay(false, true, true);
                }
            }
        }
    }

    private void UpdateArrow()
    {
        if (heroActiveSkillsPanel.IsVisible)
        {
            this.arrowTfm.Visible = true;

            // UpdateActiveSkillsPanel shows the skills panel only for a single selected hero, so
            // SelectedHeroes[0] is the hero it belongs to.
            HeroItem heroItem = this.GetHeroItem(Hero.SelectedHeroes[0]);
            this.arrowTfm.X = heroItemsTable.X + heroItem.AgeTransform.X + heroItem.AgeTransform.Width / 2 - this.arrowTfm.Width / 2;
        }
        else
        {
            arrowTfm.Visible = false;
        }
    }

    /// <summary>
    /// Table callback that binds the item to its hero, or to null for a deceased slot, and redraws
    /// it.
    /// </summary>
    private void RefreshHeroPanel(AgeTransform tableItem, Hero hero, int index)
    {
        HeroItem heroItem = tableItem.GetComponent<HeroItem>();
        if (heroItem == null)
        {
            Diagnostics.LogError("In the HeroListPanel, trying to refresh a table item that is not a HeroItem");
        }

        heroItem.Bind(hero);
        heroItem.RefreshContent();
    }

    private void Update()
    {
        // The XOR is true only when the arrow's visibility disagrees with the skills panel's, for
        // example after the panel finishes showing or hiding later than the selection event.
        if (this.arrowTfm.Visible ^ this.heroActiveSkillsPanel.IsVisible)
        {
            this.UpdateArrow();
        }
    }
}
