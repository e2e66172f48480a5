/*
 * Displays one lobby seat on the multiplayer game-selection screen: who holds it, whether they are
 * ready, and the hero they picked, with portrait, archetype, stat bars and record counts.
 * RefreshContent reads the seat's player from the session, which it casts to SessionSteam for
 * lobby member data and lobby data. It then passes the chosen hero to UpdateHero. UpdateHero draws
 * the hero and keeps the GameSelectionPanel's hero items in step by unselecting the previous hero
 * and confirming the new one for this SlotIndex. Stat bars are scaled against maxima that are
 * computed once and shared by every slot through static fields. Kicking a player goes through a
 * yes/no requester before GameNetworkManager is asked to remove them.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Networking;
using UnityEngine;
using Cyrotor.Unity.XboxOne;

public class CompetitorSlot : MonoBehaviour
{
    // Properties
    public event Action<bool> OnOwnerHumanityChanged;

    // Fields
    [SerializeField]
    private AgePrimitiveImage heroPortrait;

    [SerializeField]
    private AgePrimitiveLabel playerNameLabel;

    [SerializeField]
    private AgeControlToggle playerReadyToggle;

    /// <summary>
    /// One marker per seat index; SetSlotIndex shows only the entry whose index equals the slot
    /// index.
    /// </summary>
    [SerializeField]
    private AgeTransform[] slotNumbers;

    [SerializeField]
    private AgeTransform heroStats;

    [SerializeField]
    private AgePrimitiveLabel heroNameLbl;

    [SerializeField]
    private AgePrimitiveLabel heroArchetypeLbl;

    [SerializeField]
    private AgeTransform damagesStatBar;

    [SerializeField]
    private AgeTransform lifeStatBar;

    [SerializeField]
    private AgeTransform speedStatBar;

    [SerializeField]
    private AgeTransform witStatBar;

    [SerializeField]
    private AgePrimitiveLabel recruitCountLbl;

    [SerializeField]
    private AgePrimitiveLabel deathCountLbl;

    [SerializeField]
    private AgePrimitiveLabel victoryCountLbl;

    [SerializeField]
    private AgeTransform imageAnim;

    [SerializeField]
    private AgeControlButton kickButton;

    [SerializeField]
    private AgeControlButton inviteButton;

    [SerializeField]
    private AgePrimitiveImage weaponCategoryIcon;

    /// <summary>
    /// UpdateHero puts this texture in the weapon icon before searching for a weapon, so a hero
    /// without a weapon slot shows nothing there.
    /// </summary>
    [SerializeField]
    private Texture2D transparentImage;

    /// <summary>
    /// Fetched lazily from SingletonManager by RefreshContent or UpdateHero; the kick handlers use
    /// it directly and rely on one of those having run first.
    /// </summary>
    private GameSelectionPanel gameSelectionPanel;

    private string _playerName;
    private bool competitorIsHuman;
    /// <summary>
    /// ulong.MaxValue means no player id has been parsed for this seat yet; both kick handlers
    /// refuse to act while it holds that value.
    /// </summary>
    private ulong playerID = ulong.MaxValue;
    private ISessionService sessionService;
    private IXboxUserService xboxUserService;
    private IXboxNetworkService xboxNetworkService;
    /// <summary>
    /// Config name of the hero currently drawn; null or empty means no hero yet, which UpdateHero
    /// treats as the random hero when unselecting.
    /// </summary>
    private StaticString heroName;

    /// <summary>
    /// Static, so the maxima are computed by the first slot that needs them and reused by every
    /// slot afterwards.
    /// </summary>
    private static bool heroesMaxStatsComputed;
    private static float maxDamagesStat, maxLifeStat, maxSpeedStat, maxWitStat;

    private static int pageHeroCount;
    
    /// <summary>
    /// The setter formats the gamertag for the label's font and appends "*" when the session owner
    /// id equals playerID, so playerID must be assigned first, as RefreshContent does.
    /// </summary>
    private string playerName
    {
        get
        {
            return this._playerName;
        }
        set
        {
            this._playerName = value;
            if (this.playerNameLabel != null)
            {
                string name = XboxOneManager.FormatGamertag(this._playerName, this.playerNameLabel.Font);
                this.playerNameLabel.Text = name + ((((SessionSteam)this.sessionService.Session).GetOwnerId() == this.playerID) ? "*" : string.Empty);
            }
        }
    }

    /// <summary>
    /// Scans every selectable hero's HeroConfig and keeps the largest value of each stat. The
    /// maxima start at 0 and only grow. Example: damage stats 3, 5 and 4 give maxDamagesStat 5, so
    /// a hero with damage 4 later fills an 80% bar.
    /// </summary>
    private static void AssetHeroesMaxStatsComputed()
    {
        HeroConfig hc;
        HeroGameStatsData[] heroesData;

        if (CompetitorSlot.heroesMaxStatsComputed)
        {
            return;
        }

        var db = Databases.GetDatabase<HeroConfig>();
        
        heroesData = UserProfile.GetSelectableHeroes();
        
        foreach (var heroData in heroesData)
        {
            hc = db.GetValue(heroData.ConfigName);
            maxDamagesStat = Mathf.Max(maxDamagesStat, hc.GetDamagesStat());
            maxLifeStat = Mathf.Max(maxLifeStat, hc.GetLifeStat());
            maxSpeedStat = Mathf.Max(maxSpeedStat, hc.GetSpeedStat());
            maxWitStat = Mathf.Max(maxWitStat, hc.GetWitStat());
        }

        CompetitorSlot.heroesMaxStatsComputed = true;
    }

    public bool CompetitorIsHuman
    {
        get
        {
            return this.competitorIsHuman;
        }
        // The event below fires even when the stored value did not change, so listeners hear about
        // every refresh.
        private set
        {
            if (value != this.competitorIsHuman)
            {
                this.competitorIsHuman = value;
            }
            if (this.OnOwnerHumanityChanged != null)
            {
                this.OnOwnerHumanityChanged(this.competitorIsHuman);
            }
        }
    }

    public bool CompetitorIsLocalOwner { get; private set; }

    public int SlotIndex { get; private set; }

    private void Awake()
    {
        this.sessionService = Services.GetService<ISessionService>();
    }

    /// <summary>
    /// For example, slot 2 with four markers leaves only slotNumbers[2] visible. Kick and invite
    /// buttons are hidden here so that RefreshContent can re-show only the one that applies.
    /// </summary>
    public void SetSlotIndex(int slotIndex)
    {
        this.SlotIndex = slotIndex;

        for (int i = 0; i < this.slotNumbers.Length; i++)
        {
            this.slotNumbers[i].Visible = (i == slotIndex);
        }

        if (this.kickButton != null)
        {
            this.kickButton.AgeTransform.Visible = false;
        }

        if (this.inviteButton != null)
        {
            this.inviteButton.AgeTransform.Visible = false;
        }
    }

    /// <summary>
    /// Resets the seat's visuals, then fills them from the session. An empty player id is an open
    /// seat: the hero is released and the invite button is shown. Otherwise the player's id, ready
    /// flag, name and hero are read. If the session service or session is missing, or the session
    /// is not opened, the method stops early and leaves the name and ready toggle hidden.
    /// </summary>
    public void RefreshContent(int slotIndex)
    {
        string username = string.Empty;
        string selectedHeroName = string.Empty;
        bool isReady = false;

        if (this.gameSelectionPanel == null)
        {
            this.gameSelectionPanel = SingletonManager.Get<GameSelectionPanel>();
        }

        // Hiding these before any session check means an early return leaves a blank seat instead
        // of stale data from the previous occupant.
        if (this.playerNameLabel != null)
        {
            this.playerNameLabel.AgeTransform.Visible = false;
        }

        if (this.playerReadyToggle != null)
        {
            this.playerReadyToggle.AgeTransform.Visible = false;
            this.playerReadyToggle.AgeTransform.Enable = false;
        }

        this.CompetitorIsLocalOwner = false;

        this.SetSlotIndex(slotIndex);

        if (this.sessionService == null)
        {
            Diagnostics.LogError("Session service is null!");
            return;
        }

        if (this.sessionService.Session == null)
        {
            Diagnostics.LogError("Session is null!");
            return;
        }

        if (!this.sessionService.Session.IsOpened)
        {
            Diagnostics.LogWarning("Session is not opened!");
            return;
        }

        // The session stores the seat's player id as a string; null or empty means nobody holds
        // the seat.
        username = this.sessionService.Session.GetPlayerIdFromSlotIndex(slotIndex);
        if (string.IsNullOrEmpty(username))
        {
            this.CompetitorIsHuman = false;
            this.CompetitorIsLocalOwner = false;
            
            if (this.playerNameLabel != null)
            {
                this.playerNameLabel.AgeTransform.Visible = false;
            }

            // Localization key shown in place of a hero name for an open seat.
            heroNameLbl.Text = "%CompetitorSlotOpen";
            heroArchetypeLbl.AgeTransform.Visible = false;
            heroPortrait.AgeTransform.Visible = false;
            heroStats.Visible = false;
            slotNumbers[slotIndex].Visible = false;

            // Releases the hero item this seat last confirmed so the panel no longer shows it as
            // taken by this SlotIndex.
            if (!string.IsNullOrEmpty((string)heroName))
            {
                // Reset previous selected hero item
                this.gameSelectionPanel.HeroSelectionItemsByHeroName[this.heroName].ConfirmUnselect(this.SlotIndex);
                this.heroName = null;
            }

            // Display invitation button if player slot is still free
            if (this.inviteButton != null)
            {
                this.inviteButton.AgeTransform.Visible = true;
            }
        }
        else
        {
            // A non-empty id means an occupied seat; CompetitorIsLocalOwner is set to true further
            // down only if the id matches the session's own user.
            this.CompetitorIsHuman = true;
            this.CompetitorIsLocalOwner = false;

            if (this.playerNameLabel != null)
            {
                this.playerNameLabel.AgeTransform.Visible = true;
            }

            heroArchetypeLbl.AgeTransform.Visible = true;

            try
            {
                // Convert.ToUInt64 throws on non-numeric or out-of-range text. The catch below
                // logs it, and playerID then keeps whatever value it had before.
                ulong playerId = Convert.ToUInt64(username);

                this.playerID = playerId;

                if (playerID == this.sessionService.Session.UserID)
                {
                    // Current session user
                    this.CompetitorIsLocalOwner = true;
                }

                // Ready state
                isReady = ((SessionSteam)this.sessionService.Session).GetLobbyMemberData<bool>(playerId, Session.MEMBERDATA_IS_READY);

                // Player name
                this.playerName = ((SessionSteam)this.sessionService.Session).GetPlayerName(playerId);
            }
            catch (Exception ex)
            {
                Diagnostics.LogError("Exception raised while retrieving player name: {0}\n{1}", new object[] { ex.Message, ex.StackTrace });
            }

            // A saved game reads the hero from lobby data keyed by the formatted player id; a new
            // game reads it from that player's member data.
            if (this.gameSelectionPanel.IsSavedMPGame)
            {
                // Selected hero
                string heroKey = string.Format(Session.LOBBYDATA_HERO_BY_PLAYER_ID, this.playerID);
                selectedHeroName = ((SessionSteam)this.sessionService.Session).GetLobbyDataString(heroKey);
            }
            else
            {
                selectedHeroName = ((SessionSteam)this.sessionService.Session).GetLobbyMemberData<string>(this.playerID, Session.MEMBERDATA_HERO);
            }

            /* We should not update hero selection after reception of first hero info.
             * Subsequent calls to this method will affect hero selection if we do not
             * guard selection with following condition.
             */
            if (!this.CompetitorIsLocalOwner || string.IsNullOrEmpty((string)this.heroName))
            {
                // An empty hero choice is shown as the random hero.
                if (string.IsNullOrEmpty(selectedHeroName))
                {
                    selectedHeroName = GameSelectionPanel.RandomHeroName;
                }

                // Hero's portrait
                HeroGameStatsData heroData = this.gameSelectionPanel.GetHeroStats(selectedHeroName);
                // Takes the normal, non-tooltip path, so the panel's selection bookkeeping is
                // updated for this seat.
                this.UpdateHero(heroData);
            }
            
            if (this.playerReadyToggle != null)
            {
                this.playerReadyToggle.AgeTransform.Visible = true;
                this.playerReadyToggle.State = isReady;
            }

            if (this.kickButton != null)
            {
                // Visible only to the host and never on the host's own seat.
                this.kickButton.AgeTransform.Visible = (this.sessionService.Session.IsHosting && !this.CompetitorIsLocalOwner);
            }
        }
    }

    /// <summary>
    /// Draws a hero's portrait, name, archetype, stat bars, record counts and weapon icon. Outside
    /// tooltipMode it also moves this seat's claim in the GameSelectionPanel from the previous hero
    /// to the new one. With tooltipMode true, only the visuals change and the selection bookkeeping
    /// is skipped.
    /// </summary>
    public void UpdateHero(HeroGameStatsData heroStats, bool tooltipMode = false)
    {
        if (!tooltipMode)
        {
            // The same hero again only needs its portrait re-shown; redoing the unselect and
            // select would change nothing.
            if (this.heroName == heroStats.ConfigName)
            {
                this.heroPortrait.AgeTransform.Visible = true;
                return;
            }

            // Reset previous selected hero item
            if (this.gameSelectionPanel == null)
            {
                this.gameSelectionPanel = SingletonManager.Get<GameSelectionPanel>();
            }
            // A seat with no hero yet is treated as holding the random hero, matching how
            // RefreshContent substitutes RandomHeroName for an empty choice.
            StaticString previousHeroName = string.IsNullOrEmpty((string)this.heroName) ? GameSelectionPanel.RandomHeroName : this.heroName;
            this.gameSelectionPanel.HeroSelectionItemsByHeroName[previousHeroName].ConfirmUnselect(this.SlotIndex);
        }
        
        this.heroName = heroStats.ConfigName;

        IGuiService guiService = Services.GetService<IGuiService>();
        GuiElement heroElement;
        // If no GUI element matches the hero name, the name label and portrait keep their previous
        // contents.
        if (guiService != null && this.heroName != null && guiService.GuiPanelHelper.TryGetGuiElement(this.heroName, out heroElement))
        {
            if (this.imageAnim != null)
            {
                this.imageAnim.StartAllModifiers(true, false);
            }

            this.heroNameLbl.Text = AgeLocalizer.Instance.LocalizeString(heroElement.Title);
            
            Texture2D heroPortrait;
            if (guiService.GuiPanelHelper.TryGetTextureFromIcon(heroElement, GuiPanel.IconSize.Large, out heroPortrait))
            {
                this.heroPortrait.Image = heroPortrait;
            }
        }

        this.heroPortrait.AgeTransform.Visible = true;
        this.weaponCategoryIcon.Image = transparentImage;

        // The random hero has no stats to show outside tooltips, so the stat block is hidden and
        // the archetype is cleared.
        if (!tooltipMode && this.heroName == GameSelectionPanel.RandomHeroName)
        {
            this.heroStats.Visible = false;
            this.heroArchetypeLbl.Text = string.Empty;
        }
        else
        {
            // Returning here also skips the selection bookkeeping at the end of the method.
            if (this.heroName == null)
            {
                return;
            }

            var database = Databases.GetDatabase<HeroConfig>();
            var heroConfig = database.GetValue(this.heroName);
            
            this.heroArchetypeLbl.Text = AgeLocalizer.Instance.LocalizeString(heroConfig.Archetype);

            // Makes sure the shared maxima exist before they are used as divisors below.
            CompetitorSlot.AssetHeroesMaxStatsComputed();
            // Each bar is the hero's stat as a percentage of the best selectable hero; for
            // example, life 6 against a maximum of 8 gives 75.
            this.damagesStatBar.PercentRight = 100f * heroConfig.GetDamagesStat() / CompetitorSlot.maxDamagesStat;
            this.lifeStatBar.PercentRight = 100f * heroConfig.GetLifeStat() / CompetitorSlot.maxLifeStat;
            this.speedStatBar.PercentRight = 100f * heroConfig.GetSpeedStat() / CompetitorSlot.maxSpeedStat;
            this.witStatBar.PercentRight = 100f * heroConfig.GetWitStat() / CompetitorSlot.maxWitStat;

            this.lifeStatBar.GetComponent<AgePrimitiveImage>().TintColor = new Color(0.707f, 0.679f, 0.324f, 1f);
            this.speedStatBar.GetComponent<AgePrimitiveImage>().TintColor = new Color(0.574f, 0.632f, 0.597f, 1f);
            this.damagesStatBar.GetComponent<AgePrimitiveImage>().TintColor = new Color(0.808f, 0.328f, 0.246f, 1f);
            this.witStatBar.GetComponent<AgePrimitiveImage>().TintColor = new Color(0.441f, 0.351f, 0.507f, 1f);

            this.recruitCountLbl.Text = heroStats.RecruitCount.ToString();
            this.deathCountLbl.Text = heroStats.DeathCount.ToString();
            this.victoryCountLbl.Text = heroStats.VictoryCount.ToString();

            // Only the first weapon-category slot with a type name is used. The loop stops there
            // even if no icon is found, which leaves the transparent image in place.
            if (heroConfig.EquipmentSlots != null)
            {
                for (int i = 0; i < heroConfig.EquipmentSlots.Length; ++i)
                {
                    EquipmentSlotConfig equipmentSlot = heroConfig.EquipmentSlots[i];
                    if (equipmentSlot.CategoryName == ItemHeroConfig.ItemHeroCategoryParameters.WeaponCategory
                        && !string.IsNullOrEmpty(equipmentSlot.TypeName))
                    {
                        GuiElement weaponElement;
                        if (guiService != null && guiService.GuiPanelHelper.TryGetGuiElement(equipmentSlot.TypeName, out weaponElement))
                        {
                            Texture2D weaponTexture;
                            if (guiService.GuiPanelHelper.TryGetTextureFromIcon(weaponElement, GuiPanel.IconSize.Tiny, out weaponTexture))
                            {
                                this.weaponCategoryIcon.Image = weaponTexture;
                            }
                        }
                        break;
                    }
                }
			}

            this.heroStats.Visible = true;
        }
        
        // Confirms the new hero's item for this seat if the panel has one, then reports the choice
        // to the panel under SlotIndex.
        if (!tooltipMode)
        {
            HeroSelectionItem heroSelectionItem;
            if (this.gameSelectionPanel.HeroSelectionItemsByHeroName.TryGetValue(this.heroName, out heroSelectionItem))
            {
                heroSelectionItem.ConfirmSelect(this.SlotIndex);
            }

            this.gameSelectionPanel.SetSelectedHero(this.SlotIndex, this.heroName);
        }
    }

    /// <summary>
    /// Asks for confirmation only when this client hosts, the seat has a parsed player id, and the
    /// game is not yet ready to launch.
    /// </summary>
    private void OnKickButtonClick(GameObject gameObject)
    {
        ISessionService sessionService = Services.GetService<ISessionService>();

        if (sessionService != null && sessionService.Session.IsHosting && this.playerID != ulong.MaxValue && !this.gameSelectionPanel.IsGameReadyToLaunch())
        {
            var requesterPanel = SingletonManager.Get<RequesterPanel>();
            requesterPanel.Display(
                AgeLocalizer.Instance.LocalizeString("%KickPlayerFromLobbyConfirmationMessage").Replace("$PlayerName", playerName),
                OnPlayerKickConfirm,
                RequesterPanel.ButtonsMode.YesNo,
                "%RequesterPanelTitle",
                -1f,
                true);
        }
    }

    /// <summary>
    /// Checks the conditions again before kicking, so nothing is sent if the game became ready or
    /// the server role changed while the dialog was open.
    /// </summary>
    private void OnPlayerKickConfirm(RequesterPanel.Result result)
    {
        if (result == RequesterPanel.Result.Yes)
        {
            var gameNetworkManager = SingletonManager.Get<GameNetworkManager>();
            if (this.playerID != ulong.MaxValue && gameNetworkManager != null && gameNetworkManager.IsServer() && !this.gameSelectionPanel.IsGameReadyToLaunch())
            {
                gameNetworkManager.KickPlayer(this.playerID, PlayerKickReason.Lobby);
            }
        }
    }

    /// <summary>
    /// Opens the match-making invite flow; it does not depend on which seat was clicked.
    /// </summary>
    private void OnInviteButtonClick(GameObject gameObject)
    {
        var matchMaking = Services.GetService<IMatchMakingService>();
        matchMaking.InviteToGame();
    }

    /// <summary>
    /// Shows the biography of a real hero, anchored to this slot's AgeTransform; open seats and the
    /// random hero have no biography.
    /// </summary>
    private void OnTitleMouseEnter()
    {
        if (!string.IsNullOrEmpty((string)this.heroName) && this.heroName != GameSelectionPanel.RandomHeroName)
        {
            IGuiService guiService = Services.GetService<IGuiService>();
            Diagnostics.Assert(guiService != null);

            HeroBiographyPanel heroBio = SingletonManager.Get<HeroBiographyPanel>();
            heroBio.ShowWhenFinishedHiding(this.heroName, this.GetComponent<AgeTransform>());
        }
    }

    /// <summary>
    /// Applies the same hero test as entering, so the biography is hidden only where it could have
    /// been shown.
    /// </summary>
    private void OnTitleMouseLeave()
    {
        if (!string.IsNullOrEmpty((string)this.heroName) && this.heroName != GameSelectionPanel.RandomHeroName)
        {
            IGuiService guiService = Services.GetService<IGuiService>();
            Diagnostics.Assert(guiService != null);

            HeroBiographyPanel heroBio = SingletonManager.Get<HeroBiographyPanel>();
            heroBio.Hide(false);
        }
    }
}
