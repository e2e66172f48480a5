using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;

public class RuntimeState_Lobby : RuntimeState
{
	private ISessionService sessionService;

	private SessionMode sessionMode;

	private ulong lobbyID;

	private string saveKey;

	private int playerCount;

	// Parameters: {SessionMode}, {SessionMode, saveKey, slotCount}, {SessionMode, lobbyID, saveKey, playerCount} or {lobbyID}.
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		this.sessionMode = SessionMode.ONLINE_MULTIPLAYER;
		this.lobbyID = 0UL;
		this.saveKey = null;
		this.playerCount = -1;
		int index = 0;
		if (parameters.Length > index && parameters[index] is SessionMode)
		{
			this.sessionMode = (SessionMode)parameters[index++];
		}
		if (parameters.Length > index && parameters[index] is ulong)
		{
			this.lobbyID = (ulong)parameters[index++];
		}
		if (parameters.Length > index + 1)
		{
			this.saveKey = parameters[index] as string;
			this.playerCount = (int)parameters[index + 1];
		}

		this.sessionService = Services.GetService<ISessionService>();
		if (this.sessionService != null)
		{
			this.sessionService.SessionChange += new EventHandler<SessionChangeEventArgs>(SessionService_SessionChange);
			this.sessionService.ReleaseSession();
			this.sessionService.CreateSession();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);

		if (this.sessionService != null)
		{
			this.sessionService.SessionChange -= new EventHandler<SessionChangeEventArgs>(SessionService_SessionChange);
			this.sessionService.ReleaseSession();
			this.sessionService = null;
		}
	}

	private int GetMaxPlayerCount()
	{
		if (this.sessionMode == SessionMode.OFFLINE_SINGLEPLAYER)
		{
			return 1;
		}
		if (this.playerCount > 0)
		{
			return this.playerCount;
		}
		return SingletonManager.Get<GameNetworkManager>(true).GetMultiplayerMaxPlayerCount();
	}

	private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case SessionChangeAction.SessionCreate:
			if (this.lobbyID == 0UL)
			{
				Diagnostics.Log("The session has been created; opening the session in '{0}' mode...", this.sessionMode);
				e.Session.Open(this.sessionMode, this.GetMaxPlayerCount());
			}
			else if (!((Session)e.Session).Join(this.sessionMode, this.lobbyID))
			{
				Diagnostics.LogWarning("RuntimeState_Lobby: cannot join the lobby {0}.", this.lobbyID);
				SingletonManager.Get<RequesterPanel>(true).Display("%Error_LobbyJoinAvailability", null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
				Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
			}
			break;
		case SessionChangeAction.Aborted:
			// Kicked by the host.
			Services.GetService<IGameControlService>().GoBackToMainMenu(true);
			break;
		case SessionChangeAction.Opened:
			if (SingletonManager.Get<GameNetworkManager>(true).IsMultiplayerSession())
			{
				Session session = e.Session as Session;
				if (session != null && !string.IsNullOrEmpty(this.saveKey))
				{
					session.SetLobbyData(Session.LOBBYDATA_SAVE_KEY, this.saveKey);
				}
				SingletonManager.Get<GameSelectionPanel>(true).Display(true, this.saveKey, this.playerCount);
			}
			break;
		}
	}
}
