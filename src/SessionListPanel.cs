/*
 * Lists multiplayer lobbies from the Steam matchmaking service and joins the one the player
 * clicks. OnShow clears the list, fills the distance filter drop list and calls RequestLobbyList.
 * That request subscribes to both the lobby-list callback and the server connect failure event.
 * Whichever handler fires unsubscribes both, restores the UI and calls UpdateLobbyList, which
 * keeps joinable lobbies, sorts them and rebuilds the table through RefreshContent. A per-frame
 * coroutine maps controller shortcuts to refresh, load and create actions while the panel holds
 * selection focus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using UnityEngine;


public class SessionListPanel : PopupMenuPanel
{
	
	/// <summary>
	/// Starts at None, so the first lobby list keeps service order and neither sort toggle changes
	/// until a sort button is pressed.
	/// </summary>
	private SessionListPanel.SortingMethod sortingMethod;
	
	
	[Service]
	private ISessionService SessionService
	{
		get;
		set;
	}
	
	
	private LobbyDescription selectedLobby;
	
	
	private LobbyDescription SelectedLobbyDesc
	{
		get
		{
			return this.selectedLobby;
		}
		set
		{
			this.selectedLobby = value;
		}
	}
	
	
	[SerializeField]
	private Transform gameSessionLinePrefab;
	
	
	[SerializeField]
	private AgeTransform gameSessionsTable;
	
	
	[SerializeField]
	private AgeControlScrollView gameSessionsScrollView;
	
	
	[SerializeField]
	private AgeControlButton refreshButton;
	
	
	[SerializeField]
	private AgeControlToggle sortByNameToggle;
	
	
	[SerializeField]
	private AgeControlToggle sortBySlotsToggle;
	
	
	[SerializeField]
	private AgePrimitiveLabel refreshingLabel;
	
	
	[SerializeField]
	private AgeControlDropList filterDropList;
	
	
	/// <summary>
	/// Kept across shows. OnShow selects the matching drop list entry, and every lobby request
	/// passes this filter.
	/// </summary>
	private SteamMatchMaking.ELobbyDistanceFilter distanceFilter = SteamMatchMaking.ELobbyDistanceFilter.Default;
	
	
	[SerializeField]
	private AGEScrollableTableHelper scrollableTableHelper;
	
	
	/// <summary>
	/// Created in OnLoad, so RefreshContent and OnShow assume loading has finished. Each sort
	/// replaces it with a new sorted list.
	/// </summary>
	private List<LobbyDescription> LobbyDescriptions { get; set; }
	
	
	private ISteamClientService steamClientService;
	
	
	private IMatchMakingService matchMakingService;
	
	
	private IInputService inputService;
	
	
	private SelectableManager selectableManager;
	
	
	/// <summary>
	/// Created once in OnLoad, reused for every table refresh and cleared in OnUnload.
	/// </summary>
	private AgeTransform.RefreshTableItem<LobbyDescription> refreshGameSessionLineDelegate;
	
	
	private bool doUpdate;
	
	
	/// <summary>
	/// Blocks overlapping requests. It is set when a request is accepted and cleared by either
	/// completion handler.
	/// </summary>
	private bool isRefreshingLobbyList;
	
	
	/// <summary>
	/// Called by a line when it is clicked; it joins the lobby by ID and hides this panel. A line
	/// without a lobby description does nothing.
	/// </summary>
	public void OnClickLineCB(GameSessionLine gameSessionLine)
	{
		this.SelectedLobbyDesc = gameSessionLine.LobbyDescription;
		if (this.SelectedLobbyDesc != null)
		{
			IGameControlService service = Services.GetService<IGameControlService>();
			service.JoinMultiplayerGame(this.SelectedLobbyDesc.LobbyID, true);
			this.Hide(false);
		}
	}
	
	
	public override void RefreshContent()
	{
		base.RefreshContent();
		this.UnbindGameSessionLines();
		// The table height is zeroed and the rows are rebuilt and arranged, then the scroll view
		// recomputes its position for the new content.
		this.gameSessionsTable.Height = 0f;
		this.gameSessionsTable.ReserveChildren(this.LobbyDescriptions.Count, this.gameSessionLinePrefab, "Item");
		this.gameSessionsTable.RefreshChildrenIList<LobbyDescription>(this.LobbyDescriptions, this.refreshGameSessionLineDelegate, true, false);
		this.gameSessionsTable.ArrangeChildren();
		this.gameSessionsScrollView.OnPositionRecomputed();
	}
	
	
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.matchMakingService = Services.GetService<IMatchMakingService>();
		this.inputService = Services.GetService<IInputService>();
		this.selectableManager = SingletonManager.Get<SelectableManager>(true);
		this.steamClientService = Services.GetService<ISteamClientService>();
		this.refreshGameSessionLineDelegate = new AgeTransform.RefreshTableItem<LobbyDescription>(this.RefreshGameSessionLine);
		this.LobbyDescriptions = new List<LobbyDescription>();
		yield break;
	}
	
	
	protected override void OnUnload()
	{
		this.refreshGameSessionLineDelegate = null;
		base.OnUnload();
	}
	
	
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.StartCoroutine(this.UpdateLoop());
		// The list is cleared and refreshed before the request is made, so the table is empty
		// until results arrive.
		this.LobbyDescriptions.Clear();
		this.RefreshContent();
		SteamMatchMaking.ELobbyDistanceFilter[] filters = GenericUtilities.GetEnumValues<SteamMatchMaking.ELobbyDistanceFilter>();
		// Drop list items and tooltips are built only when the drop list has no items, using keys
		// made from each enum value's name. Later shows reuse them.
		if (this.filterDropList.ItemTable == null || this.filterDropList.ItemTable.Length == 0)
		{
			string[] itemTable = new string[filters.Length];
			string[] tooltipTable = new string[filters.Length];
			for (int i = 0; i < filters.Length; i++)
			{
				itemTable[i] = AgeLocalizer.Instance.LocalizeString("%LobbyListFilterName_" + filters[i].ToString());
				tooltipTable[i] = AgeLocalizer.Instance.LocalizeString("%LobbyListFilterTooltip_" + filters[i].ToString());
			}
			this.filterDropList.ItemTable = itemTable;
			this.filterDropList.TooltipTable = tooltipTable;
		}
		// Selects the entry whose position in the enum values matches the stored filter, so the
		// drop list shows the filter chosen on a previous show.
		for (int i = 0; i < filters.Length; i++)
		{
			if (this.distanceFilter == filters[i])
			{
				this.filterDropList.SelectedItem = i;
				break;
			}
		}
		this.RequestLobbyList();
		yield break;
	}
	
	
	protected override IEnumerator OnHide(bool instant)
	{
		// Stops the update loop and unbinds rows before the base hide runs.
		this.doUpdate = false;
		this.UnbindGameSessionLines();
		yield return base.OnHide(instant);
		yield break;
	}
	
	
	private void OnCancelButtonClick(GameObject gameObject)
	{
		this.Hide(false);
	}
	
	
	private void OnRefreshButtonClick(GameObject gameObject)
	{
		this.RequestLobbyList();
	}
	
	
	private void OnSelectFilter(GameObject obj)
	{
		// The selected entry becomes the new distance filter and a fresh request is made. If a
		// request is still pending, RequestLobbyList only logs a warning.
		this.distanceFilter = this.filterDropList.SelectedItem.ToEnum<SteamMatchMaking.ELobbyDistanceFilter>();
		this.RequestLobbyList();
	}
	
	
	private void UnbindGameSessionLines()
	{
		List<GameSessionLine> children = this.gameSessionsTable.GetChildren<GameSessionLine>(true);
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Unbind();
			// Selection handlers are attached only under the controller scheme, and they are
			// detached only under it too.
			if (this.inputService.CurrentControlScheme == ControlScheme.Controller && this.scrollableTableHelper != null)
			{
				children[i].RowSelectable.OnSelectEvent -= this.scrollableTableHelper.OnChildSelected;
			}
		}
	}
	
	
	private void RefreshGameSessionLine(AgeTransform tableItem, LobbyDescription lobbyDescription, int index)
	{
		GameSessionLine component = tableItem.GetComponent<GameSessionLine>();
		if (component == null)
		{
			Diagnostics.LogError("In the MenuJoinGameScreen, trying to refresh a table item that is not a GameSessionLine", new object[0]);
			return;
		}
		component.Bind(lobbyDescription, this);
		component.RefreshContent();
		// Under a controller, the row index is stored for the scroll helper. The handler is
		// removed before it is added, so a reused row never holds it twice.
		if (this.inputService.CurrentControlScheme == ControlScheme.Controller && this.scrollableTableHelper != null)
		{
			component.RowSelectable.Row = index;
			component.RowSelectable.OnSelectEvent -= this.scrollableTableHelper.OnChildSelected;
			component.RowSelectable.OnSelectEvent += this.scrollableTableHelper.OnChildSelected;
		}
	}
	
	
	private void RequestLobbyList()
	{
		// A second request while one is pending, or a missing matchmaking service, only logs a
		// warning and changes nothing.
		if (this.isRefreshingLobbyList)
		{
			Diagnostics.LogWarning("Already refreshing lobby list!", new object[0]);
			return;
		}
		if (this.matchMakingService == null)
		{
			Diagnostics.LogWarning("Steam matchmaking is null; make sure your Steam client is running...", new object[0]);
			return;
		}
		// Only an accepted request puts the UI into refreshing mode: refresh disabled, label shown
		// and table hidden. The first handler to run removes both subscriptions.
		if (this.matchMakingService.RequestLobbyList(this.distanceFilter))
		{
			this.isRefreshingLobbyList = true;
			this.matchMakingService.MatchMakingRequestLobbyList += this.MatchMaking_CallbackRequestLobbyList;
			this.refreshButton.AgeTransform.Enable = false;
			this.refreshingLabel.AgeTransform.Visible = true;
			this.gameSessionsTable.Visible = false;
			this.steamClientService.ClientSteamServerConnectFailure += this.ISteamClientService_ClientSteamServerConnectFailure;
			return;
		}
		Diagnostics.LogWarning("Failed to request the list of lobbies.", new object[0]);
	}
	
	
	private void ISteamClientService_ClientSteamServerConnectFailure(object sender, SteamServerConnectFailureEventArgs e)
	{
		// A connection failure clears the pending state and unsubscribes like a normal result. It
		// then empties the list with a count of zero and shows an OK requester.
		this.isRefreshingLobbyList = false;
		this.matchMakingService.MatchMakingRequestLobbyList -= this.MatchMaking_CallbackRequestLobbyList;
		this.steamClientService.ClientSteamServerConnectFailure -= this.ISteamClientService_ClientSteamServerConnectFailure;
		this.UpdateLobbyList(0);
		RequesterPanel requesterPanel = SingletonManager.Get<RequesterPanel>(true);
		requesterPanel.Display("%SessionSteamServerConnectFailure", null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
	}
	
	
	private void MatchMaking_CallbackRequestLobbyList(object sender, MatchMakingRequestLobbyListEventArgs e)
	{
		this.isRefreshingLobbyList = false;
		this.matchMakingService.MatchMakingRequestLobbyList -= this.MatchMaking_CallbackRequestLobbyList;
		this.steamClientService.ClientSteamServerConnectFailure -= this.ISteamClientService_ClientSteamServerConnectFailure;
		this.UpdateLobbyList(e.LobbyCount);
	}
	
	
	/// <summary>
	/// Restores the refresh button and table, then rebuilds the list from result indexes 0 to
	/// lobbyCount-1, dropping null or unjoinable lobbies. For example, 5 results with 2 unjoinable
	/// leave 3 rows, and a count of 0 just empties the table.
	/// </summary>
	private void UpdateLobbyList(int lobbyCount)
	{
		Diagnostics.Log("Request Lobby List : " + lobbyCount + " result(s).", new object[0]);
		this.refreshButton.AgeTransform.Enable = true;
		this.refreshingLabel.AgeTransform.Visible = false;
		this.gameSessionsTable.Visible = true;
		this.LobbyDescriptions.Clear();
		for (int i = 0; i < lobbyCount; i++)
		{
			LobbyDescription lobbyDesc = this.GetLobbyDesc(i);
			if (lobbyDesc != null && lobbyDesc.IsJoinable(true, false))
			{
				this.LobbyDescriptions.Add(lobbyDesc);
			}
		}
		this.ApplySortingMethod();
	}
	
	
	private IEnumerator UpdateLoop()
	{
		this.doUpdate = true;
		while (this.doUpdate)
		{
			// Shortcuts are read only while the SessionListPanel selection category is current. At
			// most one fires per frame, with refresh checked first; the other two forward messages
			// to the main menu panel.
			if (this.selectableManager.CurrentCategory.Category == SelectionCategory.SessionListPanel)
			{
				if (this.inputService.GetControlDown(Control.RefreshLobbyList))
				{
					// The refresh button's modifiers play as though it had been pressed.
					this.refreshButton.AgeTransform.StartAllModifiers(true, false);
					this.OnRefreshButtonClick(base.gameObject);
				}
				else if (this.inputService.GetControlDown(Control.LoadSaveMultiplayer))
				{
					SingletonManager.Get<MainMenuPanel>(true).SendMessage("OnLoadMPSaveButtonClick", base.gameObject);
				}
				else if (this.inputService.GetControlDown(Control.ShowCreateGame))
				{
					SingletonManager.Get<MainMenuPanel>(true).SendMessage("OnMultiplayerCreateButtonClick", base.gameObject);
				}
			}
			yield return null;
		}
		yield break;
	}
	
	
	private LobbyDescription GetLobbyDesc(int index)
	{
		LobbyDescription result = null;
		// Builds a description from the lobby ID found at that result index.
		ulong lobbyIDByIndex = this.matchMakingService.GetLobbyIDByIndex(index);
		result = new LobbyDescription(this.matchMakingService, lobbyIDByIndex);
		return result;
	}
	
	
	private void OnSortByNameButtonClick(GameObject gameObject)
	{
		// Pressing the same sort button again flips the direction. Coming from any other method
		// starts ascending.
		if (this.sortingMethod == SessionListPanel.SortingMethod.NameAscending)
		{
			this.sortingMethod = SessionListPanel.SortingMethod.NameDescending;
		}
		else
		{
			this.sortingMethod = SessionListPanel.SortingMethod.NameAscending;
		}
		this.ApplySortingMethod();
	}
	
	
	private void OnSortBySlotsButtonClick(GameObject gameObject)
	{
		if (this.sortingMethod == SessionListPanel.SortingMethod.SlotsAscending)
		{
			this.sortingMethod = SessionListPanel.SortingMethod.SlotsDescending;
		}
		else
		{
			this.sortingMethod = SessionListPanel.SortingMethod.SlotsAscending;
		}
		this.ApplySortingMethod();
	}
	
	
	private void ApplySortingMethod()
	{
		// Each case replaces the list with a sorted copy and lights the matching toggle. None
		// leaves both order and toggles unchanged, and the table is rebuilt in every case.
		switch (this.sortingMethod)
		{
		case SessionListPanel.SortingMethod.NameAscending:
			this.LobbyDescriptions = (from l in this.LobbyDescriptions
			orderby l.Name
			select l).ToList<LobbyDescription>();
			this.sortByNameToggle.State = true;
			this.sortBySlotsToggle.State = false;
			break;
		case SessionListPanel.SortingMethod.NameDescending:
			this.LobbyDescriptions = (from l in this.LobbyDescriptions
			orderby l.Name descending
			select l).ToList<LobbyDescription>();
			this.sortByNameToggle.State = true;
			this.sortBySlotsToggle.State = false;
			break;
		case SessionListPanel.SortingMethod.SlotsAscending:
			this.LobbyDescriptions = (from l in this.LobbyDescriptions
			orderby l.NumberOfLobbyMembers
			select l).ToList<LobbyDescription>();
			this.sortByNameToggle.State = false;
			this.sortBySlotsToggle.State = true;
			break;
		case SessionListPanel.SortingMethod.SlotsDescending:
			this.LobbyDescriptions = (from l in this.LobbyDescriptions
			orderby l.NumberOfLobbyMembers descending
			select l).ToList<LobbyDescription>();
			this.sortByNameToggle.State = false;
			this.sortBySlotsToggle.State = true;
			break;
		}
		this.RefreshContent();
	}
	
	
	private void OnOverlayClick()
	{
	}
	
	
	private enum SortingMethod
	{
		None,
		NameAscending,
		NameDescending,
		SlotsAscending,
		SlotsDescending
	}
}
