/*
 * Renders one hero entry in the selection grid. Bind looks up the hero's config and works out
 * whether a hero that is not yet unlocked is available through an active community event. From
 * that flag and the hero status it sets the portrait, the locked and unknown overlays, the event
 * animation and the tooltip. The item keeps the slot indexes that picked this hero and shows one
 * highlight per slot, which ConfirmSelect and ConfirmUnselect keep in step. A left click either
 * deselects or selects through the GameSelectionPanel, and the random-hero entry registers itself
 * with that panel but can never be clicked into a selection.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using System.Collections.Generic;
using Cyrotor.Unity.Audio;

public class HeroSelectionItem : MonoBehaviour
{
    #region Exposed to inspector

    // The hero highlights.
    [SerializeField]
    private AgeTransform[] heroHighlights;

    // Hero portrait
    [SerializeField]
    private AgePrimitiveImage portraitImg;
    [SerializeField]
    private AgePrimitiveImage lockedImg;
    [SerializeField]
    private AgePrimitiveImage notDiscoveredImg;
    
    [SerializeField]
    private AgeTooltip tooltip;

    [SerializeField]
    private AgeModifier activeCommunityEventMod;

    #endregion Exposed to inspector

    #region Private variables

    /// <summary>
    /// The game selection panel.
    /// </summary>
    private GameSelectionPanel gameSelectionPanel;

    /// <summary>
    /// Configuration of the hero.
    /// </summary>
    private HeroConfig heroConfig;

    /// <summary>
    /// True if unlocked for an active community event.
    /// </summary>
    private bool isUnlockedForActiveCommunityEvent = false;

    /// <summary>
    /// The selected slot indexes
    /// </summary>
    private List<int> slotIndexes = new List<int>();

    #endregion Private variables

    #region Getters / Setters

    /// <summary>
    /// Gets or sets the hero stats.
    /// </summary>
    /// <value>
    /// The hero stats.
    /// </value>
    public HeroGameStatsData HeroStats
    {
        get;
        private set;
    }

    #endregion Getters / Setters

    #region Cache

    /// <summary>
    /// Bind the specified hero stats onto this item.
    /// </summary>
    /// <param name="heroStats">Hero stats.</param>
    /// <param name="selectedIndexes">Selected slot indexes.</param>
    public void Bind(HeroGameStatsData heroStats, List<int> selectedIndexes)
    {
        this.gameSelectionPanel = SingletonManager.Get<GameSelectionPanel>();
        this.HeroStats = heroStats;
        this.heroConfig = Databases.GetDatabase<HeroConfig>().GetValue(this.HeroStats.ConfigName);
        // True only for a hero that is not Unlocked, has a community-event config, and whose event
        // is active. Example: a Discovered hero with an active event gets true, so its portrait
        // shows and the locked overlay hides.
        this.isUnlockedForActiveCommunityEvent = this.HeroStats.Status != HeroStatus.Unlocked && this.heroConfig.IsCommunityEventHero() && this.heroConfig.IsCommunityEventActive();

        this.RefreshPortrait();

        // Highlight the slots that selected this hero
        this.slotIndexes = selectedIndexes;

        // The list assigned above is the caller's own instance, not a copy, so ConfirmSelect,
        // ConfirmUnselect and Unbind's Clear change it as well. Highlight i is visible when slot i
        // is in the list.
        for (int i = 0; i < this.heroHighlights.Length; ++i)
        {
            this.heroHighlights[i].Visible = this.slotIndexes.Contains(i);
        }

        // Registers this item with the panel as the random-hero entry, so the panel can reach it
        // by that role.
        if (this.HeroStats.ConfigName == GameSelectionPanel.RandomHeroName)
        {
            this.gameSelectionPanel.RandomHeroItem = this;
        }

        RefreshTooltip();
    }

    public void Unbind()
    {
        // Clear empties the caller's list that was shared in Bind.
        slotIndexes.Clear();
        this.gameSelectionPanel = null;
    }

    /// <summary>
    /// Refreshes the content.
    /// </summary>
    public void RefreshContent()
    {
    }

    /// <summary>
    /// Confirm select the specified slot.
    /// </summary>
    /// <param name="selectedSlotIndex">Selected slot index.</param>
    public void ConfirmSelect(int selectedSlotIndex)
    {
        // The slot index must be within heroHighlights, or the array access throws. Add does not
        // check for duplicates, so selecting the same slot twice stores it twice, and each Remove
        // drops only one copy.
        this.heroHighlights[selectedSlotIndex].Visible = true;
        this.slotIndexes.Add(selectedSlotIndex);
    }

    /// <summary>
    /// Confirm unselect the specified slot.
    /// </summary>
    /// <param name="unselectedSlotIndex">Unselected slot index.</param>
    public void ConfirmUnselect(int unselectedSlotIndex)
    {
        this.heroHighlights[unselectedSlotIndex].Visible = false;
        this.slotIndexes.Remove(unselectedSlotIndex);
    }

    /// <summary>
    /// Unselects the random.
    /// </summary>
    /// <param name="unselectedSlotIndex">Unselected slot index.</param>
    public void UnselectRandom(int unselectedSlotIndex)
    {
        // Same steps as ConfirmUnselect: hide that slot's highlight and drop one copy of the
        // index.
        this.heroHighlights[unselectedSlotIndex].Visible = false;
        this.slotIndexes.Remove(unselectedSlotIndex);
    }
    #endregion Cache

    #region Rendering

    /// <summary>
    /// Refreshes the hero portrait.
    /// </summary>
    private void RefreshPortrait()
    {
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

        GuiElement guiElement;
        Texture2D texture2D;
        // The portrait is replaced only if both the element lookup and the small-icon lookup
        // succeed; otherwise the previous image stays.
        if (guiPanelHelper.TryGetGuiElement(this.HeroStats.ConfigName, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
        {
            portraitImg.Image = texture2D;
        }

        // Resulting states: NotDiscovered shows only the unknown image, Discovered shows the
        // portrait with the locked overlay, and Unlocked shows the portrait alone. The
        // community-event flag forces the portrait-only state and starts the animation.
        portraitImg.AgeTransform.Visible = this.HeroStats.Status != HeroStatus.NotDiscovered || this.isUnlockedForActiveCommunityEvent;
        lockedImg.AgeTransform.Visible   = this.HeroStats.Status == HeroStatus.Discovered && !this.isUnlockedForActiveCommunityEvent;
        notDiscoveredImg.AgeTransform.Visible = this.HeroStats.Status == HeroStatus.NotDiscovered  && !this.isUnlockedForActiveCommunityEvent;
        if (this.isUnlockedForActiveCommunityEvent)
        {
            activeCommunityEventMod.StartAnimation();
        }
        else
        {
            activeCommunityEventMod.Reset();
        }
    }

    private void RefreshTooltip()
    {
        // Content is reset first, so a Discovered hero whose GUI element is not found ends with an
        // empty tooltip.
        tooltip.Content = string.Empty;

        if (this.isUnlockedForActiveCommunityEvent)
        {
            tooltip.Class = string.Empty;
            tooltip.Content = "%HeroStatusUnlockedForCommunityEventTooltip";
        }
        else if (HeroStats.Status == HeroStatus.NotDiscovered)
        {
            tooltip.Class = string.Empty;
            tooltip.Content = "%HeroStatusUnknownTooltip";
        }
        else if (HeroStats.Status == HeroStatus.Discovered)
        {
            IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

            GuiElement guiElement;
            if (guiPanelHelper.TryGetGuiElement(HeroStats.ConfigName, out guiElement))
            {
                string hero_name = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
                // The hero's localized title replaces the $Name placeholder in the localized
                // Discovered text.
                tooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroStatusDiscoveredTooltip").Replace("$Name", hero_name);
            }
        }
        else if (HeroStats.Status == HeroStatus.Unlocked)
        {
            IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

            GuiElement guiElement;
            if (guiPanelHelper.TryGetGuiElement(HeroStats.ConfigName, out guiElement))
            {
                // Unlocked heroes get the HeroSelection tooltip class, with the raw config name as
                // content rather than localized text.
                tooltip.Class = "HeroSelection";
                tooltip.Content = HeroStats.ConfigName;
            }
        }
    }
    #endregion Rendering

    #region Behaviors

    private bool IsSelectable()
    {
        // Selectable when Unlocked or available through the event flag; the random-hero entry is
        // always excluded.
        return HeroStats.ConfigName != GameSelectionPanel.RandomHeroName && (HeroStats.Status == HeroStatus.Unlocked || this.isUnlockedForActiveCommunityEvent);
    }

    /// <summary>
    /// Occurs when bind button is left clicked.
    /// </summary>
    private void OnLeftClick()
    {
        if (!this.IsSelectable())
        {
            return;
        }

        IAudioEventService audioService = Services.GetService<IAudioEventService>();
        Diagnostics.Assert(audioService != null);

        // In multiplayer only the local player's slot counts; in solo any selected slot counts.
        bool hasSelection = this.gameSelectionPanel.IsMultiplayer ? this.slotIndexes.Contains(this.gameSelectionPanel.GetLocalPlayerIndex()) : this.slotIndexes.Count > 0;
        if (hasSelection)
        {
            // let's unselect the hero for local player if he selected that hero
            for (int i = 0; i < Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes.Length; ++i)
            {
                // Deselection happens only when this hero's name is in the next dungeon's selected
                // heroes. Otherwise the method falls through to select, even when hasSelection is
                // true.
                if (Dungeon.NextDungeonGenerationParams.NewGame_SelectedHeroes[i] == this.HeroStats.ConfigName)
                {
                    this.gameSelectionPanel.TryUnselectHero(this.HeroStats.ConfigName);
                    audioService.Play2DEvent((Cyrotor.StaticString)"Master/GUI/Main_DeselectHero");
                    return;
                }
            }
        }

        // Reached when there is no selection, or when the hero was not found in the
        // selected-heroes array.
        this.gameSelectionPanel.TrySelectHero(this.HeroStats.ConfigName);
        audioService.Play2DEvent((Cyrotor.StaticString)"Master/GUI/Main_SelectHero");
    }

    #endregion Behaviors
}
