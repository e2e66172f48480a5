/*
 * Defines the messages a game host sends to its clients, and a host-side server that manages those
 * clients over Steam peer-to-peer networking. Client messages arrive in ProcessMessage, which
 * tracks each peer in GameClientConnections (keyed by Steam ID), starts Steam ticket
 * authentication and queues posted orders. ProcessOrders preprocesses queued orders and broadcasts
 * them one at a time. Each broadcast order stays in PendingOrder until the host's own client
 * acknowledges it. Steam callbacks and the message handlers share the connection dictionary, and
 * RemoveUserFromServer marks entries disconnected rather than deleting them.
 * OnSteamGameServerCreated must run before any sending, because it creates the MessageBox and the
 * networking proxy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Steam;
using UnityEngine;

#region GameServerMessage

/// <summary>
/// Narrows a GameServerMessageID to the short ID that the Message base stores, so each derived
/// server message is identified by its enum value.
/// </summary>
public class GameServerMessage : Message
{
	#region Constructor

	public GameServerMessage(GameServerMessageID id)
		: base((short)id)
	{}

	#endregion
}

public class GameServerAuthTicketResponseMessage : GameServerMessage
{
	#region Constructor

	/// <summary>
	/// Leaves Response at its default; Unpack fills it from the stream.
	/// </summary>
	public GameServerAuthTicketResponseMessage()
		: base(GameServerMessageID.AuthTicketResponse)
	{}

	public GameServerAuthTicketResponseMessage(EAuthSessionResponse response)
		: base(GameServerMessageID.AuthTicketResponse)
	{
		this.Response = response;
	}

	#endregion

	#region Properties

	public EAuthSessionResponse Response
	{
		get;
		set;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Writes the base fields and then the response as a 32-bit int; Unpack reads them back in the
	/// same order, so the two methods must change together.
	/// </summary>
	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((int)this.Response);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Response = (EAuthSessionResponse)reader.ReadInt32();
	}

	#endregion
}

public class GameServerChatMessage : GameServerMessage
{
	public GameServerChatMessage()
		: base(GameServerMessageID.Chat)
	{}
}

public class GameServerDownloadGameResponseMessage : GameServerMessage
{
	#region Fields

	private DungeonGenerationParams generationParams;

	#endregion

	#region Constructor

	public GameServerDownloadGameResponseMessage()
		: base(GameServerMessageID.DownloadGameResponse)
	{}

	public GameServerDownloadGameResponseMessage(DungeonGenerationParams generationParams)
		: base(GameServerMessageID.DownloadGameResponse)
	{
		this.generationParams = generationParams;
	}

	#endregion

	#region Properties

	public DungeonGenerationParams GenerationParams
	{
		get
		{
			return this.generationParams;
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Field order here must match Unpack exactly. GameType and GameDifficulty travel as their enum
	/// names, and Unpack turns them back with ToEnum, so the reader matches by name rather than by
	/// numeric value.
	/// </summary>
	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.generationParams.GameType.ToString());
		writer.Write(this.generationParams.GenerationSeed);
		writer.Write(this.generationParams.PostGenerationSeed);
		writer.Write(this.generationParams.GameDifficulty.ToString());
		writer.Write(this.generationParams.Level);
		// ShipName is cast to a plain string for writing; Unpack restores it with the StaticString
		// cast.
		writer.Write((string)this.generationParams.ShipName);
		writer.Write(this.generationParams.SavedGame_SaveDataSerial);
	}

	/// <summary>
	/// Assigns straight into the generationParams field, so the GenerationParams property returns
	/// the unpacked values afterwards.
	/// </summary>
	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.generationParams.GameType = reader.ReadString().ToEnum<GameType>();
		this.generationParams.GenerationSeed = reader.ReadInt32();
		this.generationParams.PostGenerationSeed = reader.ReadInt32();
		this.generationParams.GameDifficulty = reader.ReadString().ToEnum<GameDifficulty>();
		this.generationParams.Level = reader.ReadInt32();
		this.generationParams.ShipName = (StaticString)reader.ReadString();
		this.generationParams.SavedGame_SaveDataSerial = reader.ReadString();
	}

	#endregion
}

public class GameServerInitiateConnectionResponseMessage : GameServerMessage
{
	public GameServerInitiateConnectionResponseMessage()
		: base(GameServerMessageID.InitiateConnectionResponse)
	{}
}

public class GameServerLeaveMessage : GameServerMessage
{
	#region Constructors

	public GameServerLeaveMessage()
		: base(GameServerMessageID.LeaveGame)
	{}

	#endregion
}

public class GameServerPlayerUpdateMessage : GameServerMessage
{
	#region Enumerators

	/// <summary>
	/// Backed by a byte so that Pack can write each action as a single byte.
	/// </summary>
	public enum PlayerAction : byte
	{
		None,
		StateUpdate,
		Joined,
		Left
	}

	#endregion

	#region Constructors

	public GameServerPlayerUpdateMessage()
		: base(GameServerMessageID.PlayerUpdate)
	{}

	/// <summary>
	/// StateUpdate is the default because GameServer builds this form when it relays a client's
	/// state name.
	/// </summary>
	public GameServerPlayerUpdateMessage(ulong steamIDUser, string assemblyQualifiedName, PlayerAction action = PlayerAction.StateUpdate)
		: base(GameServerMessageID.PlayerUpdate)
	{
		this.SteamIDUser = steamIDUser;
		this.Action = action;
		this.AssemblyQualifiedName = assemblyQualifiedName;
	}

	/// <summary>
	/// Used for notices such as Left that carry no state name; the empty string is still written by
	/// Pack, so the wire layout stays the same for every action.
	/// </summary>
	public GameServerPlayerUpdateMessage(ulong steamIDUser, PlayerAction action)
		: base(GameServerMessageID.PlayerUpdate)
	{
		this.SteamIDUser = steamIDUser;
		this.Action = action;
		this.AssemblyQualifiedName = string.Empty;
	}

	#endregion

	#region Properties

	public ulong SteamIDUser { get; private set; }

	public PlayerAction Action { get; private set; }

	public string AssemblyQualifiedName { get; private set; }

	#endregion

	#region Methods

	/// <summary>
	/// Layout is the user ID as a ulong, then the action as one byte (written through the
	/// System.IO.BinaryWriter cast), then the state name; Unpack mirrors it.
	/// </summary>
	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.SteamIDUser);
		((System.IO.BinaryWriter)writer).Write((byte)this.Action);
		writer.Write(this.AssemblyQualifiedName);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.SteamIDUser = reader.ReadUInt64();
		this.Action = (PlayerAction)((System.IO.BinaryReader)reader).ReadByte();
		this.AssemblyQualifiedName = reader.ReadString();
	}

	#endregion
}

public class GameServerPostOrderMessage : GameServerMessage
{
	#region Constructors

	public GameServerPostOrderMessage()
		: base(GameServerMessageID.PostOrder)
	{}

	public GameServerPostOrderMessage(Order order)
		: base(GameServerMessageID.PostOrder)
	{
		this.Order = order;
	}

	#endregion

	#region Properties

	public Order Order { get; private set; }

	#endregion

	#region Methods

	/// <summary>
	/// Writes the order's assembly-qualified type name and then lets the order write its own
	/// fields. A null order writes only an empty name, which Unpack reads as "no order" and leaves
	/// Order null.
	/// </summary>
	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		if(this.Order != null)
		{
			string assemblyQualifiedName = this.Order.GetType().AssemblyQualifiedName;
			writer.Write(assemblyQualifiedName);
			if (!string.IsNullOrEmpty(assemblyQualifiedName))
			{
				this.Order.Pack(writer);
			}
		}
		else
		{
			writer.Write(string.Empty);
		}
	}

	/// <summary>
	/// Resolves the type from its name with Type.GetType and creates it with
	/// FormatterServices.GetUninitializedObject, so no constructor runs and fields start at their
	/// defaults until Order.Unpack fills them. An unresolved name, or a type that is not an Order,
	/// leaves Order null without an error; any exception resets Order to null and is rethrown.
	/// </summary>
	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		string assemblyQualifiedName = reader.ReadString();
		if (!string.IsNullOrEmpty(assemblyQualifiedName))
		{
			try
			{
				Type type = Type.GetType(assemblyQualifiedName);
				if (type != null)
				{
					this.Order = FormatterServices.GetUninitializedObject(type) as Order;
					if (this.Order != null)
					{
						this.Order.Unpack(reader);
					}
				}
			}
			catch
			{
				this.Order = null;
				throw;
			}
		}
	}
	#endregion
}

#endregion

/// <summary>
/// Host side of a session. It runs the server state machine, answers client messages and decides
/// the single order that is currently in flight for all clients.
/// </summary>
public class GameServer : GameInterface, IGameServer
{
	#region Fields

	private bool disposed;
	/// <summary>
	/// Serial stamped on each order as it is broadcast. It starts at 0 and goes up by one per
	/// accepted order, so clients' acknowledgements can be checked for gaps.
	/// </summary>
	private ulong nextPendingOrderSerial;
	private SteamGameServer steamGameServer;
	private IServerService steamServersService;
	private NetworkingProxy steamNetworkingProxy;
	private Guid dumpGuid;
	/// <summary>
	/// Fetched lazily on the first RPC message and cached for later ones.
	/// </summary>
	private GameNetworkManager gameNetworkManager;
	#endregion

	#region Constructors and Finalizers

	/// <summary>
	/// In any mode other than Single, the lobby is made private as soon as hosting starts. The
	/// states are registered before InitializeServer is posted, and the client message classes are
	/// registered with the networking service so incoming client messages of these types can be
	/// handled.
	/// </summary>
	public GameServer(Session session) : base(session)
	{
		if (this.Session.SessionMode != SessionMode.Single)
		{
			Diagnostics.Log("Starting game server: setting lobby as PRIVATE", new object[0]);
			ISteamMatchMakingService matchMakingService = Services.GetService<ISteamMatchMakingService>();
			matchMakingService.SteamMatchMaking.SetLobbyType(this.Session.SteamIDLobby, SteamMatchMaking.ELobbyType.k_ELobbyTypePrivate);
		}
		FiniteStateMachine.RegisterState(new GameServerState_InitializeServer(this));
		FiniteStateMachine.RegisterState(new GameServerState_LaunchGame(this));
		FiniteStateMachine.RegisterState(new GameServerState_GameLaunchedAndReady(this));
		FiniteStateMachine.RegisterState(new GameServerState_AllDungeonsInstantiated(this));
		FiniteStateMachine.RegisterState(new GameServerState_AllDungeonsCreated(this));
		FiniteStateMachine.RegisterState(new GameServerState_AllDungeonsPreFilled(this));
		FiniteStateMachine.RegisterState(new GameServerState_AllDungeonsFilled(this));
		FiniteStateMachine.RegisterState(new GameServerState_RestartGame(this));
		base.PostStateChange(typeof(GameServerState_InitializeServer), new object[0]);
		INetworkingService networkingService = Services.GetService<INetworkingService>();
		networkingService.RegisterMessageClass<GameClientInitiateConnectionMessage>();
		networkingService.RegisterMessageClass<GameClientDownloadGameMessage>();
		networkingService.RegisterMessageClass<GameClientAuthTicketMessage>();
		networkingService.RegisterMessageClass<GameClientLeaveMessage>();
		networkingService.RegisterMessageClass<GameClientRPCMessage>();
		networkingService.RegisterMessageClass<GameClientStateMessage>();
		this.GameClientConnections = new Dictionary<ulong, GameClientConnection>();
		this.PendingOrders = new Queue<GameClientPostOrderMessage>();
		this.PendingOrder = null;
		this.nextPendingOrderSerial = 0UL;
	}

	/// <summary>
	/// Passes false so that Dispose skips the managed cleanup (disconnecting, unhooking events,
	/// clearing orders) and only sets the disposed flag and calls the base.
	/// </summary>
	~GameServer()
	{
		this.Dispose(false);
		Diagnostics.Log("Game server has been deleted.", new object[0]);
	}

	#endregion

	#region Properties

	public Dictionary<ulong, GameClientConnection> GameClientConnections { get; private set; }

	/// <summary>
	/// True from the moment ProcessOrders broadcasts an order until the host's own
	/// PostOrderResponse clears it.
	/// </summary>
	public bool HasPendingOrder
	{
		get
		{
			return !(this.PendingOrder == null);
		}
	}

	/// <summary>
	/// True if orders are waiting in the queue or one is in flight.
	/// </summary>
	public bool HasPendingOrders
	{
		get
		{
			if (this.PendingOrders.Count > 0)
			{
				return true;
			}
			if (this.PendingOrder != null)
			{
				return true;
			}
			return false;
		}
	}

	public bool IsPublic
	{
		get
		{
			return this.Session.SessionMode == SessionMode.WAN || this.Session.SessionMode == SessionMode.LAN;
		}
	}

	/// <summary>
	/// Dereferences PendingOrder directly, so callers should check HasPendingOrder first; with
	/// nothing pending this throws.
	/// </summary>
	public Type PendingOrderType
	{
		get
		{
			return this.PendingOrder.GetType();
		}
	}

	/// <summary>
	/// At most one order is in flight at a time; ProcessOrders dequeues nothing while this is set.
	/// </summary>
	private Order PendingOrder { get; set; }

	private Queue<GameClientPostOrderMessage> PendingOrders { get; set; }

	#endregion

	#region Methods

	/// <summary>
	/// Must run before messages are sent: SendMessageToClients and SendMessageToServer do nothing
	/// while MessageBox is null. The four handlers hooked here are unhooked in Dispose with
	/// delegates to the same methods on the same instance, which compare equal and so detach
	/// correctly.
	/// </summary>
	public void OnSteamGameServerCreated()
	{
		this.steamGameServer = SteamAPI.SteamGameServer;
		this.steamNetworkingProxy = new NetworkingProxy(true);
		this.MessageBox = new MessageBox(this.steamNetworkingProxy);
		this.steamServersService = Services.GetService<IServerService>();
		if (this.steamServersService != null)
		{
			this.steamServersService.ServerP2PSessionRequest += new EventHandler<P2PSessionRequestEventArgs>(this.ISteamServersService_P2PSessionRequest);
			this.steamServersService.ServerP2PSessionConnectFail += new EventHandler<P2PSessionConnectFailEventArgs>(this.ISteamServersService_P2PSessionConnectFail);
			this.steamServersService.ValidateAuthTicketResponse += new EventHandler<ValidateAuthTicketResponseEventArgs>(this.ISteamServersService_ValidateAuthTicketResponse);
			this.steamServersService.ServerSteamServerConnectFailure += new EventHandler<SteamServerConnectFailureEventArgs>(this.ISteamServersService_SteamServerConnectFailure);
		}
	}

	/// <summary>
	/// Collects the remote IDs of every connection not marked DisconnectedFromServer, then sends
	/// one message to all of them. For example, with three connections and one disconnected, two
	/// IDs are filled in.
	/// </summary>
	public void SendMessageToClients(ref Message message)
	{
		if(this.MessageBox != null)
		{
			ulong[] steamIDRemotes = new ulong[this.GameClientConnections.Count];
			int iterator = 0;
			foreach(KeyValuePair<ulong, GameClientConnection> pair in this.GameClientConnections)
			{
				if (pair.Value.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
				{

				}
				else
				{
					steamIDRemotes[iterator++] = pair.Value.SteamIDRemote;
				}

			}
			this.MessageBox.SendMessage(ref message, steamIDRemotes);
		}
	}
	
	/// <summary>
	/// Hands the message to the host's own MessageBox through PushMessage, using the host's UserID
	/// instead of sending to a remote peer.
	/// </summary>
	public override void SendMessageToServer(ref Message message)
	{
		if (this.MessageBox != null)
		{
			this.MessageBox.PushMessage(ref message, this.UserID);
		}
	}
	
	/// <summary>
	/// Returns at once if the Steam server was never created. steamGameServer is nulled at the end,
	/// so a second call also returns immediately. The leave message is sent first, while the
	/// connection list is still populated.
	/// </summary>
	public void Disconnect()
	{
		if (this.steamGameServer == null)
		{
			return;
		}
		Diagnostics.Log("{0} Disconnecting...", new object[] {"[GameServer][Net]"});
		if (this.MessageBox != null)
		{
			Message message = new GameServerLeaveMessage();
			this.SendMessageToClients(ref message);
			Diagnostics.Log("{0} Leave message sent.", new object[] {"[GameServer][Net]"});
		}
		// RemoveUserFromServer only changes each entry's state and never adds or removes keys, so
		// calling it while enumerating the dictionary is allowed. The host's own entry is skipped.
		foreach(KeyValuePair<ulong, GameClientConnection> pair in this.GameClientConnections)
		{
			if (pair.Key == this.UserID)
			{
			}
			else
			{
				switch (pair.Value.GameClientConnectionState)
				{
				case GameClientConnectionState.ConnectionToServerHasFailed:
				case GameClientConnectionState.ConnectionToServerHasTimedOut:
				case GameClientConnectionState.DisconnectedFromServer:
					break;
				case GameClientConnectionState.ConnectedToServer:
				case GameClientConnectionState.ConnectingToServer:
				case GameClientConnectionState.AuthenticatingToServer:
				case GameClientConnectionState.AuthenticatedToServer:
				case GameClientConnectionState.AuthenticationHasFailed:
					this.RemoveUserFromServer(pair.Key, GameDisconnectionReason.HostLeft);
					break;
				default:
					// A connection state not listed above throws and aborts the rest of the
					// shutdown.
					throw new ArgumentOutOfRangeException();
				}
			}
		}
		this.GameClientConnections.Clear();
		// Heartbeats are turned off and the server logs off before the global Shutdown call; the
		// field is cleared last.
		Diagnostics.Log("{0} Logging off SteamGameServer.", new object[] {"[GameServer][Net]"});
		this.steamGameServer.EnableHeartbeats(false);
		this.steamGameServer.LogOff();
		Diagnostics.Log("{0} Shutting down SteamGameServer.", new object[] {"[GameServer][Net]"});
		SteamGameServer.Shutdown();
		this.steamGameServer = null;
		Diagnostics.Log("{0} Disconnected.", new object[] {"[GameServer][Net]"});
	}

	/// <summary>
	/// The disposed flag makes the managed cleanup run once, while base.Dispose is forwarded on
	/// every call.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (!this.disposed)
		{
			if (disposing)
			{
				this.Disconnect();
				if (this.steamServersService != null)
				{
					this.steamServersService.ServerP2PSessionRequest -= new EventHandler<P2PSessionRequestEventArgs>(this.ISteamServersService_P2PSessionRequest);
					this.steamServersService.ServerP2PSessionConnectFail -= new EventHandler<P2PSessionConnectFailEventArgs>(this.ISteamServersService_P2PSessionConnectFail);
					this.steamServersService.ValidateAuthTicketResponse -= new EventHandler<ValidateAuthTicketResponseEventArgs>(this.ISteamServersService_ValidateAuthTicketResponse);
					this.steamServersService.ServerSteamServerConnectFailure -= new EventHandler<SteamServerConnectFailureEventArgs>(this.ISteamServersService_SteamServerConnectFailure);
				}

				this.PendingOrders.Clear();
				this.PendingOrder = null;
			}

			this.disposed = true;
		}

		base.Dispose(disposing);
	}

	/// <summary>
	/// Dispatches on the numeric message ID; IDs not listed here are ignored.
	/// </summary>
	protected override void ProcessMessage(ref IMessage message, ref ulong steamIDRemote)
	{
		switch (message.ID)
		{
			case (short)GameClientMessageID.InitiateConnection:
				Diagnostics.Log("{0} Initiate connection to server with steamIDRemote: '{1}', steamIDUser: '{2}'.", new object[]
				{
					"[Net] [GameServer]",
					steamIDRemote.ToString(),
					this.UserID.ToString()
				});
				// A first contact creates an entry in the ConnectedToServer state with no flags. A
				// repeated InitiateConnection keeps the existing entry and just gets the response
				// again.
				GameClientConnection connection;
				if (!this.GameClientConnections.TryGetValue(steamIDRemote, out connection))
				{
					connection = new GameClientConnection
					{
						GameClientConnectionFlags = GameClientConnectionFlags.Zero,
						GameClientConnectionState = GameClientConnectionState.ConnectedToServer,
						GameClientState = string.Empty,
						SteamIDRemote = steamIDRemote
					};
					this.GameClientConnections.Add(steamIDRemote, connection);
					// The host's own client is not sent over the network: its pipe is wired
					// directly to the local client's MessagePipe and it is marked authenticated
					// without a ticket. If the local client is missing, break exits the case
					// before any response is sent.
					if (steamIDRemote == this.UserID)
					{
						GameClient gameClient = this.Session.GameClient as GameClient;
						if (gameClient == null)
						{
							Diagnostics.LogError("The game client is null.", new object[0]);
							break;
						}
						this.MessageBox.Connect(steamIDRemote, gameClient.MessageBox.MessagePipe);
						connection.GameClientConnectionState = GameClientConnectionState.AuthenticatedToServer;
					}
				}
				Message initiateConnectionResponseMessage = new GameServerInitiateConnectionResponseMessage();
				this.MessageBox.SendMessage(ref initiateConnectionResponseMessage, new ulong[]
				{
					steamIDRemote
				});
				break;

			// RemoveUserFromServer needs the entry to still exist, so it runs before the key is
			// removed. Its Left notice goes out while the leaver is still in the recipient list.
			case (short)GameClientMessageID.LeaveGame:
				Diagnostics.Log("{0} User '{1}' has left the game.", new object[]
				{
					"[Net] [GameServer]",
					steamIDRemote.ToString()
				});
				this.RemoveUserFromServer(steamIDRemote, GameDisconnectionReason.ClientLeft);
				this.GameClientConnections.Remove(steamIDRemote);
				break;

			// BeginAuthSession only starts validation. The final verdict arrives later through
			// ISteamServersService_ValidateAuthTicketResponse, so success here only logs and the
			// connection state is unchanged.
			case (short)GameClientMessageID.AuthTicket:
				{
					GameClientAuthTicketMessage authTicketMessage = message as GameClientAuthTicketMessage;
					Diagnostics.Assert(authTicketMessage != null, "Invalid message type. Expected GameClientAuthTicketMessage.");
					Diagnostics.Log("{0} Received auth ticket from: '{1}', with length: {2}.", new object[]
					{
						"[Net] [GameServer,Auth]",
						steamIDRemote.ToString(),
						authTicketMessage.Length
					});
					SteamGameServer dedicatedServer = SteamAPI.SteamGameServer;
					byte[] ticket = authTicketMessage.Ticket;
					EBeginAuthSessionResult result = dedicatedServer.BeginAuthSession(ref ticket, authTicketMessage.Length, steamIDRemote);
					switch (result)
					{
						case EBeginAuthSessionResult.k_EBeginAuthSessionResultOK:
							Diagnostics.Log("{0} BeginAuthSession succeeded for member: '{1}'.", new object[]
							{
								"[Net] [GameServer,Auth]",
								steamIDRemote.ToString()
							});
							break;

						case EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket:
						case EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest:
						case EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidVersion:
						case EBeginAuthSessionResult.k_EBeginAuthSessionResultGameMismatch:
						case EBeginAuthSessionResult.k_EBeginAuthSessionResultExpiredTicket:
							Diagnostics.LogError("{0} BeginAuthSession failed with error: 0x{1:x4}, for member '{2}'.", new object[]
							{
								"[Net] [GameServer,Auth]",
								(int)result,
								steamIDRemote.ToString()
							});
							break;

						// A result outside the listed codes throws out of ProcessMessage.
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
				break;
			
			// Orders are only queued here; ProcessOrders decides when each one is preprocessed and
			// broadcast.
			case (short)GameClientMessageID.PostOrder:
				Diagnostics.Assert(message is GameClientPostOrderMessage, "Invalid message type. We expect a GameClienPostOrderMessage.");
				this.PendingOrders.Enqueue(message as GameClientPostOrderMessage);
				break;

			case (short)GameClientMessageID.PostOrderResponse:
				// Only the host's own acknowledgement completes the in-flight order: it raises the
				// ticket as Processed and frees the slot for ProcessOrders to send the next order.
				if (steamIDRemote == this.UserID)
				{
					this.OnTicketRaised(this.PendingOrder.TicketNumber, PostOrderResponse.Processed, this.PendingOrder);
					this.PendingOrder = null;
				}
				GameClientConnection respondingConnection;
				if (this.GameClientConnections.TryGetValue(steamIDRemote, out respondingConnection))
				{
					GameClientPostOrderResponseMessage postOrderResponseMessage = message as GameClientPostOrderResponseMessage;
					// Serials must arrive consecutively per connection; for example, after 4 the
					// next must be 5. A stored value of 0 is accepted as the starting point.
					Diagnostics.Assert(respondingConnection.LastAcknowledgedOrderSerial == 0UL || respondingConnection.LastAcknowledgedOrderSerial == postOrderResponseMessage.OrderSerial - 1UL, string.Format("[Net] Missing order(s) detected between serials {0} and {1}", respondingConnection.LastAcknowledgedOrderSerial, postOrderResponseMessage.OrderSerial));
					respondingConnection.LastAcknowledgedOrderSerial = postOrderResponseMessage.OrderSerial;
				}
				break;

			// Stores the client's reported state name and relays it to every connected client as a
			// StateUpdate player notice. Senders without an entry are ignored.
			case (short)GameClientMessageID.StateUpdate:
				GameClientConnection gameClientConnection;
				if (this.GameClientConnections.TryGetValue(steamIDRemote, out gameClientConnection))
				{
					gameClientConnection.GameClientState = (message as GameClientStateMessage).AssemblyQualifiedName;
					Message playerUpdateMessage = new GameServerPlayerUpdateMessage(steamIDRemote, (message as GameClientStateMessage).AssemblyQualifiedName);
					this.SendMessageToClients(ref playerUpdateMessage);
				}
				break;

			// Requests from unknown senders get no reply. Known ones are flagged as received and
			// acknowledged, and then get the parameters from Dungeon.NextDungeonGenerationParams,
			// sent to the requester only.
			case (short)GameClientMessageID.DownloadGame:
				{
					Diagnostics.Log("{0} Download game request received from: '{1}'.", new object[]
					{
						"[Net] [GameServer]",
						steamIDRemote.ToString()
					});
					GameClientConnection requestingConnection;
					if (this.GameClientConnections.TryGetValue(steamIDRemote, out requestingConnection))
					{
						requestingConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestReceived;
						requestingConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestAcknowledged;
						Message gameServerDownloadGameResponseMessage = new GameServerDownloadGameResponseMessage(Dungeon.NextDungeonGenerationParams);
						this.MessageBox.SendMessage(ref gameServerDownloadGameResponseMessage, new ulong[]
						{
							steamIDRemote
						});
						Diagnostics.Log("{0} Download game request received from: '{1}', and acknowledged.", new object[]
						{
							"[Net] [GameServer]",
							steamIDRemote.ToString()
						});
					}
				}
				break;


			case (short)GameClientMessageID.OnRPCServerMessageReceived:
				{
					Diagnostics.Assert(message is GameClientRPCMessage, "Invalid message type. {0}", new object[]
						{
							message.GetType()
						});
					GameClientRPCMessage gameClientEventMessage = message as GameClientRPCMessage;
					Diagnostics.LogError("RPC RECEIVED BY SERVER ("+gameClientEventMessage.RPCProxyName+")", new object[] {});
					if (this.gameNetworkManager == null)
						this.gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
					this.gameNetworkManager.OnRPCMessageReceived(gameClientEventMessage, steamIDRemote, false);
				}
				break;
			
			default:
				break;
		}
	}

	/// <summary>
	/// Does nothing while an order is in flight. Otherwise it drains the queue until one order is
	/// accepted: null orders (types that failed to resolve) are dropped, and order types with no
	/// entry in orderProcessorInfoByType are accepted without preprocessing.
	/// </summary>
	protected override void ProcessOrders()
	{
		if (this.PendingOrder != null)
		{
			return;
		}
		while (this.PendingOrders.Count > 0)
		{
			GameClientPostOrderMessage orderMessage = this.PendingOrders.Dequeue();
			Order order = orderMessage.Order;
			if(order == null)
			{
				continue;
			}
			
			PostOrderResponse response = PostOrderResponse.Processed;
			bool ticketRaised = true;
			if (ticketRaised)
			{
				bool canBeProcessed = true;
				OrderProcessorInfo orderProcessorInfo;
				if (this.orderProcessorInfoByType.TryGetValue(order.GetType(), out orderProcessorInfo))
				{
					canBeProcessed = orderProcessorInfo.Preprocess(order);
				}

				// An accepted order becomes PendingOrder, takes the next serial, is broadcast, and
				// stops the loop. For example, with the queue [A rejected, B accepted, C], A's
				// failure is reported, B goes out, and C waits for B's acknowledgement.
				if (canBeProcessed)
				{
					this.PendingOrder = order;
					this.PendingOrder.Serial = this.nextPendingOrderSerial++;
					Message serverPostOrderMessage = new GameServerPostOrderMessage(this.PendingOrder);
					this.SendMessageToClients(ref serverPostOrderMessage);
					break;
				}
				response = PostOrderResponse.PreprocessFailed;
			}
			else
			{
				response = PostOrderResponse.NoTicketRaised;
			}

			// A rejection is only reported when the order carries a non-zero ticket number; then
			// clients get the response and the ticket is raised locally with PreprocessFailed.
			if (order.TicketNumber != 0UL)
			{
				Message serverPostOrderResponseMessage = new GameServerPostOrderResponseMessage(order, response);
				this.SendMessageToClients(ref serverPostOrderResponseMessage);
				this.OnTicketRaised(order.TicketNumber, response, order);
			}
		}
	}

	/// <summary>
	/// Wraps the raw ID in a SteamID and forwards to the overload below.
	/// </summary>
	private void RemoveUserFromServer(ulong steamIDUser, GameDisconnectionReason reason = GameDisconnectionReason.Default)
	{
		this.RemoveUserFromServer(new SteamID(steamIDUser), reason);
	}

	/// <summary>
	/// Broadcasts the Left notice before any checks, so it goes out even for unknown or already
	/// disconnected users. Those users then return early without further changes.
	/// </summary>
	private void RemoveUserFromServer(SteamID steamIDUser, GameDisconnectionReason reason = GameDisconnectionReason.Default)
	{
		Message serverPlayerUpdateMessage = new GameServerPlayerUpdateMessage((ulong)steamIDUser, GameServerPlayerUpdateMessage.PlayerAction.Left);
		this.SendMessageToClients(ref serverPlayerUpdateMessage);
		GameClientConnection connection;
		if (!this.GameClientConnections.TryGetValue((ulong)steamIDUser, out connection))
		{
			Diagnostics.Log("{0} RemoveUserFromServer 0x{1:x16} has no connection.", new object[]
			{
				"[Net]",
				steamIDUser
			});
			return;
		}
		if (connection.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
		{
			return;
		}
		Diagnostics.Log("{0} Removing user 0x{1:x16} from server. reason={2}.", new object[]
		{
			"[GameServer][Net]",
			steamIDUser,
			reason
		});
		// Only Authenticated and ConnectionToServerHasFailed connections end the Steam auth
		// session here. Callers that set other states first, such as the ticket-failure paths,
		// skip this call.
		if (connection.GameClientConnectionState == GameClientConnectionState.AuthenticatedToServer || connection.GameClientConnectionState == GameClientConnectionState.ConnectionToServerHasFailed)
		{
			Diagnostics.Log("{0} Ending auth session for user 0x{1:x16}.", new object[]
			{
				"[GameServer][Net]",
				steamIDUser
			});
			SteamAPI.SteamGameServer.EndAuthSession((ulong)steamIDUser);
		}
		Diagnostics.Log("{0} Closing P2P session for user 0x{1:x16}.", new object[]
		{
			"[GameServer][Net]",
			steamIDUser
		});
		this.steamNetworkingProxy.CloseP2PSessionWithUser((ulong)steamIDUser);
		// The entry stays in the dictionary and is marked disconnected; SendMessageToClients then
		// skips it.
		connection.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;
	}

	/// <summary>
	/// Accepts every incoming P2P session request without checking the sender.
	/// </summary>
	private void ISteamServersService_P2PSessionRequest(object sender, P2PSessionRequestEventArgs e)
	{
		Diagnostics.Log("{0} ISteamServersService_P2PSessionRequest SteamIDRemote=0x{1:x16}", new object[]
		{
			"[Net]",
			e.Message.m_steamIDRemote
		});
		SteamAPI.SteamGameServerNetworking.AcceptP2PSessionWithUser(e.Message.m_steamIDRemote);
	}

	private void ISteamServersService_P2PSessionConnectFail(object sender, P2PSessionConnectFailEventArgs e)
	{
		Diagnostics.Log("{0} ISteamServersService_P2PSessionConnectFail SteamIDRemote=0x{1:x16} error=0x{2:x4}", new object[]
		{
			"[Net]",
			e.Message.m_steamIDRemote,
			e.Message.m_eP2PSessionError
		});
		GameClientConnection connection;
		if (!this.GameClientConnections.TryGetValue(e.Message.m_steamIDRemote, out connection))
		{
			Diagnostics.LogError("{0} GameClient 0x{1:x16} has no connection.", new object[]
			{
				"[Net]",
				e.Message.m_steamIDRemote
			});
			return;
		}

		// Setting ConnectionToServerHasFailed before removal makes RemoveUserFromServer also end
		// the user's auth session.
		if (connection.GameClientConnectionState != GameClientConnectionState.DisconnectedFromServer)
		{
			connection.GameClientConnectionState = GameClientConnectionState.ConnectionToServerHasFailed;
			this.RemoveUserFromServer(e.Message.m_steamIDRemote, GameDisconnectionReason.P2PFailure);
		}

	}

	/// <summary>
	/// Losing the connection to the Steam servers tears down the host's own client, passing it the
	/// Steam result code, and then shuts down this server.
	/// </summary>
	private void ISteamServersService_SteamServerConnectFailure(object sender, SteamServerConnectFailureEventArgs e)
	{
		Diagnostics.Log("{0} ISteamServersService_SteamSererConnectFailure 0x{1:x4}", new object[]
		{
			"[Net]",
			(int)e.Message.m_eResult
		});
		((GameClient)this.Session.GameClient).Disconnect(GameDisconnectionReason.SteamServerFailure, (int)e.Message.m_eResult);
		this.Disconnect();
	}

	/// <summary>
	/// Maps Steam's ticket verdict onto the connection. OK marks it authenticated. Cancel resets it
	/// to ConnectedToServer and removes the user. The listed errors mark it failed and remove the
	/// user. Any other value throws before a reply is sent. Every handled verdict is then sent to
	/// that user as an AuthTicketResponse.
	/// </summary>
	private void ISteamServersService_ValidateAuthTicketResponse(object sender, ValidateAuthTicketResponseEventArgs e)
	{
		GameClientConnection connection;
		if (!this.GameClientConnections.TryGetValue(e.Message.m_SteamID, out connection))
		{
			Diagnostics.LogError("{0} GameClient 0x{1:x16} has no connection.", new object[]
			{
				"[Net][Auth]",
				e.Message.m_SteamID
			});
			return;
		}
		switch (e.Message.m_eAuthSessionResponse)
		{
			case EAuthSessionResponse.k_EAuthSessionResponseOK:
				Diagnostics.Log("[Net][Auth] ValidateAuthTicketResponse OK for member 0x{1:x16}", new object[]
				{
					(int)e.Message.m_eAuthSessionResponse,
					e.Message.m_SteamID
				});
				connection.GameClientConnectionState = GameClientConnectionState.AuthenticatedToServer;
				break;
			case EAuthSessionResponse.k_EAuthSessionResponseAuthTicketCanceled:
				Diagnostics.Log("[Net][Auth] ValidateAuthTicketResponse Canceled for member 0x{1:x16}", new object[]
				{
					(int)e.Message.m_eAuthSessionResponse,
					e.Message.m_SteamID
				});
				connection.GameClientConnectionState = GameClientConnectionState.ConnectedToServer;
				this.RemoveUserFromServer(e.Message.m_SteamID, GameDisconnectionReason.ClientLeft);
				break;
			case EAuthSessionResponse.k_EAuthSessionResponseUserNotConnectedToSteam:
			case EAuthSessionResponse.k_EAuthSessionResponseNoLicenseOrExpired:
			case EAuthSessionResponse.k_EAuthSessionResponseVACBanned:
			case EAuthSessionResponse.k_EAuthSessionResponseLoggedInElseWhere:
			case EAuthSessionResponse.k_EAuthSessionResponseVACCheckTimedOut:
			case EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalidAlreadyUsed:
			case EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalid:
				Diagnostics.Log("[Net][Auth] ValidateAuthTicketResponse Error 0x{0:x4} for member 0x{1:x16}", new object[]
				{
					(int)e.Message.m_eAuthSessionResponse,
					e.Message.m_SteamID
				});
				connection.GameClientConnectionState = GameClientConnectionState.AuthenticationHasFailed;
				this.RemoveUserFromServer(e.Message.m_SteamID, GameDisconnectionReason.AuthFailure);
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
		Message message = new GameServerAuthTicketResponseMessage(e.Message.m_eAuthSessionResponse);
		this.SendMessage(ref message, new ulong[]
		{
			e.Message.m_SteamID
		});
	}

	#endregion
}
