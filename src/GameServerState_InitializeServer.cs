/*
 * Brings up the game server, then moves to GameServerState_LaunchGame. A local session skips
 * Steam: it notifies GameServer and posts the change at once. Otherwise InitializeServer shuts
 * down any previous Steam game server, subscribes to the server service's connect events,
 * initializes the Steam game server and logs on anonymously. The connected callback sets the
 * connected flag, and Run posts the state change from then on. End detaches the handlers.
 */
using System;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

public class GameServerState_InitializeServer : GameServerState
{
	/// <summary>
	/// Set once the event handlers have been attached, so that End detaches them only in that case
	/// and only once.
	/// </summary>
	private bool bond;

	/// <summary>
	/// Polled by Run; it becomes true on the local path or in the servers-connected callback.
	/// </summary>
	private bool connected;

	private IServerService serversService;

	private SteamGameServer steamGameServer;

	public GameServerState_InitializeServer(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		connected = false;
		if (base.GameServer.Session.SessionMode == SessionMode.Local)
		{
			base.GameServer.OnSteamGameServerCreated();
			base.GameServer.PostStateChange(typeof(GameServerState_LaunchGame), new object[0]);
			connected = true;
			return;
		}
		InitializeServer();
	}

	public override void End(bool abort)
	{
		base.End(abort);
		if (bond)
		{
			if (serversService != null)
			{
				serversService.ServerSteamServersConnected -= ISteamServerService_SteamServersConnected;
				serversService.ServerSteamServerConnectFailure -= ISteamServerService_SteamServerConnectFailure;
				serversService.ServerSteamServersDisconnected -= ISteamServerService_SteamServersDisconnected;
			}
			bond = false;
		}
	}

	public override void Run()
	{
		base.Run();
		if (connected)
		{
			Diagnostics.Log("----- READY TO LAUNCH -----", new object[0]);
			base.GameServer.PostStateChange(typeof(GameServerState_LaunchGame), new object[0]);
		}
	}

	private void InitializeServer()
	{
		// Any running server is disconnected and shut down first, so that Init starts from a clean
		// Steam game server.
		if (SteamAPI.SteamGameServer != null)
		{
			base.GameServer.Disconnect();
		}
		SteamGameServer.Shutdown();
		serversService = Services.GetService<IServerService>();
		if (serversService != null)
		{
			serversService.ServerSteamServersConnected += ISteamServerService_SteamServersConnected;
			serversService.ServerSteamServerConnectFailure += ISteamServerService_SteamServerConnectFailure;
			serversService.ServerSteamServersDisconnected += ISteamServerService_SteamServersDisconnected;
		}
		// This is set even when no service was found; End checks serversService separately before
		// detaching.
		bond = true;
		EServerMode mode = EServerMode.eServerModeAuthenticationAndSecure;
		// The IP is given as 0; the ports and version come from Runtime, and the mode requires
		// authentication and secure connections.
		if (SteamGameServer.Init(0u, Runtime.SteamPort, Runtime.GamePort, Runtime.QueryPort, mode, Runtime.Version))
		{
			steamGameServer = SteamAPI.SteamGameServer;
			Diagnostics.Assert(steamGameServer != null);
			Diagnostics.Log("SteamGameServer Initialized.", new object[0]);
			steamGameServer.SetProduct(Application.Name);
			steamGameServer.SetModDir(Runtime.ModDir);
			// Heartbeats to the Steam master server are on only when GameServer.IsPublic.
			steamGameServer.EnableHeartbeats(base.GameServer.IsPublic);
			// The logon result arrives later, through the connected or connect-failure handler.
			steamGameServer.LogOnAnonymous();
		}
		else
		{
			Diagnostics.LogError("SteamGameServer Initialization Failed.", new object[0]);
			// On failure, the server is shut down, a localized message is shown, and the game
			// returns to the main menu. The connected flag stays false, so Run never posts
			// LaunchGame.
			SteamGameServer.Shutdown();
			SingletonManager.Get<RequesterPanel>(true).Display(AgeLocalizer.Instance.LocalizeString("%GameServerInitFailMessage"), null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
			Services.GetService<IGameControlService>().GoBackToMainMenu(true);
		}
	}

	private void ISteamServerService_SteamServersConnected(object sender, SteamServersConnectedEventArgs e)
	{
		Diagnostics.Assert(steamGameServer.SteamID.IsValid);
		Diagnostics.Log("----- Serveur Connected -----", new object[0]);
		Cyrotor.Unity.Steam.ISteamMatchMakingService service = Services.GetService<Cyrotor.Unity.Steam.ISteamMatchMakingService>();
		// This ties the session's Steam lobby to this server's SteamID, with IP and port passed as
		// 0.
		service.SteamMatchMaking.SetLobbyGameServer(base.GameServer.Session.SteamIDLobby, 0u, 0, steamGameServer.SteamID);
		base.GameServer.OnSteamGameServerCreated();
		connected = true;
	}

	private void ISteamServerService_SteamServerConnectFailure(object sender, SteamServerConnectFailureEventArgs e)
	{
		Diagnostics.LogError("----- Server Connect Failure {0} -----", new object[]
		{
			e.Message.m_eResult
		});
		// A connect failure is raised as a fatal session error carrying the Steam result code.
		base.GameServer.Session.OnError(SessionBase.ErrorLevel.Fatal, "%GameServerSteamServerConnectFailure", (int)e.Message.m_eResult, false);
	}

	private void ISteamServerService_SteamServersDisconnected(object sender, SteamServersDisconnectedEventArgs e)
	{
		// A disconnect is only logged; connected is not reset.
		Diagnostics.LogWarning("----- Server Disconnected {0} -----", new object[]
		{
			e.Message.m_eResult
		});
	}
}
