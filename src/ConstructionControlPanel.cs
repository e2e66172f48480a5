/*
 * Switches four construction-mode sub-panes on and off according to the selection category
 * reported by the selectable manager. Awake fetches the event service and selectable manager, and
 * OnLoad builds the category-to-pane and category-to-tooltip maps, so OnLoad must run before
 * OnShow or RefreshContent touch those maps. OnShow subscribes to category and dungeon events,
 * starts a per-frame polling coroutine and applies the current category at once. OnHide
 * unsubscribes and stops that loop through the shared doUpdate flag. Room-selection and dungeon
 * changes refresh only the panes that are visible.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ConstructionControlPanel : GuiPanel
{
    // Properties
    public ConstructionModeInitialPane ConstructionModeInitialPane
    {
        get
        {
            return this.constructionModeInitialPane;
        }
        private set
        {
        }
    }

    public ConstructionModeSelectionPane ConstructionModeSelectionPane
    {
        get
        {
            return this.constructionModeSelectionPane;
        }
        private set
        {
        }
    }

    public ConstructionModePlacementPane ConstructionModePlacementPane
    {
        get
        {
            return this.constructionModePlacementPane;
        }
        private set
        {
        }
    }

    public ConstructionModeDestructionPane ConstructionModeDestructionPane
    {
        get
        {
            return this.constructionModeDestructionPane;
        }
        private set
        {
        }
    }

    // Fields
    [SerializeField]
    private ConstructionModeInitialPane constructionModeInitialPane;

    [SerializeField]
    private ConstructionModeSelectionPane constructionModeSelectionPane;

    [SerializeField]
    private ConstructionModePlacementPane constructionModePlacementPane;

    [SerializeField]
    private ConstructionModeDestructionPane constructionModeDestructionPane;
    /// <summary>
    /// Taken from the main game screen in OnLoad; hidden while the category is BuildMenu,
    /// RoomForBuild or Module.
    /// </summary>
    private AgeTransform worldPosGuiContainer;
    /// <summary>
    /// Null until OnLoad runs; each category key has exactly one pane, and categories not in it,
    /// such as Nothing, have no pane.
    /// </summary>
    private Dictionary<SelectionCategory, GuiPanel> panelBySelectionCategory;
    /// <summary>
    /// True means tooltips are allowed; the value is inverted into NoOverroll when a category is
    /// applied.
    /// </summary>
    private Dictionary<SelectionCategory, bool> allowTooltipsBySelectionCategory;
    private IGameEventService gameEventManager;
    private SelectableManager selectableManager;

    /// <summary>
    /// Set true when DoUpdate starts and cleared in OnHide, which ends the loop at its next frame.
    /// </summary>
    private bool doUpdate;

    // Messages
    protected override void Awake()
    {
        base.Awake();

        this.gameEventManager = Services.GetService<IGameEventService>();
        this.selectableManager = SingletonManager.Get<SelectableManager>();
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        foreach (var panel in this.panelBySelectionCategory)
        {
            if (panel.Value.IsVisible)
            {
                panel.Value.RefreshContent();
            }
        }
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        this.gameEventManager.OnDungeonFIDSChanged += OnDungeonFIDSChanged;
        this.selectableManager.OnSelectionCategoryChanged += this.OnSelectionCategoryChanged;
        // The polling loop runs only while the panel is shown.
        this.StartCoroutine(this.DoUpdate());

        // Applies the current category right away so the matching pane appears without waiting for
        // a change event.
        this.OnSelectionCategoryChanged(this.selectableManager.CurrentCategory);
        this.RefreshContent();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.selectableManager.OnSelectionCategoryChanged -= this.OnSelectionCategoryChanged;
        this.gameEventManager.OnDungeonFIDSChanged -= this.OnDungeonFIDSChanged;
        
        // Lets the DoUpdate coroutine exit on its next iteration.
        this.doUpdate = false;

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        // Subscribed once at load rather than on each show, so room selection changes trigger a
        // refresh even while the panel is hidden.
        this.gameEventManager.OnRoomSelectionChanged += this.OnRoomSelectionChanged;

        this.worldPosGuiContainer = SingletonManager.Get<MainGameScreen>().WorldPosGUIContainer.GetComponent<AgeTransform>();

        this.panelBySelectionCategory = new Dictionary<SelectionCategory, GuiPanel>();
        this.panelBySelectionCategory.Add(SelectionCategory.RoomForMove, this.constructionModeInitialPane);
        this.panelBySelectionCategory.Add(SelectionCategory.BuildMenu, this.constructionModeSelectionPane);
        this.panelBySelectionCategory.Add(SelectionCategory.RoomForBuild, this.constructionModePlacementPane);
        this.panelBySelectionCategory.Add(SelectionCategory.Module, this.constructionModeDestructionPane);

        this.allowTooltipsBySelectionCategory = new Dictionary<SelectionCategory, bool>();
        this.allowTooltipsBySelectionCategory.Add(SelectionCategory.RoomForMove, false);
        this.allowTooltipsBySelectionCategory.Add(SelectionCategory.BuildMenu, true);
        this.allowTooltipsBySelectionCategory.Add(SelectionCategory.RoomForBuild, false);
        this.allowTooltipsBySelectionCategory.Add(SelectionCategory.Module, false);

        // Any pane already visible is hidden instantly, so no pane is on screen before a category
        // is applied.
        foreach (var kvp in this.panelBySelectionCategory)
        {
            if (kvp.Value.IsVisible)
            {
                kvp.Value.Hide(true);
            }
        }

        yield return base.OnLoad();
    }

    private void OnSelectionCategoryChanged(SelectionCategoryData newCategoryData)
    {
        // For BuildMenu the map holds true, so NoOverroll becomes false; an unmapped category such
        // as Nothing falls to the else branch and sets NoOverroll true.
        if (this.allowTooltipsBySelectionCategory.ContainsKey(newCategoryData.Category))
        {
            this.AgeTransform.NoOverroll = !this.allowTooltipsBySelectionCategory[newCategoryData.Category];
        }
        else
        {
            this.AgeTransform.NoOverroll = true;
        }

        foreach (var kvp in this.panelBySelectionCategory)
        {
            if (kvp.Key == newCategoryData.Category)
            {
                // A pane that is already visible or still hiding is not shown again here.
                if (!kvp.Value.IsVisible && !kvp.Value.IsHiding)
                {
                    kvp.Value.Show();
                }
            }
            else if (kvp.Value.IsVisible)
            {
                // A pane still animating in is told to hide after its show finishes instead of
                // being cut off mid-show.
                if (kvp.Value.IsShowing)
                {
                    kvp.Value.HideWhenFinishedShowing(false);
                }
                else
                {
                    kvp.Value.Hide(false);
                }
            }
        }

        // The container is only assigned in OnLoad, so it can still be null if a category is
        // applied earlier.
        if (this.worldPosGuiContainer != null)
        {
            if (newCategoryData.Category == SelectionCategory.BuildMenu
                || newCategoryData.Category == SelectionCategory.RoomForBuild
                || newCategoryData.Category == SelectionCategory.Module)
            {
                this.worldPosGuiContainer.Visible = false;
            }
            else
            {
                this.worldPosGuiContainer.Visible = true;
            }
        }
    }

    private void OnRoomSelectionChanged(Room selectedRoom)
    {
        this.RefreshContent();
    }

    private void OnDungeonFIDSChanged()
    {
        this.RefreshContent();
    }

    private IEnumerator DoUpdate()
    {
        this.doUpdate = true;
        while (this.doUpdate)
        {
            // While the category is Nothing, no pane maps to it, so reapplying it hides every
            // visible pane, sets NoOverroll and shows the world container. Because the initial
            // pane maps to RoomForMove, this check stays true and the category is reapplied every
            // frame.
            if (this.selectableManager.CurrentCategory.Category == SelectionCategory.Nothing && !this.constructionModeInitialPane.IsVisible)
            {
                this.OnSelectionCategoryChanged(this.selectableManager.CurrentCategory);
            }

            // Waits one frame before checking again.
            yield return null;
        }
    }
}
