using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Framework;

/// <summary>
/// A panel that shows a list of players and the first player's industry stock with buttons allowing the first player to give
/// some of his industry stock.
/// </summary>
public class PlayerListPanel : VisibilityToggleGuiPanel
{
    [SerializeField]
    private Transform playerFIDSTransferLinePfb;
    [SerializeField]
    private AgeTransform playerFIDSTransferLinesTable;

    private GameNetworkManager gameNetManager;

    public override void RefreshContent()
    {
        base.RefreshContent();

        // gameNetManager is set in OnLoad and cleared in OnUnload, so this only runs correctly
        // between the two.
        ulong localPlayerId = gameNetManager.GetLocalPlayerID();

        ulong[] playerIds = gameNetManager.GetLobbyPlayerIDs();
        List<ulong> otherPlayerIds = new List<ulong>();
        for (int i = 0; i < playerIds.Length; i++)
        {
            // The local player gets no line; only other lobby members are listed as receivers.
            if (playerIds[i] != localPlayerId)
            {
                otherPlayerIds.Add(playerIds[i]);
            }
        }

        // With no other players the panel hides itself, and the table below is still rebuilt with
        // zero lines.
        if (otherPlayerIds.Count == 0)
        {
            Hide(true);
        }

        // Lines bound to earlier players are unbound before the table is reserved and refreshed
        // for the current ones.
        UnbindPlayerFIDSTransferLines();

        playerFIDSTransferLinesTable.Height = 0.0f;
        playerFIDSTransferLinesTable.ReserveChildren(otherPlayerIds.Count, playerFIDSTransferLinePfb, "PlayerFIDSTransferLine");
        playerFIDSTransferLinesTable.RefreshChildrenIList(otherPlayerIds, RefreshPlayerLines, true);
    }

    /// <summary>
    /// Called when the panel is shown asynchronously.
    /// </summary>
    /// <param name="parameters">Parameters send to the Show method.</param>
    /// <returns>Enumerator to use as a coroutine.</returns>
    protected override System.Collections.IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // The inventory and merchant panels are closed while this one is open.
        SingletonManager.Get<InventoryPanel>().Hide(false);
        SingletonManager.Get<MainGameScreen>().MerchantPanel.Hide(false);
        // Subscribed here and removed in OnHide, so stock changes refresh the list only while the
        // panel is shown.
        Services.GetService<IGameEventService>().OnDungeonFIDSChanged += this.RefreshContent;
        RefreshContent();
    }

    /// <summary>
    /// Called when the panel is hidden asynchronously.
    /// </summary>
    /// <param name="instant">if set to <c>true</c> the hide transition must be instant.</param>
    /// <returns>Enumerator to use as a coroutine.</returns>
    protected override System.Collections.IEnumerator OnHide(bool instant)
    {
        Services.GetService<IGameEventService>().OnDungeonFIDSChanged -= this.RefreshContent;
        yield return base.OnHide(instant);
    }

    /// <summary>
    /// Called when the panel is loaded.
    /// </summary>
    /// <returns>Enumerator to use as a coroutine.</returns>
    protected override System.Collections.IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        gameNetManager = SingletonManager.Get<GameNetworkManager>();
    }

    protected override void OnUnload()
    {
        gameNetManager = null;
        base.OnUnload();
    }

    private void UnbindPlayerFIDSTransferLines()
    {
        List<PlayerLine> playerLines = playerFIDSTransferLinesTable.GetChildren<PlayerLine>();
        for (int i = 0; i < playerLines.Count; i++)
        {
            playerLines[i].Unbind();
        }
    }

    private void RefreshPlayerLines(AgeTransform tableItem, ulong playerID, int index)
    {
        PlayerLine playerFIDSTransferLine = tableItem.GetComponent<PlayerLine>();
        if (playerFIDSTransferLine != null)
        {
            playerFIDSTransferLine.Bind(playerID);
            playerFIDSTransferLine.RefreshContent();
        }
    }
}
