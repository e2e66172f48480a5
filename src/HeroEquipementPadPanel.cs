/*
 * Variant of the hero equipment panel that writes into labels owned by the caller and adds a hero
 * portrait. Bind runs the base Bind, replaces all sixteen comparing and info labels with the
 * supplied ones, then shows the panel. Show loads the panel on first use and refreshes it every
 * time. RefreshContent rebuilds the equipment slots through the base, then looks up the hero's
 * portrait.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class HeroEquipementPadPanel : HeroEquipementBasePanel
{
    [SerializeField]
    private AgePrimitiveImage heroPortrait;

    public void Bind(Hero hero, GUIComparingLabel healthLevelUpLabel, GUIComparingLabel healthRegenLevelUpLabel, GUIComparingLabel defenseLevelUpLabel, GUIComparingLabel moveSpeedLevelUpLabel, GUIComparingLabel dpsLevelUpLabel, GUIComparingLabel attackPowerLevelUpLabel, GUIComparingLabel attackCooldownLevelUpLabel, GUIComparingLabel witLevelUpLabel, AgeTransform tooltipDock, AgePrimitiveLabel healthLabel, AgePrimitiveLabel healthRegenLabel, AgePrimitiveLabel defenseLabel, AgePrimitiveLabel moveSpeedLabel, AgePrimitiveLabel dpsLabel, AgePrimitiveLabel attackPowerLabel, AgePrimitiveLabel attackCooldownLabel, AgePrimitiveLabel witLabel)
    {
        // Must come first: the base Bind sets the hero and Health component that RefreshContent
        // and the stat refreshes read.
        base.Bind(hero, tooltipDock);

        // Comparing label
        this.healthLevelUpLabel = healthLevelUpLabel;
        this.healthRegenLevelUpLabel = healthRegenLevelUpLabel;
        this.defenseLevelUpLabel = defenseLevelUpLabel;
        this.moveSpeedLevelUpLabel = moveSpeedLevelUpLabel;
        this.dpsLevelUpLabel = dpsLevelUpLabel;
        this.attackPowerLevelUpLabel = attackPowerLevelUpLabel;
        this.attackCooldownLevelUpLabel = attackCooldownLevelUpLabel;
        this.witLevelUpLabel = witLevelUpLabel;

        // Info labels
        this.healthLabel = healthLabel;
        this.healthRegenLabel = healthRegenLabel;
        this.defenseLabel = defenseLabel;
        this.moveSpeedLabel = moveSpeedLabel;
        this.dpsLabel = dpsLabel;
        this.attackPowerLabel = attackPowerLabel;
        this.attackCooldownLabel = attackCooldownLabel;
        this.witLabel = witLabel;

        // Showing here triggers RefreshContent, so every Bind rebuilds the slots.
        this.Show();
    }

    public override void Show(params object[] parameters)
    {
        // Load runs once; later shows reuse the loaded panel.
        if (!this.IsLoaded)
        {
            this.Load();
        }

        base.Show(parameters);
        this.RefreshContent();
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        GuiElement guiElement;
        Texture2D portraitTexture;

        // Retrieve the hero gui element to get the portrait
        if (GuiService.GuiPanelHelper.TryGetGuiElement(this.BoundHero.Config.Name, out guiElement)
            && GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out portraitTexture))
        {
            // Reached only when both the hero's GuiElement and its small icon texture are found;
            // otherwise the portrait keeps its previous image.
            this.heroPortrait.Image = portraitTexture;
        }
    }
}
