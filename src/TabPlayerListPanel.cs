/*
 * Tab listing the other players in the lobby, one transfer line each, with a highlighted current
 * line and transfer buttons shown according to what is selected. RefreshContent rebuilds the lines
 * and is run again on dungeon FIDS changes and when a player or the server leaves; OnShow
 * subscribes to those events and OnHide removes them. While shown, UpdateLoop lets the server kick
 * the player on the current line after a confirmation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class TabPlayerListPanel : TabBasePanel
{
	[SerializeField]
	private Transform playerTransferLinePfb;

	[SerializeField]
	private AgeTransform playerTransferLinesTable;

	[SerializeField]
	private AgeTransform resourceTransferButton;

	[SerializeField]
	private AgeTransform heroTransferButton;

	[SerializeField]
	private AgeTransform banPlayerButton;

	/// <summary>
	/// Keeps UpdateLoop running; cleared in OnHide.
	/// </summary>
	private bool doUpdate;

	/// <summary>
	/// Obtained in OnLoad and released in OnUnload, so it is null outside that span.
	/// </summary>
	private GameNetworkManager gameNetManager;

	private IInputService inputService;

	private IGameEventService gameEventService;

	private ulong localPlayerID;

	/// <summary>
	/// Selection flags for resource and hero transfer; each drives the visibility of its transfer
	/// button.
	/// </summary>
	private bool resourceSelected;

	private bool heroSelected;

	/// <summary>
	/// True while a kick confirmation is pending; it hides the ban button and blocks navigation.
	/// </summary>
	private bool isKickingPlayer;

	/// <summary>
	/// Index of the highlighted line, or -1 for none.
	/// </summary>
	private int currentLine = -1;

	public override bool CanNavigate()
	{
		return !this.isKickingPlayer;
	}

	/// <summary>
	/// Each of these select and unselect handlers moves the current line to lineNumber before
	/// updating its flag, then redraws highlight and buttons.
	/// </summary>
	public void OnSelectResource(int lineNumber)
	{
		this.currentLine = lineNumber;
		this.resourceSelected = true;
		this.RefreshSelection();
	}

	public void OnUnselectResource(int lineNumber)
	{
		this.currentLine = lineNumber;
		this.resourceSelected = false;
		this.RefreshSelection();
	}

	public void OnSelectHero(int lineNumber)
	{
		this.currentLine = lineNumber;
		this.heroSelected = true;
		this.RefreshSelection();
	}

	public void OnUnselectHero(int lineNumber)
	{
		this.currentLine = lineNumber;
		this.heroSelected = false;
		this.RefreshSelection();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// The local player is excluded; for lobby IDs [A, local, B] the list becomes [A, B].
		this.localPlayerID = this.gameNetManager.GetLocalPlayerID();
		ulong[] lobbyPlayerIDs = this.gameNetManager.GetLobbyPlayerIDs();
		List<ulong> list = new List<ulong>();
		for (int i = 0; i < lobbyPlayerIDs.Length; i++)
		{
			if (lobbyPlayerIDs[i] != this.localPlayerID)
			{
				list.Add(lobbyPlayerIDs[i]);
			}
		}
		// With no other players the panel hides itself; the rebuild below then leaves an empty
		// table.
		if (list.Count == 0)
		{
			this.Hide(true);
		}
		// Existing lines are unbound before the table is reused for the new list.
		this.UnbindPlayerFIDSTransferLines();
		// Height is reset so ArrangeChildren sizes the table to the new line count.
		this.playerTransferLinesTable.Height = 0f;
		this.playerTransferLinesTable.ReserveChildren(list.Count, this.playerTransferLinePfb, "PlayerTransferLine");
		this.playerTransferLinesTable.RefreshChildrenIList<ulong>(list, new AgeTransform.RefreshTableItem<ulong>(this.RefreshPlayerLines), true, false);
		this.playerTransferLinesTable.ArrangeChildren();
		// Keeps the highlight in range: a current line of 2 with two players becomes 1, and with
		// no players becomes -1.
		if (this.currentLine >= list.Count)
		{
			this.currentLine = list.Count - 1;
		}
		this.RefreshSelection();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		IGameEventService gameEventService = Services.GetService<IGameEventService>();
		gameEventService.OnDungeonFIDSChanged += this.RefreshContent;
		this.gameNetManager.OnPlayerLeft += this.OnPlayerLeft;
		this.gameNetManager.OnServerLeft += this.OnServerLeft;
		// Selection and kick state start fresh on every show.
		this.currentLine = -1;
		this.resourceSelected = false;
		this.heroSelected = false;
		this.isKickingPlayer = false;
		this.RefreshContent();
		base.StartCoroutine(this.UpdateLoop());
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.doUpdate = false;
		IGameEventService gameEventService = Services.GetService<IGameEventService>();
		gameEventService.OnDungeonFIDSChanged -= this.RefreshContent;
		this.gameNetManager.OnPlayerLeft -= this.OnPlayerLeft;
		this.gameNetManager.OnServerLeft -= this.OnServerLeft;
		// Lines are unbound so none keeps its player bound while hidden.
		this.UnbindPlayerFIDSTransferLines();
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// Both references are fetched here, so RefreshContent and UpdateLoop depend on the panel
		// having loaded.
		this.gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
		this.inputService = Services.GetService<IInputService>();
		yield break;
	}

	protected override void OnUnload()
	{
		this.gameNetManager = null;
		base.OnUnload();
	}

	private void OnBanPlayerConfirmResult(RequesterPanel.Result result)
	{
		this.isKickingPlayer = true;
		this.RefreshSelection();
	}

	private void OnPlayerLeft(ulong playerID, StaticString playerLeftName)
	{
		this.RefreshContent();
	}

	private void OnServerLeft(ulong playerID, StaticString playerLeftName)
	{
		this.RefreshContent();
	}

	/// <summary>
	/// Unbinds every child line of the table.
	/// </summary>
	private void UnbindPlayerFIDSTransferLines()
	{
		for (int i = 0; i < this.playerTransferLinesTable.GetChildren().Count; i++)
		{
			PlayerTransferLine component = this.playerTransferLinesTable.GetChildren()[i].GetComponent<PlayerTransferLine>();
			component.Unbind();
		}
	}

	/// <summary>
	/// Binds a line to its player ID and row index, then refreshes its content.
	/// </summary>
	private void RefreshPlayerLines(AgeTransform tableItem, ulong playerID, int index)
	{
		PlayerTransferLine component = tableItem.GetComponent<PlayerTransferLine>();
		component.Bind(playerID, index);
		component.RefreshContent();
	}

	private void RefreshSelection()
	{
		for (int i = 0; i < this.playerTransferLinesTable.GetChildren().Count; i++)
		{
			PlayerTransferLine component = this.playerTransferLinesTable.GetChildren()[i].GetComponent<PlayerTransferLine>();
			// Only the line at currentLine is highlighted; with -1 none is.
			component.PlayerHighlight.Visible = (i == this.currentLine);
		}
		this.resourceTransferButton.Visible = this.resourceSelected;
		this.heroTransferButton.Visible = this.heroSelected;
		// The ban button is shown only to the server, and never while a kick is pending.
		this.banPlayerButton.Visible = (this.gameNetManager != null && this.gameNetManager.IsServer() && !this.isKickingPlayer);
	}

	/// <summary>
	/// Polls the ban control each frame; it acts only with a valid current line, on the server, and
	/// with no kick already pending.
	/// </summary>
	private IEnumerator UpdateLoop()
	{
		this.doUpdate = true;
		while (this.doUpdate)
		{
			if (!this.isKickingPlayer)
			{
				// Bounded by the visible child count so a stale index never reaches a hidden or
				// missing line.
				if (this.currentLine >= 0 && this.currentLine < this.playerTransferLinesTable.ComputeVisibleChildren())
				{
					if (this.gameNetManager.IsServer() && this.inputService.GetControlDown(Control.BanPlayer))
					{
						// Set before the requester opens so navigation is blocked and the ban
						// button hidden while it is up.
						this.isKickingPlayer = true;
						this.RefreshSelection();
						// The line is captured for the callback so the kicked player is the one
						// highlighted when the ban was pressed.
						PlayerTransferLine component = this.playerTransferLinesTable.GetChildren()[this.currentLine].GetComponent<PlayerTransferLine>();
						RequesterPanel requesterPanel = SingletonManager.Get<RequesterPanel>(true);
						// The confirmation text has $PlayerName replaced by the line's player
						// name.
						requesterPanel.Display(AgeLocalizer.Instance.LocalizeString("%KickPlayerFromGameConfirmationMessage").Replace("$PlayerName", component.PlayerName), delegate(RequesterPanel.Result result)
						{
							if (result == RequesterPanel.Result.Yes)
							{
								this.gameNetManager.KickPlayer(component.PlayerID, PlayerKickReason.InGame);
							}
							else
							{
								this.RefreshSelection();
							}
							// Cleared after either answer so the ban control works again.
							this.isKickingPlayer = false;
						}, RequesterPanel.ButtonsMode.YesNo, "%RequesterPanelTitle", -1f, true);
					}
				}
			}
			yield return null;
		}
		yield break;
	}
}
