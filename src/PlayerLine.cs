/*
 * Drives one row of the other-players list, which offers resource gifts, automatic transfer
 * toggles, hero transfer and kicking, all aimed at one bound player. Bind records the player ID
 * and name. RefreshContent redraws the row from the local player's stocks and the network manager,
 * and the click handlers send requests that target PlayerID. Start subscribes to game phase
 * changes so the hero transfer button follows the phase between refreshes, and OnDestroy removes
 * that subscription. Bind must run before RefreshContent, because RefreshContent relies on the
 * network manager and the name that Bind sets.
 */
using UnityEngine;
using System;
using Cyrotor.Unity.Framework;

public class PlayerLine : MonoBehaviour
{
    /// <summary>
    /// Target of every transfer, toggle and kick issued from this row. Unbind sets it back to 0.
    /// </summary>
    public ulong PlayerID { get; private set; }

    [SerializeField]
    private AgePrimitiveLabel playerNameLabel;
    [SerializeField]
    private Color hostNameColor;
    [SerializeField]
    private AgeControlButton[] transferIndustryButtons;
    [SerializeField]
    private AgeControlButton[] transferScienceButtons;
    [SerializeField]
    private AgeControlButton[] transferFoodButtons;
    [SerializeField]
    private AgePrimitiveImage pingIcon;
    [SerializeField]
    private PingRank[] pingRanks;
    [SerializeField]
    private AgeTransform kickButtonAgeTfm;
    [SerializeField]
    private AgeTransform transferHeroButtonAgeTfm;
    [SerializeField]
    private AgeTooltip transferHeroButtonTooltip;
    [SerializeField]
    private AgeControlToggle industryAutoTransferToggle;
    [SerializeField]
    private AgeControlToggle foodAutoTransferToggle;
    [SerializeField]
    private AgeControlToggle scienceAutoTransferToggle;
    
    private string playerName;
    private GameNetworkManager gameNetManager;
    private IGameEventService gameEventService;
    private IInputService inputService;
    private SelectableManager selectableManager;

    public void Bind(ulong playerID)
    {
        // Fetched lazily here so that RefreshContent, which uses it, still works when Bind and
        // RefreshContent run before Start.
        if (gameNetManager == null)
        {
            gameNetManager = SingletonManager.Get<GameNetworkManager>();
        }
        PlayerID = playerID;
        playerName = gameNetManager.GetPlayerName(playerID);
    }

    public void Unbind()
    {
        PlayerID = 0;
    }

    void Start()
    {
        // These services are used only by the phase listener and the hero transfer click handler.
        inputService = Services.GetService<IInputService>();
        gameEventService = Services.GetService<IGameEventService>();
        gameEventService.OnGamePhaseChanged += new GamePhaseChangedEventHandler(RefreshTransferHeroButton);
        selectableManager = SingletonManager.Get<SelectableManager>();
    }

    void OnDestroy()
    {
        if (gameEventService != null)
        {
            // Removing a new delegate for the same method and target detaches the handler added in
            // Start. The null check covers an object destroyed before Start ran.
            gameEventService.OnGamePhaseChanged -= new GamePhaseChangedEventHandler(RefreshTransferHeroButton);
        }
    }

    public void RefreshContent()
    {
        // The tooltip template gets the player name once. Each button below then fills $amount and
        // $FIDS in its own copy.
        string transferFIDSTooltip = AgeLocalizer.Instance.LocalizeString("%TransferFIDSToPlayerTooltip").Replace("$player", playerName);
        string localizedIndustryName = AgeLocalizer.Instance.LocalizeString("%FIDS_Industry_Colorized");
        string localizedScienceName = AgeLocalizer.Instance.LocalizeString("%FIDS_Science_Colorized");
        string localizedFoodName = AgeLocalizer.Instance.LocalizeString("%FIDS_Food_Colorized");


        playerNameLabel.Text = playerName;
        // Only the host's name receives the configured tint.
        if (gameNetManager.GetServerPlayerID() == PlayerID)
        {
            playerNameLabel.TintColor = this.hostNameColor;
        }

        for (int i = 0; i < transferIndustryButtons.Length; i++)
        {
            AgeControlButton button = this.transferIndustryButtons[i];
            int quantity = GetButtonQuantity(button);
            // A button is enabled only when the whole units of stock cover its amount. With 10 on
            // the button, a stock of 12.7 floors to 12 and enables it, while 9.9 floors to 9 and
            // disables it.
            button.AgeTransform.Enable = Mathf.Floor(Player.LocalPlayer.IndustryStock) >= quantity;
            button.AgeTransform.AgeTooltip.Content = transferFIDSTooltip.Replace("$amount", quantity.ToString()).Replace("$FIDS", localizedIndustryName);
        }

        for (int i = 0; i < transferScienceButtons.Length; i++)
        {
            AgeControlButton button = this.transferScienceButtons[i];
            int quantity = GetButtonQuantity(button);
            button.AgeTransform.Enable = Mathf.Floor(Player.LocalPlayer.ScienceStock) >= quantity;
            button.AgeTransform.AgeTooltip.Content = transferFIDSTooltip.Replace("$amount", quantity.ToString()).Replace("$FIDS", localizedScienceName);
        }

        for (int i = 0; i < transferFoodButtons.Length; i++)
        {
            AgeControlButton button = this.transferFoodButtons[i];
            int quantity = GetButtonQuantity(button);
            button.AgeTransform.Enable = Mathf.Floor(Player.LocalPlayer.FoodStock) >= quantity;
            button.AgeTransform.AgeTooltip.Content = transferFIDSTooltip.Replace("$amount", quantity.ToString()).Replace("$FIDS", localizedFoodName);
        }

        // The kick button is enabled only when this client is the server.
        kickButtonAgeTfm.Enable = this.gameNetManager.IsServer();

        RefreshTransferHeroButton();

        // A toggle is on when the local player's auto-transfer map has an entry for that resource
        // pointing at this row's player. A missing key reads as off.
        industryAutoTransferToggle.State = Player.LocalPlayer.FIDSAutoTransferPlayerIDs.ContainsKey(FIDS.Industry) && Player.LocalPlayer.FIDSAutoTransferPlayerIDs[FIDS.Industry] == PlayerID;
        foodAutoTransferToggle.State = Player.LocalPlayer.FIDSAutoTransferPlayerIDs.ContainsKey(FIDS.Food) && Player.LocalPlayer.FIDSAutoTransferPlayerIDs[FIDS.Food] == PlayerID;
        scienceAutoTransferToggle.State = Player.LocalPlayer.FIDSAutoTransferPlayerIDs.ContainsKey(FIDS.Science) && Player.LocalPlayer.FIDSAutoTransferPlayerIDs[FIDS.Science] == PlayerID;

        PingUpdate();
    }

    /// <summary>
    /// Three states are checked in this order: no selection list disables the button, then the
    /// action phase disables it, and otherwise it is enabled. Each state sets its own tooltip key.
    /// </summary>
    private void RefreshTransferHeroButton()
    {
        if (Hero.SelectedHeroes == null)
        {
            transferHeroButtonAgeTfm.Enable = false;
            transferHeroButtonTooltip.Content = "%NoHeroSelected";
        }
        else if (SingletonManager.Get<Dungeon>().CurrentGamePhase == GamePhase.Action)
        {
            transferHeroButtonAgeTfm.Enable = false;
            transferHeroButtonTooltip.Content = "%CantTransferHeroDuringAction";
        }
        else
        {
            transferHeroButtonAgeTfm.Enable = true;
            transferHeroButtonTooltip.Content = "%HeroTransferDescription";
        }
    }

    /// <summary>
    /// Each transfer handler reads the amount from the clicked button, so one handler serves every
    /// button of a resource.
    /// </summary>
    private void OnTransferIndustry(GameObject obj)
    {
        int quantity = GetButtonQuantity(obj.GetComponent<AgeControlButton>());
        Player.LocalPlayer.SendFIDSToPlayer(quantity, FIDS.Industry, PlayerID);
    }

    private void OnTransferScience(GameObject obj)
    {
        int quantity = GetButtonQuantity(obj.GetComponent<AgeControlButton>());
        Player.LocalPlayer.SendFIDSToPlayer(quantity, FIDS.Science, PlayerID);
    }
    private void OnTransferFood(GameObject obj)
    {
        int quantity = GetButtonQuantity(obj.GetComponent<AgeControlButton>());
        Player.LocalPlayer.SendFIDSToPlayer(quantity, FIDS.Food, PlayerID);
    }

    /// <summary>
    /// The toggle is delegated to the local player. The toggle's displayed state is recomputed on
    /// the next RefreshContent.
    /// </summary>
    private void OnAutoTransferIndustry(GameObject obj)
    {
        Player.LocalPlayer.ToggleFIDSAutoTransferPlayerID(FIDS.Industry, PlayerID);
    }

    private void OnAutoTransferScience(GameObject obj)
    {
        Player.LocalPlayer.ToggleFIDSAutoTransferPlayerID(FIDS.Science, PlayerID);
    }

    private void OnAutoTransferFood(GameObject obj)
    {
        Player.LocalPlayer.ToggleFIDSAutoTransferPlayerID(FIDS.Food, PlayerID);
    }

    /// <summary>
    /// Parses the amount stored in the button's activation data. A missing button, or text that is
    /// not an integer, yields Int32.MaxValue, so RefreshContent enables such a button only if the
    /// floored stock reaches that value.
    /// </summary>
    private int GetButtonQuantity(AgeControlButton transferButton)
    {
        int quantity;
        if (transferButton != null && Int32.TryParse(transferButton.OnActivateData, out quantity))
        {
            return quantity;
        }

        return Int32.MaxValue;
    }

    private void OnHeroTransferButtonClick(GameObject obj)
    {
        if (Hero.SelectedHeroes != null && Hero.SelectedHeroes.Count > 0)
        {
            // The heroes are copied to an array before being given away, so the loop runs over a
            // fixed list even if giving a hero changes the selection.
            Hero[] selectedHeroes = Hero.SelectedHeroes.ToArray();

            foreach (Hero hero in selectedHeroes)
            {
                hero.GiveToPlayer(PlayerID, true);
            }

            // With keyboard and mouse, selection switches to room-for-move mode. If the selection
            // has emptied, the first active recruited hero is then selected.
            if (inputService.CurrentControlScheme == ControlScheme.KeyboardMouse)
            {
                selectableManager.SetCategory(SelectionCategory.RoomForMove);

                if (Hero.SelectedHeroes.Count == 0 && Hero.LocalPlayerActiveRecruitedHeroes.Count > 0)
                {
                    Hero.LocalPlayerActiveRecruitedHeroes[0].Select();
                }
            }
        }
    }

    private void OnKickButtonClick(GameObject obj)
    {
        // Repeats the server check used to enable the button, so the kick request is only made on
        // the server.
        if (!this.gameNetManager.IsServer())
        {
            return;
        }

        RequesterPanel requesterPanel = SingletonManager.Get<RequesterPanel>();
        // The kick waits for confirmation. Only a Yes answer reaches KickPlayer; No, or escape
        // (which the requester treats as No), does nothing.
        requesterPanel.Display(AgeLocalizer.Instance.LocalizeString("%KickPlayerFromGameConfirmationMessage").Replace("$PlayerName", playerName),
            (RequesterPanel.Result result) =>
            {
                if (result == RequesterPanel.Result.Yes)
                {
                    this.gameNetManager.KickPlayer(PlayerID, PlayerKickReason.InGame);
                }
            }, RequesterPanel.ButtonsMode.YesNo);
    }

    #region ping
    /// <summary>
    /// Band set in the inspector: maxLag is the upper bound of lag for this color, and a negative
    /// maxLag matches any lag.
    /// </summary>
    [System.Serializable]
    struct PingRank
    {
        public float maxLag;

        public Color color;
    }

    /// <summary>
    /// Tints the ping icon with the first rank whose bound covers the player's average lag. With
    /// ranks of 50, 150 and -1, a lag of 120 picks the second rank, and a lag of 400 falls through
    /// to the catch-all third rank. If no rank matches, the tint is left unchanged.
    /// </summary>
    private void PingUpdate()
    {
        float lag = gameNetManager.GetAverageLagForPlayer(PlayerID);

        // From here, we do not really care about the corresponding ms value, as it is just to know how much better one connection is than another.
        for (int i = 0; i < pingRanks.Length; i++)
        {
            PingRank r = pingRanks[i];
            if (lag <= r.maxLag ||((r.maxLag < 0)))
            {
                pingIcon.TintColor = r.color;
                break;
            }
        }
    }
    #endregion ping
}
