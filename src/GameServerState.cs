/*
 * Base class for server states. It holds the owning GameServer and gives subclasses polling
 * helpers. Each check walks every client connection: disconnected ones are skipped, authenticated
 * ones must match the expected value, and any other connection state fails the check at once.
 * Subclasses call these from per-frame coroutines until they return true.
 * RespondToDownloadGameRequests answers each client's pending download-game request at most once.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Steam;

public class GameServerState : GameState
{
	public GameServerState(GameServer gameServer)
	{
		Diagnostics.Assert(gameServer != null);
		this.GameServer = gameServer;
	}

	~GameServerState()
	{
		this.GameServer = null;
	}

	/// <summary>
	/// Scratch list shared by all instances and refilled on each call to the params overload, so
	/// its contents only hold for the duration of one call.
	/// </summary>
	private static readonly List<string> TypeNames = new List<string>();

	protected GameServer GameServer { get; private set; }

	protected void RespondToDownloadGameRequests()
	{
		foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
		{
			switch(gameClientConnection.GameClientConnectionState)
			{
				case GameClientConnectionState.AuthenticatedToServer:
					// A response is sent only when a request has arrived and has not yet been
					// answered. The Responded flag is set before sending, so repeated per-frame
					// calls do not send it a second time.
					if ((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.DownloadGameRequestReceived) != (GameClientConnectionFlags)0)
					{
						if ((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.DownloadGameRequestResponded) == (GameClientConnectionFlags)0)
						{
							gameClientConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestResponded;
							// The response carries Dungeon.NextDungeonGenerationParams as read at
							// the moment of sending.
							Message message = new GameServerDownloadGameResponseMessage(Dungeon.NextDungeonGenerationParams);
							this.GameServer.SendMessage(ref message, new ulong[]
							{
								gameClientConnection.SteamIDRemote
							});
							Diagnostics.Log("[Net] Download Game Request from {0} has been responded to.", new object[]
							{
								gameClientConnection.SteamIDRemote
							});
						}
					}
					break;
				case GameClientConnectionState.DisconnectedFromServer:
					break;
				default:
					break;
			}
		}
	}

	protected bool VerifyGameClientOrderProcessingSynchronization()
	{
		GameClientConnection gameClientConnection;
		// The host's own connection, looked up by GameServer.UserID, is the reference. If it is
		// absent, synchronization is reported as false.
		if (!this.GameServer.GameClientConnections.TryGetValue(this.GameServer.UserID, out gameClientConnection))
		{
			Diagnostics.LogError("[Net][GameServer] Cannot retrieve host's connection.", new object[0]);
			return false;
		}

		foreach (GameClientConnection gameClientConnection2 in this.GameServer.GameClientConnections.Values)
		{
			GameClientConnectionState gameClientConnectionState = gameClientConnection2.GameClientConnectionState;
			switch (gameClientConnectionState)
			{
				case GameClientConnectionState.AuthenticatedToServer:
					// Each authenticated client must have acknowledged exactly the host's last
					// order serial. For example, host at 12 and a client at 11 gives false until
					// that client catches up. The host also meets itself in this loop and always
					// matches.
					if (gameClientConnection2.LastAcknowledgedOrderSerial != gameClientConnection.LastAcknowledgedOrderSerial)
					{
						return false;
					}
					break;
				case GameClientConnectionState.DisconnectedFromServer:
					break;
				default:
					return false;
			}
		}

		return true;
	}

	protected bool VerifyGameClientStateSynchronization<T>() where T : GameClientState
	{
		string assemblyQualifiedName = typeof(T).AssemblyQualifiedName;
		List<ulong> users = new List<ulong>();
		// Only connections whose remote Steam ID belongs to a current lobby player take part, so a
		// connection from someone no longer in the lobby does not block the check.
		ulong[] lobbyPlayerIDs = SingletonManager.Get<GameNetworkManager>(true).GetLobbyPlayerIDs();
		for (int i = 0; i < lobbyPlayerIDs.Length; i++)
		{
			users.Add(lobbyPlayerIDs[i]);
		}

		foreach (GameClientConnection gameClientConnection in GameServer.GameClientConnections.Values)
		{
			if (!users.Contains(gameClientConnection.SteamIDRemote)) 
			{
				Diagnostics.LogWarning("GameServerState.VerifyGameClientStateSynchronization: Ignoring {0} user because it's not in lobby", new object[] {gameClientConnection.SteamIDRemote});
				continue;
			}

			GameClientConnectionState gameClientConnectionState = gameClientConnection.GameClientConnectionState;
			switch (gameClientConnectionState)
			{
				case GameClientConnectionState.AuthenticatedToServer:
					// GameClientState holds the assembly-qualified name string of the state the
					// client reported, so the comparison is an exact string match.
					if (gameClientConnection.GameClientState != assemblyQualifiedName)
					{
						return false;
					}
					break;
				case GameClientConnectionState.DisconnectedFromServer:
					break;
				default:
					return false;
			}
		}

		return true;
	}

	protected bool VerifyGameClientStateSynchronization(params Type[] types)
	{
		TypeNames.Clear();
		for (int i = 0; i < types.Length; i++)
		{
			TypeNames.Add(types[i].AssemblyQualifiedName);
		}

		foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
		{
			GameClientConnectionState gameClientConnectionState = gameClientConnection.GameClientConnectionState;
			switch (gameClientConnectionState)
			{
				case GameClientConnectionState.AuthenticatedToServer:
					// Here a client passes if it is in any one of the given state types.
					if (!TypeNames.Contains(gameClientConnection.GameClientState))
					{
						return false;
					}
					break;
				case GameClientConnectionState.DisconnectedFromServer:
					break;
				default:
					return false;
			}
		}

		return true;
	}
}
