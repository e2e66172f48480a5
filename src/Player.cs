/*
 * Represents one networked player and its food, industry and science stocks, with a static
 * registry of all Player objects keyed by ID. Init registers the instance and marks it as the
 * local or server player, and OnDestroy unregisters it. Stocks change only through an RPC sent to
 * all peers: the public Add methods validate and broadcast, the RPC handlers mute feedback on
 * peers that do not own the player, and the Do methods apply the change, update statistics and
 * forward positive gains to a configured auto-transfer target. Credits for another player are
 * queued with AddFIDS and flushed by the next Update through the Add methods. Static helpers check
 * the dungeon progress flags that RPCs set on each lobby member.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;


public class Player : MonoBehaviour {
    /// <summary>
    /// Cached in Awake, and every ownership test and RPC send in this class goes through it.
    /// GetComponent returns null if the component is missing, and Init would then fail at its first
    /// call.
    /// </summary>
    public UniqueIDNetSyncElement    NetSyncElement      { get; private set; }


    /// <summary>
    /// Set to true only by the matching RPC_ methods below; nothing in this class resets them. The
    /// static AreAllPlayers checks read them.
    /// </summary>
    public bool                      IsDungeonCreated    { get; private set; }
    public bool                      IsDungeonPreFilled  { get; private set; }
    public bool                      IsDungeonFilled     { get; private set; }


    private ulong                                   playerID;
    private GameNetworkManager                      gameNetManager;
    private IGameEventService                       gameEventManager;
    private Dungeon                                 dungeon;
    /// <summary>
    /// Pending credits, one slot per FIDS value cast to int, so every type passed to AddFIDS must
    /// cast to 0..3 or indexing throws. Update drains the slots and then replaces the array each
    /// frame.
    /// </summary>
    private Player.FIDSAddedData[] currentFIDSAddedData = new Player.FIDSAddedData[4];
    /// <summary>
    /// Maps a resource type to the single player ID that positive gains of that type are forwarded
    /// to. Changed only by ToggleFIDSAutoTransferPlayerID.
    /// </summary>
    private Dictionary<FIDS, ulong> fidsAutoTransferPlayerIDs = new Dictionary<FIDS, ulong>();
    /// <summary>
    /// Caches dependencies before Init can run; Init and every Add path rely on NetSyncElement
    /// being set here.
    /// </summary>
    private void Awake() {
        NetSyncElement = GetComponent<UniqueIDNetSyncElement>();
        gameNetManager = SingletonManager.Get<GameNetworkManager>();
        gameEventManager = Services.GetService<IGameEventService>();
        dungeon = SingletonManager.Get<Dungeon>();
    }

    /// <summary>
    /// Must run once per instance, after Awake. Dictionary.Add throws on a duplicate ID, so a
    /// second Init or two objects with the same ID fail before the list is touched.
    /// </summary>
    public void Init(ulong playerID) {
        Diagnostics.Log("Init player #{0}", new object[] { playerID });

        this.playerID = playerID;
        NetSyncElement.SetOwner(playerID);
        // Suffixes can stack: a local player that is also the server ends up named, for example,
        // "Player#7[local][server]".
        name = "Player#" + playerID;

        playersByPlayerID.Add(playerID, this);
        playerIDs.Add(playerID);

        if (NetSyncElement.IsOwnedByLocalPlayer()) {
            LocalPlayer = this;
            name += "[local]";
        }

        if (NetSyncElement.IsOwnedByServerPlayer()) {
            ServerPlayer = this;
            name += "[server]";
        }
    }

    /// <summary>
    /// Linear search of the lobby ID list: returns true at the first match and false for an empty
    /// lobby.
    /// </summary>
    public bool IsStillConnected() {
        ulong[] playerIDsInLobby = gameNetManager.GetLobbyPlayerIDs();
        for (int i = 0; i < playerIDsInLobby.Length; i++) {
            if (playerIDsInLobby[i] == playerID)
                return true;
        }
        return false;
    }


    /// <summary>
    /// Invoked through the RPC system; these handlers only ever move a flag from false to true.
    /// </summary>
    private void RPC_DungeonCreated() {
        IsDungeonCreated = true;
    }

    private void RPC_DungeonPreFilled() {
        IsDungeonPreFilled = true;
    }

    private void RPC_DungeonFilled() {
        IsDungeonFilled = true;
    }

    /// <summary>
    /// Undoes Init's registration so GetPlayerByID stops returning a destroyed object.
    /// Dictionary.Remove and List.Remove return false for a missing ID rather than throwing.
    /// </summary>
    private void OnDestroy() {
        Diagnostics.Log("OnDestroy player #{0}", new object[] { playerID });
        playersByPlayerID.Remove(playerID);
        playerIDs.Remove(playerID);
    }


    /// <summary>
    /// Written only in the Do methods, that is, when a broadcast RPC is applied; Add and Consume
    /// calls never change them directly.
    /// </summary>
    public float    FoodStock       { get; private set; }
    public float    IndustryStock   { get; private set; }
    public float    ScienceStock    { get; private set; }


    /// <summary>
    /// Returns the live dictionary, not a copy, so changes made through it take effect immediately.
    /// </summary>
    public Dictionary<FIDS, ulong> FIDSAutoTransferPlayerIDs {
        get { return fidsAutoTransferPlayerIDs; }
    }

    /// <summary>
    /// Queues a credit instead of applying it. Amounts of the same type within one frame are
    /// summed, and each flag is ORed, so a single true wins. Example: AddFIDS(3, Food, false) then
    /// AddFIDS(-1, Food, true) leaves Amount 2 with DisplayFeedback true, and Update sends one
    /// AddFood(2, true, ...). Indexing the struct array element modifies it in place.
    /// </summary>
    public void AddFIDS(float amount, FIDS type, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true, bool checkPlayerIsLocal = true, bool isAutoTransfert = false) {
        int fidsTypeIndex = (int) type;
        currentFIDSAddedData[fidsTypeIndex].Amount += amount;
        currentFIDSAddedData[fidsTypeIndex].DisplayFeedback |= displayFeedback;
        currentFIDSAddedData[fidsTypeIndex].TriggerDungeonFIDSChangedEvent |= triggerDungeonFIDSChangedEvent;
        currentFIDSAddedData[fidsTypeIndex].CheckPlayerIsLocal |= checkPlayerIsLocal;
        currentFIDSAddedData[fidsTypeIndex].IsAutoTransfert |= isAutoTransfert;
    }

    /// <summary>
    /// Rejects callers on peers that do not own this player unless checkPlayerIsLocal is false, as
    /// it is for queued credits from SendFIDSToPlayer. Zero is ignored. Otherwise the amount is
    /// broadcast so every peer applies it through RPC_DoAddFood; checkPlayerIsLocal itself is not
    /// sent.
    /// </summary>
    public void AddFood(float foodAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true, bool checkPlayerIsLocal = true, bool isAutoTransfert = false) {
        if(checkPlayerIsLocal && !NetSyncElement.IsOwnedByLocalPlayer()) { Diagnostics.LogError("Player.AddFood should only be accessed on local player!"); return; }
        if (foodAmount == 0) return;

        NetSyncElement.SendRPCToAll(UniqueIDRPC.Player_DoAddFood,
                                          foodAmount, displayFeedback, triggerDungeonFIDSChangedEvent, isAutoTransfert);
    }

    /// <summary>
    /// Runs on each peer that receives the broadcast. Only the owning peer keeps the UI feedback
    /// and the dungeon event, so they fire once, for the player whose stock changed.
    /// </summary>
    private void RPC_DoAddFood(float foodAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true, bool isAutoTransfert = false) {
        if (!NetSyncElement.IsOwnedByLocalPlayer()) {
            displayFeedback = false;
            triggerDungeonFIDSChangedEvent = false;
        }

        DoAddFood(foodAmount, displayFeedback, triggerDungeonFIDSChangedEvent, isAutoTransfert);
    }

    /// <summary>
    /// Applies the change on the current peer. Unlike industry and science, food also raises the
    /// hero-list event unconditionally on every peer. Statistics, the achievement update and
    /// auto-forwarding run only for gains on the owning peer, so spending (negative amounts) never
    /// counts and forwarding happens once instead of on each peer.
    /// </summary>
    private void DoAddFood(float foodAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true, bool isAutoTransfert = false) {
        FoodStock += foodAmount;

        if (displayFeedback) SingletonManager.Get<MainGameScreen>().AddFIDSFeedback(foodAmount, FIDS.Food);
        if (triggerDungeonFIDSChangedEvent) gameEventManager.TriggerDungeonFIDSChangedEvent();
        gameEventManager.TriggerHeroListChangedEvent();

        if (foodAmount > 0 && NetSyncElement.IsOwnedByLocalPlayer()) {
            dungeon.Statistics.IncrementStat(DungeonStatistics.Stat_GatheredFIS, foodAmount);
            CheckTotalFISAchievement();
            // An amount that itself arrived by auto-transfer is not forwarded again. Example: the
            // owner gains 5 food with Food mapped to player B; the 5 is consumed through
            // SendFIDSToPlayer and queued on B flagged as auto-transfer, so B's own DoAddFood does
            // not pass it on.
            if (!isAutoTransfert && fidsAutoTransferPlayerIDs.ContainsKey(FIDS.Food))
                SendFIDSToPlayer(foodAmount, FIDS.Food, fidsAutoTransferPlayerIDs[FIDS.Food], true);
        }
    }

    /// <summary>
    /// Publishes the floored total of the three stocks, for example 10.6 + 3.2 + 0.5 = 14.3 becomes
    /// 14. Called after each positive gain on the owner.
    /// </summary>
    private void CheckTotalFISAchievement() {
        int newStat = Mathf.FloorToInt(FoodStock + IndustryStock + ScienceStock);
        SingletonManager.Get<AchievementManagerDOTE>().SetStatisticValue(StatisticName.FIS_STOCK, newStat);
    }

    /// <summary>
    /// Same validate-and-broadcast flow as AddFood, for industry.
    /// </summary>
    public void AddIndustry(float industryAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true, bool checkPlayerIsLocal = true, bool isAutoTransfert = false) {
        if (checkPlayerIsLocal && !NetSyncElement.IsOwnedByLocalPlayer()) { Diagnostics.LogError("Player.AddIndustry should only be accessed on local player!"); return; }
        if (industryAmount == 0) return;

        NetSyncElement.SendRPCToAll(UniqueIDRPC.Player_DoAddIndustry,
                                          industryAmount, displayFeedback, triggerDungeonFIDSChangedEvent, isAutoTransfert);
    }

    private void RPC_DoAddIndustry(float industryAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true, bool isAutoTransfert = false) {
        if (!NetSyncElement.IsOwnedByLocalPlayer()) {
            displayFeedback = false;
            triggerDungeonFIDSChangedEvent = false;
        }

        DoAddIndustry(industryAmount, displayFeedback, triggerDungeonFIDSChangedEvent, isAutoTransfert);
    }

    /// <summary>
    /// Same as DoAddFood, but without the hero-list event.
    /// </summary>
    private void DoAddIndustry(float industryAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true, bool isAutoTransfert = false) {
        IndustryStock += industryAmount;

        if (displayFeedback) SingletonManager.Get<MainGameScreen>().AddFIDSFeedback(industryAmount, FIDS.Industry);
        if (triggerDungeonFIDSChangedEvent) gameEventManager.TriggerDungeonFIDSChangedEvent();

        if (industryAmount > 0 && NetSyncElement.IsOwnedByLocalPlayer()) {
            dungeon.Statistics.IncrementStat(DungeonStatistics.Stat_GatheredFIS, industryAmount);
            CheckTotalFISAchievement();
            if (!isAutoTransfert && fidsAutoTransferPlayerIDs.ContainsKey(FIDS.Industry))
                SendFIDSToPlayer(industryAmount, FIDS.Industry, fidsAutoTransferPlayerIDs[FIDS.Industry], true);
        }
    }


    /// <summary>
    /// Same validate-and-broadcast flow as AddFood, for science.
    /// </summary>
    public void AddScience(float scienceAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true, bool checkPlayerIsLocal = true, bool isAutoTransfert = false) {
        if (checkPlayerIsLocal && !NetSyncElement.IsOwnedByLocalPlayer()) { Diagnostics.LogError("Player.AddScience should only be accessed on local player!"); return; }
        if (scienceAmount == 0) return;

        NetSyncElement.SendRPCToAll(UniqueIDRPC.Player_DoAddScience,
                                          scienceAmount, displayFeedback, triggerDungeonFIDSChangedEvent, isAutoTransfert);
    }

    private void RPC_DoAddScience(float scienceAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true, bool isAutoTransfert = false) {
        if (!NetSyncElement.IsOwnedByLocalPlayer()) {
            displayFeedback = false;
            triggerDungeonFIDSChangedEvent = false;
        }

        DoAddScience(scienceAmount, displayFeedback, triggerDungeonFIDSChangedEvent, isAutoTransfert);
    }

    private void DoAddScience(float scienceAmount, bool displayFeedback = true, bool triggerDungeonFIDSChangedEvent = true, bool isAutoTransfert = false) {
        ScienceStock += scienceAmount;

        if (displayFeedback) SingletonManager.Get<MainGameScreen>().AddFIDSFeedback(scienceAmount, FIDS.Science);
        if (triggerDungeonFIDSChangedEvent) gameEventManager.TriggerDungeonFIDSChangedEvent();

        if (scienceAmount > 0 && NetSyncElement.IsOwnedByLocalPlayer()) {
            dungeon.Statistics.IncrementStat(DungeonStatistics.Stat_GatheredFIS, scienceAmount);
            CheckTotalFISAchievement();
            if (!isAutoTransfert && fidsAutoTransferPlayerIDs.ContainsKey(FIDS.Science))
                SendFIDSToPlayer(scienceAmount, FIDS.Science, fidsAutoTransferPlayerIDs[FIDS.Science], true);
        }
    }


    /// <summary>
    /// Zero always succeeds. A positive cost larger than the stock fails with no change. A negative
    /// cost skips the check and adds stock. Otherwise it sends AddIndustry(-cost), so the RPC
    /// handler lowers the stock rather than this method, and the negative amount skips statistics
    /// and forwarding. Example: stock 10 and cost 4 sends -4 and returns true; stock 3 and cost 4
    /// returns false.
    /// </summary>
    public bool ConsumeIndustry(float industryCost) {
        if (industryCost == 0) return true;
        if (industryCost > 0 && IndustryStock < industryCost) return false;

        AddIndustry(-industryCost);
        return true;
    }


    /// <summary>
    /// Same rules as ConsumeIndustry, applied to FoodStock through AddFood.
    /// </summary>
    public bool ConsumeFood(float foodCost) {
        if (foodCost == 0) return true;
        if (foodCost > 0 && FoodStock < foodCost) return false;

        AddFood(-foodCost);
        return true;
    }


    /// <summary>
    /// Same rules as ConsumeIndustry, applied to ScienceStock through AddScience.
    /// </summary>
    public bool ConsumeScience(float scienceCost) {
        if (scienceCost == 0) return true;
        if (scienceCost > 0 && ScienceStock < scienceCost) return false;

        AddScience(-scienceCost);
        return true;
    }


    /// <summary>
    /// Dispatches by type. Dust is held by the dungeon rather than the player, so it is delegated
    /// there. Unknown types log an error and fail.
    /// </summary>
    public bool ConsumeFIDS(float cost, FIDS type) {
        switch (type) {
            case FIDS.Dust:
                return dungeon.ConsumeDust(cost);
            case FIDS.Food:
                return ConsumeFood(cost);
            case FIDS.Industry:
                return ConsumeIndustry(cost);
            case FIDS.Science:
                return ConsumeScience(cost);
            default:
                Diagnostics.LogError("Player.ConsumeFIDS: Invalid FIDS type: {0}", new object[] { type });
                return false;
        }
    }


    /// <summary>
    /// Only checks affordability and changes nothing. An amount equal to the stock counts as
    /// affordable. Unlike the Consume methods, zero is not special-cased.
    /// </summary>
    public bool CanConsumeFIDS(float amount, FIDS type) {
        switch (type) {
            case FIDS.Dust:
                return dungeon.CanConsumeDust(amount);
            case FIDS.Food:
                return amount <= FoodStock;
            case FIDS.Industry:
                return amount <= IndustryStock;
            case FIDS.Science:
                return amount <= ScienceStock;
            default:
                Diagnostics.LogError("Player.CanConsumeFIDS: Invalid FIDS type: {0}", new object[] { type });
                return false;
        }
    }


    /// <summary>
    /// Moves resources from this player to another. It checks that this is a multiplayer session
    /// and that the target is in the lobby, consumes from this player, and only then queues the
    /// credit on the target's object. Each failed check returns before either side changes.
    /// </summary>
    public void SendFIDSToPlayer(float amount, FIDS fidsType, ulong playerID, bool isAutoTransfert = false) {
        if (!gameNetManager.IsMultiplayerSession()) { Diagnostics.LogError("Player.SendFIDSToPlayer is only usable in multiplayer!"); return; }

        ulong[] playerIDsInLobby = gameNetManager.GetLobbyPlayerIDs();
        bool findPlayer = false;
        // The loop does not stop early; it only records whether the ID appears at all.
        for(int i = 0; i < playerIDsInLobby.Length; i++) {
            if(playerIDsInLobby[i] == playerID) {
                findPlayer = true;
            }
        }
        if(!findPlayer) { Diagnostics.LogError("Dungeon.SendFIDSToPlayer: player not in current multiplayer session!"); return; }

        // Consuming first means the target is credited only if this player could pay. A failure
        // also queues a localized error notification on the dungeon.
        if (!ConsumeFIDS(amount, fidsType)) {
            Diagnostics.LogError("Dungeon.SendFIDSToPlayer: not enough resources!");
            dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_SendFIDSToPlayerFailResources"));
            return;
        }


        Player playerToSendFIDS = GetPlayerByID(playerID);

        // Passes checkPlayerIsLocal false because the target object belongs to another player, and
        // its Add methods would otherwise reject the flushed credit. isAutoTransfert is carried
        // along so the receiver does not forward the amount again.
        playerToSendFIDS.AddFIDS(amount, fidsType, true, true, false, isAutoTransfert);
    }

    /// <summary>
    /// Handles three cases: no target for the type adds one, the same target again removes it, and
    /// a different target replaces it. Adding or replacing immediately sends the whole current
    /// stock of that type as an auto-transfer. Example: with IndustryStock 12, toggling Industry to
    /// B sends 12 to B; toggling B again only removes the mapping.
    /// </summary>
    public void ToggleFIDSAutoTransferPlayerID(FIDS fidsType, ulong playerID) {
        bool sendFIDSOnce = false;

        if (!fidsAutoTransferPlayerIDs.ContainsKey(fidsType)) {

            fidsAutoTransferPlayerIDs.Add(fidsType, playerID);
            sendFIDSOnce = true;
        } else {

            if (fidsAutoTransferPlayerIDs[fidsType] == playerID) {

                fidsAutoTransferPlayerIDs.Remove(fidsType);
            } else {

                fidsAutoTransferPlayerIDs[fidsType] = playerID;
                sendFIDSOnce = true;
            }
        }

        if (sendFIDSOnce) {
            // Send fis now
            float totalFIDS = 0f;
            // Types without a case here, such as Dust, leave the total at 0.
            switch (fidsType) {
                case FIDS.Industry:
                    totalFIDS = IndustryStock;
                    break;
                case FIDS.Food:
                    totalFIDS = FoodStock;
                    break;
                case FIDS.Science:
                    totalFIDS = ScienceStock;
                    break;
            }

            SendFIDSToPlayer(totalFIDS, fidsType, playerID, true);
        }

        // Refreshed on every call, including when a mapping is removed.
        SingletonManager.Get<PlayerListPanel>().RefreshContent();
    }

    /// <summary>
    /// Flushes the batch queued by AddFIDS. Each slot with a non-zero sum goes once to the matching
    /// Add method with its merged flags, so +3 then -3 in one frame sends nothing. A slot whose
    /// index is not Food, Industry or Science logs an error and is dropped. The array is then
    /// replaced with a zeroed one every frame, so each queued credit is sent only once.
    /// </summary>
    protected virtual void Update() {
        for (int i = 0; i < currentFIDSAddedData.Length; i++) {
            float amount = currentFIDSAddedData[i].Amount;
            if (amount != 0) {
                bool displayFeedback = currentFIDSAddedData[i].DisplayFeedback;
                bool triggerDungeonFIDSChangedEvent = currentFIDSAddedData[i].TriggerDungeonFIDSChangedEvent;
                bool checkPlayerIsLocal = currentFIDSAddedData[i].CheckPlayerIsLocal;
                bool isAutoTransfert = currentFIDSAddedData[i].IsAutoTransfert;

                FIDS fidsType = (FIDS) i;
                switch (fidsType) {
                    case FIDS.Food:
                        AddFood(amount, displayFeedback, triggerDungeonFIDSChangedEvent, checkPlayerIsLocal, isAutoTransfert);
                        break;
                    case FIDS.Industry:
                        AddIndustry(amount, displayFeedback, triggerDungeonFIDSChangedEvent, checkPlayerIsLocal, isAutoTransfert);
                        break;
                    case FIDS.Science:
                        AddScience(amount, displayFeedback, triggerDungeonFIDSChangedEvent, checkPlayerIsLocal, isAutoTransfert);
                        break;
                    default:
                        Diagnostics.LogError("Player.AddFIDS: Invalid FIDS type: {0}", new object[] { fidsType });
                        break;
                }
            }
        }

        // Clear FIDS added
        currentFIDSAddedData = new Player.FIDSAddedData[4];
    }


    #region Static
    /// <summary>
    /// Static, so every Player shares them. Init fills them and OnDestroy removes entries. The
    /// dictionary gives lookup by ID, and the list keeps registration order for GetPlayerIDs.
    /// </summary>
    private static Dictionary<ulong, Player> playersByPlayerID = new Dictionary<ulong, Player>();
    private static List<ulong> playerIDs = new List<ulong>();

    /// <summary>
    /// Set by Init from the ownership checks; if more than one instance qualifies, the last Init
    /// wins.
    /// </summary>
    public static Player LocalPlayer { get; private set; }
    public static Player ServerPlayer { get; private set; }


    /// <summary>
    /// Returns null rather than throwing for an unregistered ID; pass reportError false when
    /// absence is expected.
    /// </summary>
    public static Player GetPlayerByID(ulong playerID, bool reportError = true) {
        if (!playersByPlayerID.ContainsKey(playerID)) {
            if (reportError) Diagnostics.LogError("Unable to find #{0} player!", new object[] { playerID });
            return null;
        }

        return playersByPlayerID[playerID];
    }


    /// <summary>
    /// Returns a new array, so callers cannot change the registry through it.
    /// </summary>
    public static ulong[] GetPlayerIDs() {
        return playerIDs.ToArray();
    }


    /// <summary>
    /// Iterates the lobby's IDs, not the registry. A lobby member with no registered Player makes
    /// the result false and logs a warning, along with GetPlayerByID's own error. An empty lobby
    /// returns true.
    /// </summary>
    public static bool AreAllPlayersDungeonCreated() {
        GameNetworkManager gameNetManager = SingletonManager.Get<GameNetworkManager>();
        ulong[] playerIDs = gameNetManager.GetLobbyPlayerIDs();

        foreach(ulong playerID in playerIDs) {
            Player player = GetPlayerByID(playerID);
            if(player == null) { Diagnostics.LogWarning("Player.AreAllPlayersDungeonCreated: Unable to find #{0} player", new object[] { playerID }); return false; }

            if (!player.IsDungeonCreated)
                return false;
        }
        return true;
    }


    /// <summary>
    /// Same rules as AreAllPlayersDungeonCreated, applied to the pre-filled flag.
    /// </summary>
    public static bool AreAllPlayersDungeonPreFilled() {
        GameNetworkManager gameNetManager = SingletonManager.Get<GameNetworkManager>();
        ulong[] playerIDs = gameNetManager.GetLobbyPlayerIDs();

        for (int i = 0; i < playerIDs.Length; i++) {
            ulong playerID = playerIDs[i];

            Player player = GetPlayerByID(playerID);
            if (player == null) { Diagnostics.LogWarning("Player.AreAllPlayersDungeonPreFilled: Unable to find #{0} player", new object[] { playerID }); return false; }

            if (!player.IsDungeonPreFilled)
                return false;
        }

        Diagnostics.Log("{0} players dungeon created", new object[] { playerIDs.Length });

        return true;
    }


    /// <summary>
    /// Same rules as AreAllPlayersDungeonCreated, applied to the filled flag.
    /// </summary>
    public static bool AreAllPlayersDungeonFilled() {
        GameNetworkManager gameNetManager = SingletonManager.Get<GameNetworkManager>();
        ulong[] playerIDs = gameNetManager.GetLobbyPlayerIDs();

        for (int i = 0; i < playerIDs.Length; i++) {
            ulong playerID = playerIDs[i];

            Player player = GetPlayerByID(playerID);
            if (player == null) { Diagnostics.LogWarning("Player.AreAllPlayersDungeonFilled: Unable to find #{0} player", new object[] { playerID }); return false; }


            if (!player.IsDungeonFilled)
                return false;
        }

        Diagnostics.Log("{0} players dungeon created", new object[] { playerIDs.Length });

        return true;
    }
    #endregion

    /// <summary>
    /// One pending credit per resource slot. Default values (0 and all false) mean nothing is
    /// queued.
    /// </summary>
    private struct FIDSAddedData {
        public float Amount;
        public bool DisplayFeedback;
        public bool TriggerDungeonFIDSChangedEvent;
        public bool CheckPlayerIsLocal;
        public bool IsAutoTransfert;
    }
}
