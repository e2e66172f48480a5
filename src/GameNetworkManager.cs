/*
 * Routes remote procedure calls between Steam lobby members and watches for players or the host
 * leaving the game. A send picks recipients from the session's lobby, turns the arguments into a
 * compact JSON fragment and hands one message per remote recipient to a message box; calls aimed
 * at the local player are dispatched directly. A received message is first timed to record lag,
 * then deserialized and dispatched the same way. Dispatch finds a target object by unique ID,
 * singleton type or AI target key, looks up a non-public method by reflection, converts each
 * argument to that method's parameter type and invokes it. Session lookups are lazy and shared by
 * all helpers, and several scratch fields are overwritten on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
using Cyrotor.Interop.Steamworks;
using UnityEngine;
using WyrmTale;

/// <summary>
/// Unity calls Update once per frame, and that drives the leave monitoring; everything else here
/// runs only when another object calls it.
/// </summary>
public class GameNetworkManager : MonoBehaviour
{

	private Dictionary<ulong, float> lastLagByPlayer = new Dictionary<ulong, float>(); // last tick lag for each player
	private Dictionary<ulong, float> maxLagByPlayer = new Dictionary<ulong, float>(); // max lag for each player since encounter start
	private Dictionary<ulong, float[]> lagSamplesByPlayer = new Dictionary<ulong, float[]>(); // a list of the last C lags for each player
	private Dictionary<ulong, int> nextLagSampleIndexByPlayer = new Dictionary<ulong, int>(); // the next sample index (within lagSamples) to be written for each player

	/// <summary>
	/// Keys are the RPC enum name followed by the send mode's integer value in parentheses. Each
	/// remote recipient adds one count, and calls that only run locally are never counted.
	/// </summary>
	[NonSerialized]
	public Dictionary<string,int>	RPCCountByName = new Dictionary<string,int>();
	/// <summary>
	/// Adds the serialized argument string's length once per remote recipient, so a message sent to
	/// three peers adds its length three times.
	/// </summary>
	[NonSerialized]
	public Dictionary<string,int>	RPCSizeByName = new Dictionary<string,int>();

	/// <summary>
	/// Set by StartMonitorPlayerLeft; MonitoringUpdate checks players only while this is true and
	/// OnPlayerLeft has at least one subscriber.
	/// </summary>
	private bool monitorPlayerLeft;
	/// <summary>
	/// Snapshot of the lobby members taken when monitoring starts. Each entry is removed once its
	/// departure is reported, and players who join later are never added.
	/// </summary>
	private List<ulong> monitoredPlayerIDs;
	private bool monitorServerLeft;
	/// <summary>
	/// Owner ID captured at start; a different owner ID later counts as the server having left.
	/// </summary>
	private ulong monitoredServerID;

	private List<ulong> alreadyKickedPlayers = new List<ulong>(); // list of already kicked player by a critical lag
	private ulong[] _lobbyPlayerIDs;
	private ulong _serverID;

	[SerializeField]
	private bool debugRPCs = false;
	[SerializeField]
	private int lagSampleCount;
	[SerializeField]
	private float maxAverageLagBeforeKick;
	[SerializeField]
	private SteamNetworking.EP2PSend reliableP2PSendMode = SteamNetworking.EP2PSend.k_EP2PSendReliable;
	[SerializeField]
	private SteamNetworking.EP2PSend unreliableP2PSendMode;
	/// <summary>
	/// Cached local Steam ID; ulong.MaxValue means it is not known yet, and GetLocalPlayerID
	/// refreshes it.
	/// </summary>
	private ulong localPlayerID = ulong.MaxValue;
	/// <summary>
	/// Working values for SendRPC and the dispatch methods below, overwritten on every call; a
	/// value only means something during the call that set it.
	/// </summary>
	private ulong _localPlayerID;
	private ulong _remotePlayerID;
	private List<ulong> _remotePlayerIDs = new List<ulong>();
	private Message _rpcMessage;
	private string _serializedArgs;
	private GameClientRPCMessage _gcRPCMessage;
	private JSON _json = new JSON();
	private object[] _args;
	private string _stringParam1;
	private string _stringParam2;
	private string _stringParam3;
	private StaticString _staticStringParam1;
	private StaticString _staticStringParam2;
	private object[] _objectsParam;
	[SerializeField]
	private bool debugRPCProxies = false;
	private UnityEngine.Component _uniqueComp;
	private UnityEngine.Component _component;
	private Type _componentType;
	private StaticString _methodName;
	private MethodInfo _rpcMethod;
	private ParameterInfo[] _paramInfos;
	/// <summary>
	/// Methods for AI target RPCs are always looked up on this type, not on the runtime type of the
	/// chosen target.
	/// </summary>
	private Type _aiTargetType = typeof(AITarget);
	private AITarget[] _aiTargets;
	private AITarget _aiTarget;
	/// <summary>
	/// Per-object cache of GetComponent results keyed by type name. Entries stay until
	/// ClearCachedComponents or ResetCachedComponents removes them.
	/// </summary>
	private Dictionary<UnityEngine.Component, Dictionary<string,UnityEngine.Component>> cachedComponents = new Dictionary<UnityEngine.Component, Dictionary<string, UnityEngine.Component>>();
	/// <summary>
	/// Per-object AITarget arrays, kept until ClearCachedAITargets or ResetCachedAITargets removes
	/// them.
	/// </summary>
	private Dictionary<UnityEngine.Component, AITarget[]> cachedAITargets = new Dictionary<UnityEngine.Component, AITarget[]>();
	/// <summary>
	/// Memoized "RPC_" method names, so the format string is built only once per AITargetRPC value.
	/// </summary>
	private Dictionary<AITargetRPC, string> aiTargetRPCStrings = new Dictionary<AITargetRPC, string>();
	/// <summary>
	/// Per type, maps a method name to its MethodInfo; failed lookups are stored as null too.
	/// </summary>
	private Dictionary<Type, Dictionary<StaticString, MethodInfo>> cachedMethods = new Dictionary<Type, Dictionary<StaticString, MethodInfo>>();

	private ISessionService sessionManager;
	private IMessageBox messageBox;
	private ITimeSynchronizationService timeSyncManager;
	private IGameService gameManager;

	/// <summary>
	/// StopMonitorPlayerLeft drops every subscriber, and so does a server departure, so handlers
	/// must subscribe again after monitoring restarts.
	/// </summary>
	public event PlayerLeftHandler OnPlayerLeft;
	public delegate void PlayerLeftHandler(ulong playerID, StaticString playerName);

	public event ServerLeftHandler OnServerLeft;
	public delegate void ServerLeftHandler(ulong playerID, StaticString playerName);


	#region PlayerLeft

	/// <summary>
	/// Does nothing if monitoring is already on or the session is not an open multiplayer one;
	/// otherwise it snapshots the current lobby members as the players to watch.
	/// </summary>
	public void StartMonitorPlayerLeft()
	{
		if (monitorPlayerLeft) return;
		if (!IsMultiplayerSession())
		{
			Diagnostics.LogError("GameNetworkManager.MonitorPlayerLeft: not in multiplayer session!");
			return;
		}

		Diagnostics.Log("StartMonitorPlayerLeft");

		monitorPlayerLeft = true;
		monitoredPlayerIDs = new List<ulong>(GetLobbyPlayerIDs());
	}

	public void StopMonitorPlayerLeft()
	{
		if (!monitorPlayerLeft) return;

		Diagnostics.Log("StopMonitorPlayerLeft");

		monitorPlayerLeft = false;
		// Setting the event to null removes every subscriber, not just the caller's own handler.
		OnPlayerLeft = null;
	}

	public void StartMonitorServerLeft()
	{
		if (monitorServerLeft) return;
		if (!IsMultiplayerSession())
		{
			Diagnostics.LogError("GameNetworkManager.MonitorServerLeft: not in multiplayer session!");
			return;
		}

		Diagnostics.Log("StartMonitorServerLeft");

		monitorServerLeft = true;
		// In multiplayer this is the lobby owner's ID.
		monitoredServerID = GetServerPlayerID();
	}

	public void StopMonitorServerLeft()
	{
		if (!monitorServerLeft) return;

		Diagnostics.Log("StopMonitorServerLeft");

		monitorServerLeft = false;
		OnServerLeft = null;
	}

	private void Update()
	{
		MonitoringUpdate();
	}

	/// <summary>
	/// The server check runs first. Once the server is judged gone, both monitors stop and their
	/// handlers are cleared, so the player check below is skipped in that same frame. A departure
	/// is declared when the ID is no longer in the lobby (or the owner changed), the session is
	/// gone, the session reports a timeout, there is no game client, or the client is in the
	/// disconnected-from-server state.
	/// </summary>
	private void MonitoringUpdate()
	{
		if (gameManager == null)
		{
			gameManager = Services.GetService<IGameService>();
		}

		if (monitorServerLeft && OnServerLeft != null)
		{
			_serverID = GetServerPlayerID();

			bool	serverLeft = false;

			if (_serverID != monitoredServerID)
			{
				Diagnostics.Log("Server not in lobby anymore");
				serverLeft = true;
			}
			else
			{
				Session session = GetSession();
				if (session == null)
				{
					Diagnostics.Log("Server not in player list anymore (session is null)");
					serverLeft = true;
				}
				else if (session.HasPlayerTimedOut(_serverID))
				{
					Diagnostics.Log("Server timed out");
					serverLeft = true;
				}
				else
				{
					IGameClient gameClient = GetSession().GameClient;
					if (gameClient == null)
					{
						Diagnostics.Log("Server not in player list anymore (gameClient is null)");
						serverLeft = true;
					}
					else
					{
						FiniteState state = gameClient.CurrentState;
						if (state is GameClientState_DisconnectedFromServer)
						{
							Diagnostics.Log("Server not in player list anymore (GameClientState={0})",state);
							serverLeft = true;
						}
					}
				}
			}

			if (serverLeft)
			{
				Diagnostics.LogWarning("OnServerLeft");
				// Handlers receive only the ID; the name argument is always null here.
				OnServerLeft(monitoredServerID, null);
				// Stopping clears both events, so no further leave callbacks fire until monitoring
				// restarts and handlers subscribe again.
				StopMonitorPlayerLeft();
				StopMonitorServerLeft();
			}
		}

		if (monitorPlayerLeft && OnPlayerLeft != null)
		{
			// Re-read every frame; in single player this holds only the local ID.
			_lobbyPlayerIDs = GetLobbyPlayerIDs();

			for (int i = 0; i < monitoredPlayerIDs.Count; i++)
			{
				ulong playerID = monitoredPlayerIDs[i];

				bool playerLeft = false;

				if (!_lobbyPlayerIDs.Contains(playerID))
				{
					Diagnostics.Log("Player #{0} not in lobby anymore", playerID);
					playerLeft = true;
				}
				else
				{
					Session session = GetSession();
					if (session == null)
					{
						Diagnostics.Log("Player #{0} not in player list anymore (session is null)", playerID);
						playerLeft = true;
					}
					else if (session.HasPlayerTimedOut(playerID))
					{
						Diagnostics.Log("Server timed out");
						playerLeft = true;
					}
					else
					{
						IGameClient gameClient = GetSession().GameClient;
						if (gameClient == null)
						{
							Diagnostics.Log("Player #{0} not in player list anymore (gameClient is null)", playerID);
							playerLeft = true;
						}
						else
						{
							FiniteState state = gameClient.CurrentState;
							if (state is GameClientState_DisconnectedFromServer)
							{
								Diagnostics.Log("Player #{0} not in player list anymore (GameClientState={1})", playerID, state);
								playerLeft = true;
							}
						}
					}
				}

				if (playerLeft)
				{
					Diagnostics.LogWarning("OnPlayerLeft id={0}", playerID);
					OnPlayerLeft(playerID, null);
					// Removing the entry and then breaking keeps the loop index valid and reports
					// at most one departure per frame. For example, if players A and B leave
					// together, A is reported in this frame and B in the next.
					monitoredPlayerIDs.RemoveAt(i);
					break; // do it one by one
				}
			}
		}
	}

	#endregion

	/// <summary>
	/// Lets players kicked for lag be kicked again; lag samples and maxima are left as they are.
	/// </summary>
	public void ResetRPCAndLagMonitoring()
	{
		Diagnostics.Log("[GNM] ResetRPCAndLagMonitoring");
		alreadyKickedPlayers.Clear();
	}

	/// <summary>
	/// Creates all four per-player lag entries on first use. Every sample slot starts at -1, which
	/// GetAverageLagForPlayer treats as empty.
	/// </summary>
	private void AssertLagForPlayerIsDefined(ulong playerID)
	{
		if (!lagSamplesByPlayer.ContainsKey(playerID))
		{
			lagSamplesByPlayer.Add(playerID, new float[lagSampleCount]);
			for (int i = 0; i < lagSampleCount; i++)
			{
				lagSamplesByPlayer[playerID][i] = -1;
			}
		}
		if (!nextLagSampleIndexByPlayer.ContainsKey(playerID))
		{
			nextLagSampleIndexByPlayer.Add(playerID, 0);
		}
		if (!lastLagByPlayer.ContainsKey(playerID))
		{
			lastLagByPlayer.Add(playerID, -1);
		}
		if (!maxLagByPlayer.ContainsKey(playerID))
		{
			maxLagByPlayer.Add(playerID, -1);
		}
	}

	/// <summary>
	/// Stores the lag in a ring buffer. With lagSampleCount 3, samples go to slots 0, 1 and 2, then
	/// the fourth overwrites slot 0, so the buffer always holds the latest three.
	/// </summary>
	private void AddLagForPlayer(ulong playerID, float lag)
	{
		AssertLagForPlayerIsDefined(playerID);

		lagSamplesByPlayer[playerID][nextLagSampleIndexByPlayer[playerID]] = lag;
		lastLagByPlayer[playerID] = lag;
		maxLagByPlayer[playerID] = Mathf.Max(maxLagByPlayer[playerID], lag);

		nextLagSampleIndexByPlayer[playerID]++;
		if (nextLagSampleIndexByPlayer[playerID] >= lagSampleCount)
		{
			nextLagSampleIndexByPlayer[playerID] = 0;
		}

		// lag monitoring here
		float averageLag = GetAverageLagForPlayer(playerID);
		// A kick happens only on the host, only once per player until ResetRPCAndLagMonitoring,
		// and only while a dungeon is both started and displayed. Because the average is -1 until
		// every slot is filled, a non-negative threshold cannot be crossed before lagSampleCount
		// samples have arrived.
		if (averageLag > maxAverageLagBeforeKick && IsServer() && !alreadyKickedPlayers.Contains(playerID))
		{
			Dungeon dungeon = SingletonManager.Get<Dungeon>(false);
			if (dungeon != null && dungeon.IsStarted && dungeon.IsDisplayed)
			{
				Diagnostics.LogWarning("[GNM] Player #{0} is lagging: averageLag={1}s => KICK!",playerID,averageLag);
				KickPlayer(playerID,PlayerKickReason.CriticalLag);
				alreadyKickedPlayers.Add(playerID);
			}
		}
	}

	/// <summary>
	/// Returns the mean only when every slot holds a non-negative sample, and -1 otherwise. For
	/// example, samples 0.1, 0.2, 0.3 and 0.2 give 0.2. If any slot is still -1, or a negative lag
	/// was recorded because the sender's time was ahead, the result is -1.
	/// </summary>
	public float GetAverageLagForPlayer(ulong playerID)
	{
		AssertLagForPlayerIsDefined(playerID);

		float average = 0;
		int validSampleCount = 0;
		for (int i = 0; i < lagSampleCount; i++)
		{
			if (lagSamplesByPlayer[playerID][i] >= 0)
			{
				average += lagSamplesByPlayer[playerID][i];
				validSampleCount++;
			}
		}

		if (validSampleCount == lagSampleCount)
		{
			return average/validSampleCount;
		}

		return -1;
	}

	/// <summary>
	/// Returns -1 until the first message from that player has been timed.
	/// </summary>
	public float GetLastLagForPlayer(ulong playerID)
	{
		AssertLagForPlayerIsDefined(playerID);
		return lastLagByPlayer[playerID];
	}

	/// <summary>
	/// Holds the highest lag seen; nothing in this class lowers it once it is set.
	/// </summary>
	public float GetMaxLagForPlayer(ulong playerID)
	{
		AssertLagForPlayerIsDefined(playerID);
		return maxLagByPlayer[playerID];
	}

	/// <summary>
	/// The eight public wrappers differ only in recipients (All includes the local player, Others
	/// excludes it) and in reliable or unreliable mode; they pass 0 as the player ID unless one
	/// player is targeted.
	/// </summary>
	public void SendRPCToAll(RPCProxyName rpcProxyName, params object[] args)
	{
		SendRPC(rpcProxyName,RPCMode.All,0,reliableP2PSendMode,args);
	}

	public void SendUnreliableRPCToAll(RPCProxyName rpcProxyName, params object[] args)
	{
		SendRPC(rpcProxyName,RPCMode.All,0,unreliableP2PSendMode,args);
	}

	public void SendRPCToOthers(RPCProxyName rpcProxyName, params object[] args)
	{
		SendRPC(rpcProxyName,RPCMode.Others,0,reliableP2PSendMode,args);
	}

	public void SendUnreliableRPCToOthers(RPCProxyName rpcProxyName, params object[] args)
	{
		SendRPC(rpcProxyName,RPCMode.Others,0,unreliableP2PSendMode,args);
	}

	public void SendRPCToServer(RPCProxyName rpcProxyName, params object[] args)
	{
		SendRPC(rpcProxyName,RPCMode.Server,0,reliableP2PSendMode,args);
	}

	public void SendUnreliableRPCToServer(RPCProxyName rpcProxyName, params object[] args)
	{
		SendRPC(rpcProxyName,RPCMode.Server,0,unreliableP2PSendMode,args);
	}

	public void SendRPCToPlayer(ulong playerID, RPCProxyName rpcProxyName, params object[] args)
	{
		SendRPC(rpcProxyName,RPCMode.Player,playerID,reliableP2PSendMode,args);
	}

	public void SendUnreliableRPCToPlayer(ulong playerID, RPCProxyName rpcProxyName, params object[] args)
	{
		SendRPC(rpcProxyName,RPCMode.Player,playerID,unreliableP2PSendMode,args);
	}

	/// <summary>
	/// Builds the list of remote recipients and decides whether the call also runs locally. All and
	/// Others take the lobby minus the local ID, and only All runs locally too. Server runs locally
	/// on the host or in single player and otherwise goes to the owner. Player runs locally when
	/// the ID is the local player's own.
	/// </summary>
	private void SendRPC(RPCProxyName rpcProxyName, RPCMode mode, ulong playerID, SteamNetworking.EP2PSend sendMode, params object[] args)
	{
		if (timeSyncManager == null)
		{
			timeSyncManager = Services.GetService<ITimeSynchronizationService>();
		}

		_remotePlayerIDs.Clear();
		_localPlayerID = GetLocalPlayerID();

		bool sendLocally = false;

		switch (mode)
		{
			case RPCMode.All:
				_remotePlayerIDs.AddRange(GetLobbyPlayerIDs());
				_remotePlayerIDs.Remove(_localPlayerID);
				sendLocally = true;
				break;

			case RPCMode.Others:
				_remotePlayerIDs.AddRange(GetLobbyPlayerIDs());
				_remotePlayerIDs.Remove(_localPlayerID);
				break;

			case RPCMode.Server:
				if (IsServerOrSinglePlayer())
				{
					sendLocally = true;
				}
				else
				{
					_remotePlayerIDs.Add(GetServerPlayerID());
				}
				break;

			case RPCMode.Player:
				if (playerID == _localPlayerID)
				{
					sendLocally = true;
				}
				else
				{
					_remotePlayerIDs.Add(playerID);
				}
				break;
		}

		_serializedArgs = null;

		if (_remotePlayerIDs.Count > 0)
		{
			if (_serializedArgs == null)
			{
				// Serialize converts args in place (ulongs to hex strings, bools to 1 or 0). When
				// the call also runs locally, the local dispatch therefore receives these
				// converted values, and ConvertParameters turns them back.
				_serializedArgs = Serialize(args);
			}

			for (int i = 0; i < _remotePlayerIDs.Count; i++)
			{
				_remotePlayerID = _remotePlayerIDs[i];

				// A new message is built per recipient and stamped with the synchronized time
				// rounded to two decimals; the receiver subtracts this stamp from its own time to
				// measure lag.
				_rpcMessage = new GameClientRPCMessage(rpcProxyName,(timeSyncManager.Time).RoundWithDecimals(2),_serializedArgs);

				// send message to remote player
				SendRPCMessage(_rpcMessage, _remotePlayerID, sendMode);

				string strRPCKey = null;
				switch (rpcProxyName)
				{
					case RPCProxyName.UniqueID_RPC:
						// The RPC ID's position matches the argument layouts in
						// DoProcessRPCMessage: index 2 for UniqueID, 0 for Singleton and 3 for
						// AITarget.
						strRPCKey = ((int)args[2]).ToEnum<UniqueIDRPC>().ToString();
						break;
					case RPCProxyName.Singleton_RPC:
						strRPCKey = ((int)args[0]).ToEnum<SingletonRPC>().ToString();
						break;
					case RPCProxyName.AITarget_RPC:
						strRPCKey = ((int)args[3]).ToEnum<AITargetRPC>().ToString();
						break;
				}
				// Adding the send mode's integer value means the same RPC sent reliably and
				// unreliably is counted under separate keys.
				strRPCKey += "("+(int)sendMode+")";
				if (!RPCCountByName.ContainsKey(strRPCKey))
				{
					RPCCountByName.Add(strRPCKey,0);
				}
				RPCCountByName[strRPCKey]++;

				if (!RPCSizeByName.ContainsKey(strRPCKey))
				{
					RPCSizeByName.Add(strRPCKey,0);
				}
				RPCSizeByName[strRPCKey] += _serializedArgs.Length;
			}
		}

		if (sendLocally)
		{
			// send message to local player
			DoProcessRPCMessage(rpcProxyName, args, false);
		}
	}

	/// <summary>
	/// Sets the send mode on the shared message box for this one message only and restores the
	/// previous mode afterwards. The debug log assumes the message is a GameClientRPCMessage.
	/// </summary>
	private void SendRPCMessage(Message rpcMessage, ulong remoteSteamID, SteamNetworking.EP2PSend sendMode)
	{
		if (debugRPCs)
		{
			_gcRPCMessage = rpcMessage as GameClientRPCMessage;
			Diagnostics.Log("[GNM] SendRPCMessage: rpc={0} serial={1} remote={2}", _gcRPCMessage.RPCProxyName, _gcRPCMessage.SerializedArgs, remoteSteamID.ToString());
		}

		if (AssertMessageBoxIsSet())
		{
			SteamNetworking.EP2PSend lastSendingMode = messageBox.SteamNetworkingSendMode;
			messageBox.SteamNetworkingSendMode = sendMode;
			messageBox.SendMessage(ref rpcMessage, new ulong[] { remoteSteamID });
			messageBox.SteamNetworkingSendMode = lastSendingMode;
		}
	}

	/// <summary>
	/// Computes lag before dispatch. For example, a local synced time of 10.50 and a sending time
	/// of 10.20 record 0.30 s for the sender, which can lead to a kick on the host.
	/// </summary>
	public void OnRPCMessageReceived(GameClientRPCMessage rpcMessage, ulong senderID, bool fakeLagged = false)
	{
		if (timeSyncManager == null)
		{
			timeSyncManager = Services.GetService<ITimeSynchronizationService>();
		}

		float lag = (timeSyncManager.Time).RoundWithDecimals(2) - rpcMessage.SendingTime;
		AddLagForPlayer(senderID,lag);

		if (debugRPCs)
		{
			Diagnostics.Log("[GNM] Received rpc={0} sender={1} serial={2}",rpcMessage.RPCProxyName,senderID,rpcMessage.SerializedArgs);
		}

		// process message
		ProcessRPCMessage(rpcMessage, senderID);
	}

	/// <summary>
	/// Received arguments are raw JSON values, so DoProcessRPCMessage converts each positional
	/// argument to its expected type.
	/// </summary>
	public void ProcessRPCMessage(GameClientRPCMessage rpcMessage, ulong senderID)
	{
		RPCProxyName rpcProxyName = rpcMessage.RPCProxyName;
		_args = Deserialize(rpcMessage.SerializedArgs);

		DoProcessRPCMessage(rpcProxyName, _args);
	}

	/// <summary>
	/// Each case reads fixed argument positions. Integer IDs go through Convert.ChangeType, and the
	/// nested parameter list becomes an object[] that the proxy converts again against the target
	/// method's parameter types.
	/// </summary>
	public void DoProcessRPCMessage(RPCProxyName rpcProxyName, object[] args, bool convertParameters = true) // args to be converted
	{
		switch (rpcProxyName)
		{
			case RPCProxyName.UniqueID_RPC: // UniqueID_RPC(netSyncCategory,netSyncID,rpcID(UniqueIDRPC),(...rpcParameters...))
				_staticStringParam1 = ConvertParameter<StaticString>(args[0]); // netSyncCategory
				_objectsParam = ConvertParameter<object[]>(args[3]); // rpcParameters
				UniqueID_RPCProxy(_staticStringParam1,ConvertParameter<int>(args[1]),ConvertParameter<int>(args[2]),ref _objectsParam);
				break;

			case RPCProxyName.Singleton_RPC: // Singleton_RPC(rpcID(SingletonRPC),(...rpcParameters...))
				_objectsParam = ConvertParameter<object[]>(args[1]); // rpcParameters
				Singleton_RPCProxy(ConvertParameter<int>(args[0]),ref _objectsParam);
				break;

			case RPCProxyName.AITarget_RPC: // AITarget_RPC(targetCategory,targetID,targetKey,rpcID(AITargetRPC),(...rpcParameters...))
				_staticStringParam1 = ConvertParameter<StaticString>(args[0]); // targetCategory
				_staticStringParam2 = ConvertParameter<StaticString>(args[2]); // targetKey
				_objectsParam = ConvertParameter<object[]>(args[4]); // rpcParameters
				AITarget_RPCProxy(_staticStringParam1,ConvertParameter<int>(args[1]),_staticStringParam2,(ConvertParameter<int>(args[3])).ToEnum<AITargetRPC>(),ref _objectsParam);
				break;

			default:
				Diagnostics.LogError("[GNM] Invalid RPC called ('{0}')",rpcProxyName);
				break;
		}
	}

	/// <summary>
	/// Works in place and recurses into nested object[] arrays. A ulong becomes 16 lowercase hex
	/// digits, so 255 becomes "00000000000000ff", which ConvertParameter reads back in base 16. A
	/// bool becomes 1 or 0, which Convert.ChangeType turns back into a bool. Any other value is
	/// left for the JSON writer.
	/// </summary>
	private void ConvertArgForSerialization(ref object arg)
	{
		if (arg == null) return;

		if (arg is ulong)
		{
			arg = ((ulong)arg).ToString("x16");
		}
		else if (arg is bool)
		{
			arg = ((bool)arg) ? 1 : 0;
		}
		else if (arg.GetType() == typeof(object[]))
		{
			object[] parray = (object[])arg;
			for (int i = 0; i < parray.Length; i++)
			{
				ConvertArgForSerialization(ref parray[i]);
			}
		}
	}

	/// <summary>
	/// Puts args under key "a" in the shared JSON object and keeps only the array items;
	/// Deserialize rebuilds the same wrapper. The offsets 6 and 8 remove the six characters before
	/// the items and the two after them.
	/// </summary>
	private string Serialize(object[] args)
	{
		for (int i = 0; i < args.Length; i++)
		{
			ConvertArgForSerialization(ref args[i]);
		}

		_json["a"] = args;
		string serial = _json.serialized;
		serial = serial.Substring(6,serial.Length-8); // cutting {"a":[ and ]}
		return serial;
	}

	/// <summary>
	/// Items come back in the JSON library's own types; ConvertParameter maps them to the handlers'
	/// parameter types.
	/// </summary>
	private object[] Deserialize(string serial)
	{
		serial = string.Format("{{\"a\":[{0}]}}",serial); // restoring {"a":[ and ]}
		_json.serialized = serial;
		return _json.ToArray<object>("a");
	}

	#region Cached Components

	public void ResetCachedComponents()
	{
		cachedComponents.Clear();
	}

	public void ClearCachedComponents(UnityEngine.Component component)
	{
		if (cachedComponents.ContainsKey(component))
		{
			cachedComponents.Remove(component);
		}
	}

	/// <summary>
	/// Stores the lookup result even when it is null, so a component added after a first miss is
	/// not found until the entry is cleared.
	/// </summary>
	private UnityEngine.Component GetCachedComponent(UnityEngine.Component component, string componentTypeName)
	{
		if (!cachedComponents.ContainsKey(component))
		{
			cachedComponents.Add(component,new Dictionary<string, UnityEngine.Component>());
		}
		if (!cachedComponents[component].ContainsKey(componentTypeName))
		{
			cachedComponents[component].Add(componentTypeName, component.GetComponent(componentTypeName));
		}

		return cachedComponents[component][componentTypeName];
	}

	public void ResetCachedAITargets()
	{
		cachedAITargets.Clear();
	}

	public void ClearCachedAITargets(UnityEngine.Component component)
	{
		if (cachedAITargets.ContainsKey(component))
		{
			cachedAITargets.Remove(component);
		}
	}

	/// <summary>
	/// The AITarget array is captured on the first request per object and reused after that.
	/// </summary>
	private AITarget[] GetCachedAITargets(UnityEngine.Component component)
	{
		if (!cachedAITargets.ContainsKey(component))
		{
			cachedAITargets.Add(component,component.GetComponents<AITarget>());
		}
		return cachedAITargets[component];
	}

	private string GetAITargetRPCString(AITargetRPC rpc)
	{
		string rpcString = null;
		if (!aiTargetRPCStrings.TryGetValue(rpc, out rpcString))
		{
			rpcString = string.Format("RPC_{0}",rpc.ToString());
			aiTargetRPCStrings.Add(rpc,rpcString);
		}
		return rpcString;
	}

	/// <summary>
	/// Finds only non-public instance methods, so a public method of that name yields null; null
	/// results are cached as well.
	/// </summary>
	private MethodInfo GetMethod(Type type, StaticString methodName)
	{
		Dictionary<StaticString, MethodInfo> methodsByName = null;
		if (!cachedMethods.TryGetValue(type, out methodsByName))
		{
			methodsByName = new Dictionary<StaticString, MethodInfo>();
			cachedMethods.Add(type,methodsByName);
		}
		MethodInfo methodInfo = null;
		if (!methodsByName.TryGetValue(methodName, out methodInfo))
		{
			methodInfo = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
			methodsByName.Add(methodName,methodInfo);
		}
		return methodInfo;
	}

	#endregion

	#region RPCs

	/// <summary>
	/// An rpcID of -1 is ignored. Otherwise the ID is turned into a class name and a method name,
	/// the object is found by category and ID, the component is found on it by class name, and the
	/// method is then invoked on that component.
	/// </summary>
	private void UniqueID_RPCProxy(string netSyncCategory,int netSyncID,int rpcID,ref object[] args)
	{
		if (rpcID == -1) return;

		string rpcClassName;
		StaticString rpcName;
		UniqueIDNetSyncElement.GetRPCDataFromID(rpcID, out rpcClassName, out rpcName);

		if (debugRPCProxies)
		{
			Diagnostics.Log("[GNM] UniqueID_RPC {0}#{1} componentTypeName={2} rpcName={3}",netSyncCategory,netSyncID,rpcClassName,rpcName);
		}

		UniqueIDGetError _error;
		_uniqueComp = UniqueIDManager.Get(netSyncCategory, netSyncID, out _error, false);
		if (_uniqueComp == null)
		{
			// An object that was found but already destroyed only gets an info log; any other
			// lookup error is logged as an error.
			if (_error == UniqueIDGetError.ObjectIsNull)
			{
				// skip log
				Diagnostics.Log("[GNM] UniqueID_RPC({0}): Unable to find {1}#{2} (already dead&destroyed)", rpcName, netSyncCategory, netSyncID);
			}
			else
			{
				Diagnostics.LogError("[GNM] UniqueID_RPC({0}): Unable to find {1}#{2} (error={3})",rpcName,netSyncCategory,netSyncID,_error);
			}
			return;
		}

		_component = GetCachedComponent(_uniqueComp, rpcClassName);
		if (_component == null)
		{
			Diagnostics.LogError("[GNM] UniqueID_RPC({0}): Unable to find {1} component on {2}",rpcName,rpcClassName,_uniqueComp.name);
			return;
		}

		// The method is looked up on the type named by the string, not on the runtime type of the
		// component that was found.
		_componentType = Type.GetType(rpcClassName);
		_methodName = rpcName;

		_rpcMethod = GetMethod(_componentType, _methodName);
		if (_rpcMethod == null)
		{
			Diagnostics.LogError("[GNM] UniqueID_RPC({0}): no {1} method found on {2} type!",rpcName,_methodName,rpcClassName);
			return;
		}

		_paramInfos = _rpcMethod.GetParameters();
		// Converts args in place to the method's parameter types; if the counts differ, the
		// arguments are left unconverted.
		ConvertParameters(ref args,_paramInfos);

		_rpcMethod.Invoke(_component,args);

	}

	/// <summary>
	/// Same flow as the unique-ID proxy, except the target is the singleton of the named type
	/// rather than an object found by ID.
	/// </summary>
	private void Singleton_RPCProxy(int rpcID,ref object[] args)
	{
		if (rpcID == -1) return;

		string rpcClassName;
		StaticString rpcName;
		SingletonNetSyncElement.GetRPCDataFromID(rpcID, out rpcClassName, out rpcName);

		if (debugRPCProxies)
		{
			Diagnostics.Log("[GNM] Singleton_RPC singletonTypeName={0} rpcName={1}",rpcClassName,rpcName);
		}

		_componentType = Type.GetType(rpcClassName);

		_uniqueComp = SingletonManager.Get(_componentType, true);
		if (_uniqueComp == null)
		{
			Diagnostics.LogError("[GNM] Singleton_RPC({0}): Unable to find {1} singleton", rpcName, _componentType);
			return;
		}

		_methodName = rpcName;

		_rpcMethod = GetMethod(_componentType, _methodName);
		if (_rpcMethod == null)
		{
			Diagnostics.LogError("[GNM] Singleton_RPC({0}): no {1} method found on {2} type!",rpcName,_methodName,rpcClassName);
			return;
		}

		_paramInfos = _rpcMethod.GetParameters();
		ConvertParameters(ref args,_paramInfos);

		_rpcMethod.Invoke(_uniqueComp,args);
	}

	/// <summary>
	/// Picks the first AITarget on the object whose TargetKey equals targetKey and invokes RPC_
	/// plus the enum name on it; for example, a value named Foo calls RPC_Foo.
	/// </summary>
	private void AITarget_RPCProxy(StaticString targetCategory,int targetID,StaticString targetKey,AITargetRPC rpc,ref object[] args)
	{
		string rpcString = GetAITargetRPCString(rpc);

		if (debugRPCProxies)
		{
			Diagnostics.Log("[GNM] AITarget_RPC targetCategory={0} targetID={1} targetKey={2} rpcName={3}",targetCategory,targetID,targetKey,rpcString);
		}

		UniqueIDGetError _error;
		_uniqueComp = UniqueIDManager.Get(targetCategory, targetID, out _error, false);
		if (_uniqueComp == null)
		{
			if (_error == UniqueIDGetError.ObjectIsNull)
			{
				// skip log
				Diagnostics.Log("[GNM] AITarget_RPC({0}): Unable to find target {1}#{2} (already dead&destroyed)", rpcString, targetCategory, targetID);
			}
			else
			{
				Diagnostics.LogError("[GNM] AITarget_RPC({0}): Unable to find target {1}#{2} (error={3})",rpcString,targetCategory,targetID,_error);
			}
			return;
		}

		_aiTargets = GetCachedAITargets(_uniqueComp);
		if (_aiTargets.Length == 0)
		{
			Diagnostics.LogError("[GNM] AITarget_RPC({0}): Unable to find any AI target on {1}",rpcString,_uniqueComp.name);
			return;
		}
		int aiTargetCount = _aiTargets.Length;
		_aiTarget = null;
		for (int i = 0; i < aiTargetCount; i++)
		{
			if (_aiTargets[i].TargetKey == targetKey)
			{
				_aiTarget = _aiTargets[i];
				break;
			}
		}
		if (_aiTarget == null)
		{
			Diagnostics.LogError("[GNM] AITarget_RPC({0}): Unable to find AITarget",rpcString);
			return;
		}

		_methodName = rpcString;

		_rpcMethod = GetMethod(_aiTargetType, _methodName);
		if (_rpcMethod == null)
		{
			Diagnostics.LogError("[GNM] AITarget_RPC{0}: no {1} method found on AITarget!",rpcString,_methodName);
			return;
		}

		_paramInfos = _rpcMethod.GetParameters();
		ConvertParameters(ref args,_paramInfos);

		_rpcMethod.Invoke(_aiTarget,args);
	}

	#endregion

	#region Converters

	/// <summary>
	/// Static buffer reused by every ConvertParameters call; its contents only mean something
	/// within one call.
	/// </summary>
	private static List<Type> _paramTypes = new List<Type>();

	public static void ConvertParameters(ref object[] args, ParameterInfo[] paramInfos) // we need to convert all parameters because of network serialization
	{
		int count = paramInfos.Length;
		_paramTypes.Clear();

		for (int i = 0; i < count; i++)
		{
			_paramTypes.Add(paramInfos[i].ParameterType);
		}

		ConvertParameters(ref args,_paramTypes);
	}

	/// <summary>
	/// Replaces each element with its converted value in place. On a count mismatch it logs and
	/// returns without converting any element.
	/// </summary>
	public static void ConvertParameters(ref object[] args, List<Type> paramTypes)
	{
		if (args.Length != paramTypes.Count)
		{
			Diagnostics.LogError("ConvertParameters: mismatch between arguments and method parameters counts ("+args.Length+" != "+paramTypes.Count+")");
			return;
		}

		for (int i = 0; i < args.Length; i++)
		{
			args[i] = ConvertParameter(args[i], paramTypes[i]);
		}
	}

	public static T ConvertParameter<T>(object param)
	{
		T convertedValue = (T)ConvertParameter(param,typeof(T));
		return convertedValue;
	}

	/// <summary>
	/// Rules are applied in order: null stays null, and an exact type match passes through. Then
	/// string or List&lt;object&gt; forms are mapped to known types, and anything else goes to
	/// Convert.ChangeType. Only InvalidCastException is caught, which logs and returns null; any
	/// other exception from ChangeType propagates to the caller.
	/// </summary>
	public static object ConvertParameter(object param, Type targetType)
	{
		if (param == null)
		{
			return null;
		}

		Type actualType = param.GetType();
		if (actualType == targetType)
		{
			return param;
		}

		// An enum sent as a string is parsed by name; an enum sent as any other type falls through
		// to Convert.ChangeType.
		if (targetType.IsEnum)
		{
			if (actualType == typeof(string))
			{
				object enumValue = Enum.Parse(targetType,(string)param);
				return enumValue;
			}
		}
		else if (targetType == typeof(StaticString))
		{
			if (actualType == typeof(string))
			{
				StaticString staticString = new StaticString((string)param);
				return staticString;
			}
		}
		else if (targetType == typeof(HeroItemData) && actualType == typeof(string))
		{
			HeroItemData heroItemData = new HeroItemData((string)param);
			return heroItemData;
		}
		else if (targetType == typeof(HeroItemData[]) && actualType == typeof(List<object>))
		{
			// Every list item is cast to string, so each list conversion below expects a list of
			// strings.
			HeroItemData[] heroItemDataArray = ((List<object>)param).ConvertAll<HeroItemData>(o => new HeroItemData((string)o)).ToArray();
			return heroItemDataArray;
		}
		else if (targetType == typeof(InventoryItemData) && actualType == typeof(string))
		{
			InventoryItemData inventoryItemData = new InventoryItemData((string)param);
			return inventoryItemData;
		}
		else if (targetType == typeof(InventoryItemData[]) && actualType == typeof(List<object>))
		{
			InventoryItemData[] inventoryItemDataArray = ((List<object>)param).ConvertAll<InventoryItemData>(o => new InventoryItemData((string)o)).ToArray();
			return inventoryItemDataArray;
		}
		else if (actualType == typeof(List<InventoryItemData>) && targetType == typeof(InventoryItemData[]))
		{
			InventoryItemData[] itemDataArray = ((List<InventoryItemData>)param).ToArray();
			return itemDataArray;
		}
		else if (actualType == typeof(List<object>) && targetType == typeof(List<InventoryItemData>))
		{
			List<InventoryItemData> itemList = ((List<object>)param).ConvertAll<InventoryItemData>(o => new InventoryItemData((string)o));
			return itemList;
		}
		else if (targetType == typeof(MobSaveData) && actualType == typeof(string))
		{
			MobSaveData mobSaveData = new MobSaveData((string)param);
			return mobSaveData;
		}
		else if (targetType == typeof(HeroActiveSkillData) && actualType == typeof(string))
		{
			HeroActiveSkillData heroActiveSkillData = new HeroActiveSkillData((string)param);
			return heroActiveSkillData;
		}
		else if (targetType == typeof(HeroActiveSkillData[]) && actualType == typeof(List<object>))
		{
			HeroActiveSkillData[] activeSkillDataArray = ((List<object>)param).ConvertAll<HeroActiveSkillData>(o => new HeroActiveSkillData((string)o)).ToArray();
			return activeSkillDataArray;
		}
		else if (targetType == typeof(StaticString[]) && actualType == typeof(List<object>))
		{
			StaticString[] staticStringArray = ((List<object>)param).ConvertAll<StaticString>(o => new StaticString((string)o)).ToArray();
			return staticStringArray;
		}
		else if (targetType == typeof(Vector3) && actualType == typeof(string))
		{
			Vector3 parsedVector = GenericUtilities.StringToVector3((string)param);
			return parsedVector;
		}
		else if (targetType == typeof(Vector3[]) && actualType == typeof(List<object>))
		{
			Vector3[] vectorArray = ((List<object>)param).ConvertAll<Vector3>(o => GenericUtilities.StringToVector3((string)o)).ToArray();
			return vectorArray;
		}
		else if (targetType == typeof(Int2Position) && actualType == typeof(string))
		{
			// An Int2Position is parsed as a Vector3 string and then converted explicitly.
			Int2Position int2Position = (Int2Position)GenericUtilities.StringToVector3((string)param);
			return int2Position;
		}
		else if (targetType == typeof(Int2Position[]) && actualType == typeof(List<object>))
		{
			Int2Position[] int2PositionArray = ((List<object>)param).ConvertAll<Int2Position>(o => (Int2Position)GenericUtilities.StringToVector3((string)o)).ToArray();
			return int2PositionArray;
		}
		else if (targetType == typeof(object[]) && actualType == typeof(List<object>))
		{
			object[] parray = ((List<object>)param).ToArray();
			return parray;
		}
		else if (targetType == typeof(string[]) && actualType == typeof(List<object>))
		{
			string[] strArray = ((List<object>)param).ConvertAll<string>(o => (string)o).ToArray();
			return strArray;
		}
		else if (targetType == typeof(ulong) && actualType == typeof(string))
		{
			// Reverses the hex encoding applied by ConvertArgForSerialization.
			ulong ulongValue = Convert.ToUInt64((string)param,16);
			return ulongValue;
		}

		try
		{
			object convertedValue = Convert.ChangeType(param, targetType);
			return convertedValue;
		}
		catch (InvalidCastException ex)
		{
			Diagnostics.LogError(string.Concat(new object[]
			{
				"ConvertParameter: unable to convert param '",
				param,
				"' (",
				actualType,
				") to ",
				targetType,
				" type!\n",
				ex.Message
			}));
		}

		return null;
	}

	#endregion

	#region  Service Helpers

	/// <summary>
	/// Fetches the session service on first use and keeps it. Returns true only when a session
	/// exists, and logs errors only when isSessionMandatory is set.
	/// </summary>
	private bool AssertSessionManagerIsSet(bool isSessionMandatory = false)
	{
		if (sessionManager == null)
		{
			sessionManager = Services.GetService<ISessionService>();
			if (sessionManager == null)
			{
				if (isSessionMandatory) Diagnostics.LogError("No session service found!");
				return false;
			}
		}
		if (sessionManager.Session == null)
		{
			if (isSessionMandatory) Diagnostics.LogError("No session found!");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Creates the message box over a new networking proxy on the first send and reuses it
	/// afterwards.
	/// </summary>
	private bool AssertMessageBoxIsSet()
	{
		if (messageBox == null)
		{
			NetworkingProxy networkingProxy = new NetworkingProxy(false);
			if (networkingProxy == null)
			{
				Diagnostics.LogError("No steam networking proxy found!");
				return false;
			}
			messageBox = new MessageBox(networkingProxy);
			if (messageBox == null)
			{
				Diagnostics.LogError("No message box found!");
				return false;
			}
		}
		return true;
	}

	#endregion

	#region Session Helpers

	public bool IsMultiplayerSession()
	{
		if (!AssertSessionManagerIsSet()) return false;
		// Counts as multiplayer only when the mode is not Single and the session is opened and not
		// aborted; having no session also means false.
		return (sessionManager.Session.SessionMode != SessionMode.Single && sessionManager.Session.IsOpened && !sessionManager.Session.IsAborted);
	}

	public bool IsServer()
	{
		if (!AssertSessionManagerIsSet()) return false;
		return sessionManager.Session.IsHosting;
	}

	public bool IsServerOrSinglePlayer()
	{
		return (IsServer() || !IsMultiplayerSession());
	}

	public Session GetSession()
	{
		if (!AssertSessionManagerIsSet()) return null;
		return (Session)sessionManager.Session;
	}

	/// <summary>
	/// Without a session, it resets and re-reads the Steam user ID on every call, returning
	/// ulong.MaxValue if there is no Steam user. With a session, it re-reads only when the cached
	/// ID is unknown or differs from the session's UserID.
	/// </summary>
	public ulong GetLocalPlayerID()
	{
		if (!AssertSessionManagerIsSet())
		{
			localPlayerID = ulong.MaxValue;
			// we can also get the local player before being in a session
			if (SteamAPI.SteamUser != null)
			{
				localPlayerID = (ulong)SteamAPI.SteamUser.SteamID;
			}
			return localPlayerID;
		}
		if (localPlayerID == ulong.MaxValue || localPlayerID != sessionManager.Session.UserID)
		{
			// we can also get the local player before being in a session
			if (SteamAPI.SteamUser != null)
			{
				localPlayerID = (ulong)SteamAPI.SteamUser.SteamID;
			}
		}
		return localPlayerID;
	}

	/// <summary>
	/// Reads the slot from lobby data under a key built from the player ID. Returns 0 in single
	/// player and -1 when there is no session or the key is missing.
	/// </summary>
	public int GetPlayerSlotIndex(ulong playerID)
	{
		if (!AssertSessionManagerIsSet()) return -1;
		if (IsMultiplayerSession())
		{
			object playerSlotIndex = ((SessionSteam)sessionManager.Session).GetLobbyDataObject(string.Format(SessionBase.LOBBYDATA_SLOT_INDEX_BY_PLAYER_ID, playerID.ToString()));
			if (playerSlotIndex != null)
			{
				string playerSlotIndex_str = playerSlotIndex.ToString();
				return int.Parse(playerSlotIndex_str);
			}
			else
			{
				Diagnostics.LogError("GNM.GetPlayerSlotIndex: couldn't get #{0} player slot index from lobby data!",playerID);
				return -1;
			}
		}
		else
		{
			return 0;
		}
	}

	public int GetLocalPlayerSlotIndex()
	{
		return GetPlayerSlotIndex(GetLocalPlayerID());
	}

	/// <summary>
	/// Returns ulong.MaxValue without a session and the local ID in single player. For an occupied
	/// slot it returns the parsed ID, or 0 if parsing fails; otherwise it returns 0.
	/// </summary>
	public ulong GetSlotPlayerID(int slotIndex) // return 0 if there is no one at this slot
	{
		if (!AssertSessionManagerIsSet()) return ulong.MaxValue;
		if (IsMultiplayerSession())
		{
			string playerID = sessionManager.Session.GetPlayerIdFromSlotIndex(slotIndex);
			if (!string.IsNullOrEmpty(playerID))
			{
				Diagnostics.Log("GNM.GetSlotPlayerID: playerIDStr={0}", playerID.ToString());
				ulong result = 0;
				if (!ulong.TryParse(playerID, out result))
				{
					Diagnostics.LogError("GNM.GetSlotPlayerID: couldn't cast player ID string to ulong!");
				}
				return result;
			}
		}
		else
		{
			return GetLocalPlayerID();
		}

		return 0;
	}

	/// <summary>
	/// Returns ulong.MaxValue without a session, the lobby owner in multiplayer, and the local ID
	/// in single player.
	/// </summary>
	public ulong GetServerPlayerID()
	{
		if (!AssertSessionManagerIsSet()) return ulong.MaxValue;
		if (IsMultiplayerSession())
		{
			return ((SessionSteam)sessionManager.Session).GetOwnerId();
		}
		else
		{
			return GetLocalPlayerID();
		}
	}

	public int GetMultiplayerMinPlayerCount()
	{
		return GameConfig.GetGameConfig().MultiplayerMinPlayerCount;
	}

	public int GetMultiplayerMaxPlayerCount()
	{
		return GameConfig.GetGameConfig().MultiplayerMaxPlayerCount;
	}

	public int GetPlayerCount()
	{
		// Returns 1 whenever there is no session or the session is not multiplayer.
		if (!AssertSessionManagerIsSet(IsMultiplayerSession())) return 1;
		if (IsMultiplayerSession())
		{
			return GetLobbyPlayerIDs().Length;
		}
		else
		{
			return 1;
		}
	}

	/// <summary>
	/// Holds the array from the most recent call; each call replaces it.
	/// </summary>
	private ulong[] _getPlayerIDsResult;
	/// <summary>
	/// In multiplayer this is the session's list of active lobby members; otherwise it is a
	/// one-element array holding the local ID.
	/// </summary>
	public ulong[] GetLobbyPlayerIDs()
	{
		if (!AssertSessionManagerIsSet())
		{
			_getPlayerIDsResult = new ulong[1];
			_getPlayerIDsResult[0] = GetLocalPlayerID();
			return _getPlayerIDsResult;
		}
		if (IsMultiplayerSession())
		{
			_getPlayerIDsResult = sessionManager.Session.GetActiveLobbyMembers();
			return _getPlayerIDsResult;
		}
		else
		{
			_getPlayerIDsResult = new ulong[1];
			_getPlayerIDsResult[0] = GetLocalPlayerID();
			return _getPlayerIDsResult;
		}
	}

	public string GetPlayerName(ulong playerID)
	{
		if (!AssertSessionManagerIsSet()) return null;
		return ((SessionSteam)sessionManager.Session).GetPlayerName(playerID);
	}

	/// <summary>
	/// Acts only on the host with a session, where it writes the reason's name into lobby data
	/// under the key for the player's slot index; on a client it does nothing.
	/// </summary>
	public void KickPlayer(ulong playerID, PlayerKickReason reason)
	{
		if (AssertSessionManagerIsSet() && IsServer())
		{
			Session session = GetSession();
			int slotIndex = GetPlayerSlotIndex(playerID);
			string lobbyDataKey = string.Format(SessionBase.LOBBYDATA_KICK_BY_SLOT_INDEX, slotIndex);
			((SessionSteam)session).SetLobbyData(lobbyDataKey,reason.ToString());
		}
	}

	#endregion

}
