/*
 * Lists a hero's filtered active skills as a row of ActiveSkillItem children and rebuilds the row
 * when the dungeon's crystal state changes. Bind swaps in a hero and subscribes to the Dungeon
 * event. Unbind releases the child items and unsubscribes, and RefreshContent rebuilds the row on
 * each show. A crystal change only sets NeedRefresh, with UseRefreshLoop turned on in OnLoad and
 * the flag cleared in OnHide before base hiding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using System.Collections;
using Cyrotor;

public class HeroActiveSkillsPanel : GuiPanel
{

    [SerializeField]
    private Transform activeSkillPfb;

    [SerializeField]
    private AgeTransform activeSkillsTable;

    [SerializeField]
    private HeroListPanel heroListPanel;

    [SerializeField]
    private float arrowXPositionStart;

    [SerializeField]
    private float xPositionStart;

    [SerializeField]
    private float xPositionOffset;

    [SerializeField]
    private float maxRightestPosition;

    public Hero Hero { get; private set; }

    public void Bind(Hero hero)
    {
        // Unbinding the previous hero first removes its handler, so rebinding leaves a single
        // subscription.
        if (this.Hero != null)
        {
            Unbind();
        }

        this.Hero = hero;

        SingletonManager.Get<Dungeon>().OnCrystalStateChanged += OnCrystalStateChanged;
    }

    public void Unbind()
    {
        UnbindActiveSkillItems();

        this.Hero = null;

        Dungeon dungeon = SingletonManager.Get<Dungeon>();
        if (dungeon != null)
        {
            dungeon.OnCrystalStateChanged -= OnCrystalStateChanged;
        }
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        // Children are released before rebinding and the width is zeroed, so ArrangeChildren sizes
        // the table from the current skills only. The panel then copies that width. Needs a bound
        // Hero.
        this.UnbindActiveSkillItems();

        this.activeSkillsTable.Width = 0.0f;

        this.activeSkillsTable.ReserveChildren(Hero.FilteredActiveSkills.Count, this.activeSkillPfb, "Item");
        this.activeSkillsTable.RefreshChildrenIList<ActiveSkill>((System.Collections.Generic.IList<ActiveSkill>)Hero.FilteredActiveSkills, new AgeTransform.RefreshTableItem<ActiveSkill>(this.RefreshActiveSkillPanel), true, false);
        this.activeSkillsTable.ArrangeChildren();

        this.AgeTransform.Width = this.activeSkillsTable.Width;
    }

    public override void Hide(bool instant = false)
    {
        base.Hide(instant);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        this.RefreshContent();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.NeedRefresh = false;

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.UseRefreshLoop = true;
    }

    private void OnCrystalStateChanged(CrystalState state)
    {
        this.NeedRefresh = true;
    }

    private void UnbindActiveSkillItems()
    {
        List<ActiveSkillItem> childList = this.activeSkillsTable.GetChildren<ActiveSkillItem>();

        for (int i = 0; i < childList.Count; i++)
        {
            childList[i].Unbind();
        }
    }

    private void RefreshActiveSkillPanel(AgeTransform tableItem, ActiveSkill activeSkill, int index)
    {
        ActiveSkillItem activeSkillItem = tableItem.GetComponent<ActiveSkillItem>();

        // Rows without an ActiveSkillItem component, or given a null skill, are left unbound.
        if (activeSkillItem != null && activeSkill != null)
        {
            activeSkillItem.Bind(Hero, activeSkill, index);
            activeSkillItem.RefreshContent();
        }
    }
}
