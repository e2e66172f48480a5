/*
 * Drives one row of a resource and hero transfer view aimed at one other player. Bind clears the
 * previous hero entries, records the player, numbers the row's TransferResourceSelectable children
 * and subscribes RefreshContent to hero list changes. Unbind removes that subscription and clears
 * the player. RefreshContent enables the gift buttons from the local stocks, rebuilds and centres
 * the table of heroes that can be given, and updates the ping tint. Giving a hero takes two steps:
 * OnTransferHero keeps the chosen hero in heroToGive and asks for confirmation, then
 * OnGiveHeroConfirmResult acts on the answer.
 */
using UnityEngine;
using System;
using Cyrotor.Unity.Framework;

public class PlayerTransferLine : MonoBehaviour
{
    public ulong PlayerID { get; private set; }

    public string PlayerName
    {
        get
        {
            return playerName;
        }

        // The private setter discards any value, so the name comes only from the field that Bind
        // fills.
        private set
        {
        }
    }

    public AgeTransform PlayerHighlight
    {
        get
        {
            return playerHighlight;
        }

        private set
        {
        }
    }

    [SerializeField]
    private AgeTransform playerHighlight;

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
    private AgeTransform transferableHeroesTable;
    [SerializeField]
    private Transform transferableHeroPrefab;

    private string playerName;
    private GameNetworkManager gameNetManager;
    /// <summary>
    /// Hero waiting for confirmation between OnTransferHero and OnGiveHeroConfirmResult.
    /// </summary>
    private Hero heroToGive;

    public void Bind(ulong playerID, int lineNumber)
    {
        this.heroToGive = null;
        // Hero entries left over from an earlier binding are unbound before this row is reused.
        for (int i = 0; i < transferableHeroesTable.GetChildren().Count; i++)
        {
            TransferableHero hero = transferableHeroesTable.GetChildren()[i].GetComponent<TransferableHero>();
            hero.Unbind();
        }

        if (gameNetManager == null)
        {
            gameNetManager = SingletonManager.Get<GameNetworkManager>();
        }
        PlayerID = playerID;
        playerName = gameNetManager.GetPlayerName(playerID);

        // Every resource selectable in the row is told which line it belongs to.
        TransferResourceSelectable[] resourceSelectables = this.GetComponentsInChildren<TransferResourceSelectable>();
        for (int i = 0; i < resourceSelectables.Length; i++)
        {
            resourceSelectables[i].LineNumber = lineNumber;
        }

        // Hero list changes redraw the row while it is bound. Unbind removes this handler by
        // passing an equal delegate.
        Services.GetService<IGameEventService>().OnHeroListChanged += new HeroListChangedEventHandler(RefreshContent);
    }

    public void Unbind()
    {
        Services.GetService<IGameEventService>().OnHeroListChanged -= new HeroListChangedEventHandler(RefreshContent);

        playerName = string.Empty;
        PlayerID = 0;
    }

    public void RefreshContent()
    {
        playerNameLabel.Text = playerName;
        if (gameNetManager.GetServerPlayerID() == PlayerID)
        {
            playerNameLabel.TintColor = this.hostNameColor;
        }

        for (int i = 0; i < transferIndustryButtons.Length; i++)
        {
            AgeControlButton button = this.transferIndustryButtons[i];
            int quantity = GetButtonQuantity(button);
            // Same rule as for the other resources: a button is enabled only when the floored
            // stock covers its amount. For example, floor(4.5) = 4, which is below a button amount
            // of 5.
            button.AgeTransform.Enable = Mathf.Floor(Player.LocalPlayer.IndustryStock) >= quantity;
        }

        for (int i = 0; i < transferScienceButtons.Length; i++)
        {
            AgeControlButton button = this.transferScienceButtons[i];
            int quantity = GetButtonQuantity(button);
            button.AgeTransform.Enable = Mathf.Floor(Player.LocalPlayer.ScienceStock) >= quantity;
        }

        for (int i = 0; i < transferFoodButtons.Length; i++)
        {
            AgeControlButton button = this.transferFoodButtons[i];
            int quantity = GetButtonQuantity(button);
            button.AgeTransform.Enable = Mathf.Floor(Player.LocalPlayer.FoodStock) >= quantity;
        }

        // Width is zeroed before the table is refilled and arranged. The table is then shifted
        // left by half its resulting width, so a table 300 wide gets an offset of -150, which
        // centres it on its anchor.
        transferableHeroesTable.Width = 0;
        transferableHeroesTable.ReserveChildren(Hero.LocalPlayerActiveRecruitedHeroes.Count, this.transferableHeroPrefab, "PlayerFIDSTransferLine");
        transferableHeroesTable.RefreshChildrenIList(Hero.LocalPlayerActiveRecruitedHeroes, RefreshTransferableHero, true);
        transferableHeroesTable.ArrangeChildren();
        transferableHeroesTable.PixelOffsetLeft = -0.5f * transferableHeroesTable.Width;

        PingUpdate();
    }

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

    private void OnTransferHero(GameObject obj)
    {
        AgeControlButton button = obj.GetComponent<AgeControlButton>();
        // The hero comes from the clicked button's activation object and is held until the
        // confirmation answer arrives.
        this.heroToGive = button.OnActivateDataObject as Hero;

        // The localized text takes the hero's name as {0} and the player's name as {1}.
        string requestMsg = string.Format(AgeLocalizer.Instance.LocalizeString("%GiveHeroConfirm"), this.heroToGive.LocalizedName, this.playerName);
        SingletonManager.Get<RequesterPanel>().Display(requestMsg, this.OnGiveHeroConfirmResult, RequesterPanel.ButtonsMode.YesNo);
    }

    /// <summary>
    /// A missing button or an unparseable amount gives Int32.MaxValue, which keeps the matching
    /// button disabled unless the floored stock reaches that value.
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

    /// <summary>
    /// Only Yes gives the hero away. Whatever the answer, if nothing is selected afterwards and the
    /// local player still has an active recruited hero, the first one is selected.
    /// </summary>
    private void OnGiveHeroConfirmResult(RequesterPanel.Result result)
    {
        if (result == RequesterPanel.Result.Yes)
        {
            this.heroToGive.GiveToPlayer(PlayerID);
            this.heroToGive = null;
        }

        if (Hero.SelectedHeroes.Count == 0 && Hero.LocalPlayerActiveRecruitedHeroes.Count > 0)
        {
            Hero.LocalPlayerActiveRecruitedHeroes[0].Select();
        }
    }

    #region ping
    [System.Serializable]
    struct PingRank
    {
        public float maxLag;

        public Color color;
    }

    /// <summary>
    /// Picks the first rank whose maxLag is at least the lag, with a negative maxLag matching any
    /// lag. No match leaves the tint as it was.
    /// </summary>
    private void PingUpdate()
    {
        float lag = gameNetManager.GetAverageLagForPlayer(PlayerID);

        // From here, we do not really care about the corresponding ms value, as it is just to know how much better one connection is than another.
        for (int i = 0; i < pingRanks.Length; i++)
        {
            PingRank r = pingRanks[i];
            if (lag <= r.maxLag || (r.maxLag < 0))
            {
                pingIcon.TintColor = r.color;
                break;
            }
        }
    }
    #endregion ping

    private void RefreshTransferableHero(AgeTransform tableItem, Hero hero, int index)
    {
        TransferableHero transferableHero = tableItem.GetComponent<TransferableHero>();
        transferableHero.Bind(hero,  this.gameObject);
        transferableHero.RefreshContent();
    }
}
