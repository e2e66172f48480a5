using System;
using Cyrotor;
using Cyrotor.Unity.Session;

public class Session : SessionSteam
{
	#region Constants

	public const string LOBBYDATA_APPLICATION_CHECKSUM = "ApplicationChecksum";
	public const string LOBBYDATA_APPLICATIONVERSION = "ApplicationVersion";
	public const string LOBBYDATA_GAME_DIFFICULTY = "GameDifficulty";
	public const string LOBBYDATA_GAME_NAME = "GameName";
	public const string LOBBYDATA_GAME_SHIP = "GameShip";
	public const string LOBBYDATA_HERO_BY_PLAYER_ID = "HeroByPlayerID_{0}";
	public const string LOBBYDATA_LOBBY_TYPE = "LobbyType";
	public const string LOBBYDATA_PLAYER_IDS = "PlayerIDs";
	public const char LOBBYDATA_PLAYER_IDS_SEPARATOR = ';';
	public const string LOBBYDATA_SAVE_KEY = "SaveKey";
	public const string MEMBERDATA_HERO = "Hero";
	public const string MEMBERDATA_IS_READY = "IsReady";

	#endregion

	#region Properties

	public static double Time
	{
		get
		{
			return UnityEngine.Time.realtimeSinceStartup;
		}
	}

	public GameServer GameServer { get; private set; }

	public IGameClient GameClient { get; private set; }

	public bool LocalPlayerReady
	{
		get
		{
			return this.GetLobbyMemberData(this.UserID, Session.MEMBERDATA_IS_READY, false);
		}
		set
		{
			this.SetLobbyMemberData(Session.MEMBERDATA_IS_READY, value);
		}
	}

	public bool ReturnToLobby { get; set; }

	#endregion

	#region Methods

	public T GetLobbyMemberData<T>(ulong playerID, string key, T defaultValue)
	{
		if (string.IsNullOrEmpty(this.GetLobbyMemberData<string>(playerID, key)))
		{
			return defaultValue;
		}
		return this.GetLobbyMemberData<T>(playerID, key);
	}

	public T[] GetLobbyMemberDataOfEveryone<T>(string key, T defaultValue)
	{
		ulong[] playerIDs = this.GetActiveLobbyMembers();
		T[] values = new T[playerIDs.Length];
		for (int i = 0; i < playerIDs.Length; i++)
		{
			values[i] = this.GetLobbyMemberData(playerIDs[i], key, defaultValue);
		}
		return values;
	}

	public void PushAllLobbyData()
	{
		this.SetLobbyData(Session.LOBBYDATA_APPLICATIONVERSION, Cyrotor.Unity.Framework.Application.Version.ToString());
		this.SetLobbyData(Session.LOBBYDATA_APPLICATION_CHECKSUM, HashManager.GetCurrentHash());
		this.SetLobbyData(Session.LOBBYDATA_GAME_NAME, this.GetPlayerName(this.UserID));
		// A saved game's lobby is for the players of the save.
		string saveKey = this.GetLobbyDataString(Session.LOBBYDATA_SAVE_KEY);
		SaveInfo saveInfo = UserProfile.Data.SaveInfos.Find(info => info.Key == saveKey);
		ulong[] playerIDs = (saveInfo != null) ? saveInfo.PlayerIDs : this.GetActiveLobbyMembers();
		this.SetLobbyData(Session.LOBBYDATA_PLAYER_IDS, string.Join(Session.LOBBYDATA_PLAYER_IDS_SEPARATOR.ToString(), playerIDs));
	}

	public bool HasPlayerTimedOut(ulong playerID)
	{
		GameClientConnection gameClientConnection;
		if (this.GameServer != null && this.GameServer.GameClientConnections.TryGetValue(playerID, out gameClientConnection))
		{
			return gameClientConnection.GameClientConnectionState == GameClientConnectionState.ConnectionToServerHasTimedOut;
		}
		GameClient gameClient = this.GameClient as GameClient;
		return gameClient != null && playerID == this.GetOwnerId() && gameClient.GameClientConnectionState == GameClientConnectionState.ConnectionToServerHasTimedOut;
	}

	public void OnError(SessionBase.ErrorLevel errorLevel, string message, int errorCode, bool silent)
	{
		Diagnostics.LogError("[Session] {0} error '{1}' (0x{2:x4}).", new object[] { errorLevel, message, errorCode });
		if (!silent)
		{
			SingletonManager.Get<RequesterPanel>(true).Display(AgeLocalizer.Instance.LocalizeString(message), null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
		}
		if (errorLevel == SessionBase.ErrorLevel.Fatal && this.GameClient != null)
		{
			this.GameClient.Disconnect(GameDisconnectionReason.SteamFailure, errorCode);
		}
	}

	public override void Update()
	{
		base.Update();
		if (this.GameClient == null && this.IsOpened && (this.SessionMode == SessionMode.Single || Array.TrueForAll(this.GetLobbyMemberDataOfEveryone(Session.MEMBERDATA_IS_READY, false), ready => ready)))
		{
			Diagnostics.Log("[Session] Launching the game ({0} mode, hosting: {1}).", new object[] { this.SessionMode, this.IsHosting });
			if (this.IsHosting)
			{
				this.GameServer = new GameServer(this);
			}
			this.GameClient = new GameClient(this);
		}
		if (this.GameServer != null)
		{
			this.GameServer.Update();
		}
		if (this.GameClient != null)
		{
			((GameClient)this.GameClient).Update();
		}
	}

	protected override void OnSessionChange(SessionChangeEventArgs e)
	{
		base.OnSessionChange(e);
		if (e.Action != SessionChangeAction.Dispose)
		{
			return;
		}
		if (this.GameClient != null)
		{
			this.GameClient.Dispose();
			this.GameClient = null;
		}
		if (this.GameServer != null)
		{
			this.GameServer.Dispose();
			this.GameServer = null;
		}
	}

	#endregion
}
