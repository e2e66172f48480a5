/*
 * Shows a recruitment popup for one hero. It uses the shared DialogPanel for the hero's speech and
 * keeps the popup on the hero's screen position. Its food cost label is tinted by whether the
 * local player can afford the hero and whether the hero cap is reached. Display must run first,
 * because the room and the label both come from the stored hero. OnShow and OnHide pair the FIDS
 * subscription and the world-container visibility. A recruit click or Submit recruits the hero and
 * closes, and ClosePanel clears the hero and hides the dialog.
 */
using UnityEngine;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class HeroRecruitmentPanel : PopupMenuPanelRoom
{
    #region Exposed to inspector

    [SerializeField]
    private AgePrimitiveLabel foodCostLabel;

    #endregion Exposed to inspector

    #region Private vars
    private Hero hero;
    private IInputService inputManager;

    // World GUI container
    private AgeTransform worldPosGuiContainer;

    #endregion Private vars

    #region Cache

    protected override Room GetRoom()
    {
        // The room comes only from the stored hero, so it is null before Display and again after
        // ClosePanel.
        return hero != null ? hero.RoomElement.ParentRoom : null;
    }

    #endregion Cache

    #region Public API

    public void Display(Hero hero, string heroSpeech)
    {
        // Store hero
        this.hero = hero;

        // This has to follow the assignment above, because GetRoom reads the field. If the hero
        // has no room, the method logs and returns without showing, and the hero stays stored.
        Room room = GetRoom();
        if (room == null)
        {
            Diagnostics.LogError("Cant find room to display HeroRecruitmentPanel");
            return;
        }

        DialogPanel dialogPanel = SingletonManager.Get<DialogPanel>();
        dialogPanel.Display(heroSpeech, hero.transform, Vector2.zero, room.CenterPosition);

        // Ties the popup's screen position to the hero's transform; OnHide sets it back to null.
        GetComponent<GameToScreenPositionSync>().GameEntityTfm = this.hero.transform;

        ShowWhenFinishedHiding();
    }

    /// <summary>
    /// Update the food cost label
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        if (this.hero == null)
        {
            Diagnostics.LogError("Trying to refresh the HeroRecruitmentPanel while there's no hero attached to it");
            return;
        }

        float foodCost = this.hero.GetHiringFoodCost();
        foodCostLabel.Text = foodCost.ToString();
        // Red (not enough food) is checked before grey (hero cap reached), and green needs both
        // checks to pass. Example: cost 30 with a stock of 20 gives red even when the cap is also
        // reached.
        if (Player.LocalPlayer.FoodStock < foodCost)
            foodCostLabel.TintColor = Color.red;
        else if (Hero.LocalPlayerActiveRecruitedHeroes.Count >= GameConfig.GetGameConfig().PlayerMaxHeroCount.GetValue(null))
            foodCostLabel.TintColor = Color.grey;
        else
            foodCostLabel.TintColor = Color.green;
    }

    /// <summary>
    /// Close the panel
    /// </summary>
    public override void ClosePanel()
    {
        base.ClosePanel();

        // Cleared after the base close, so a later RefreshContent only logs an error until Display
        // runs again.
        this.hero = null;
        DialogPanel dialogPanel = SingletonManager.Get<DialogPanel>();
        dialogPanel.Hide();
    }
    #endregion Public API

    #region Overrides
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // Refreshes happen on FIDS changes only while shown; OnHide removes this same handler.
        gameEventManager.OnDungeonFIDSChanged += OnDungeonFIDSChanged;

        // The container is null until OnLoad has fetched it. It is hidden while the popup shows,
        // and OnHide restores it.
        if (worldPosGuiContainer != null)
            worldPosGuiContainer.Visible = false;

        RefreshContent();
    }
    protected override IEnumerator OnHide(bool instant)
    {
        // Unsync from world
        GetComponent<GameToScreenPositionSync>().GameEntityTfm = null;

        gameEventManager.OnDungeonFIDSChanged -= OnDungeonFIDSChanged;

        if (worldPosGuiContainer != null)
            worldPosGuiContainer.Visible = true;

        yield return base.OnHide(instant);

        // Unregistration waits until the base hide coroutine has finished.
        PopupMenuPanel.UnregisterPopupMenuPanel(this);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        // World pos containers
        worldPosGuiContainer = SingletonManager.Get<MainGameScreen>().WorldPosGUIContainer.GetComponent<AgeTransform>();
    }
    #endregion Overrides

    #region Listeners / Behaviors

    private void OnRecruitButtonClick()
    {
        // Recruit must run before ClosePanel, since ClosePanel sets hero to null.
        this.hero.Recruit(true, true, true);
        ClosePanel();
    }

    private void OnIgnoreButtonClick()
    {
        ClosePanel();
    }

    /// <summary>
    /// Listener when the dungeon FIDS change.
    /// </summary>
    private void OnDungeonFIDSChanged()
    {
        RefreshContent();
    }

    public override void OnEscapeBehavior()
    {
        ClosePanel();
    }
    #endregion Listeners / Behaviors

    #region Update
    void Update()
    {
        if (IsVisible == false)
            return;

        // The input service is fetched on the first visible frame and kept; pressing Submit acts
        // like the recruit button.
        if (inputManager == null)
            inputManager = Services.GetService<IInputService>();

        if (inputManager.GetControlDown(Control.Submit))
        {
            OnRecruitButtonClick();
        }
    }
    #endregion Update
}
