using System;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Networking;

public class GameClient : GameInterface, IGameClient
{
    #region Fields

    private bool disposed;
    private ulong steamIDServer;
    private NetworkingProxy steamNetworkingProxy;
    private GameNetworkManager gameNetworkManager;

    #endregion Fields

    #region Constructors & Destructors

    public GameClient(Session session)
        : base(session)
    {
        this.FiniteStateMachine.RegisterState(new GameClientState_WaitingForServer(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_ConnectingToServer(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_ConnectedToServer(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_Authentication(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_AuthenticationFailed(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_DownloadGame(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_LaunchGame(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_GameLaunched(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_GameLaunchedAndReady(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_AllDungeonsInstantiated(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_DungeonCreated(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_AllDungeonsCreated(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_DungeonPreFilled(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_AllDungeonsPreFilled(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_DungeonFilled(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_AllDungeonsFilled(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_RestartGame(this));
        this.FiniteStateMachine.RegisterState(new GameClientState_DisconnectedFromServer(this));
        INetworkingService networkingService = Services.GetService<INetworkingService>();
        networkingService.RegisterMessageClass<GameServerInitiateConnectionResponseMessage>();
        networkingService.RegisterMessageClass<GameServerLeaveMessage>();
        networkingService.RegisterMessageClass<GameServerAuthTicketResponseMessage>();
        networkingService.RegisterMessageClass<GameServerPostStateChangeMessage>();
        networkingService.RegisterMessageClass<GameServerPostOrderMessage>();
        networkingService.RegisterMessageClass<GameServerPostOrderResponseMessage>();
        networkingService.RegisterMessageClass<GameServerPlayerUpdateMessage>();
        networkingService.RegisterMessageClass<GameServerDownloadGameResponseMessage>();
        networkingService.RegisterMessageClass<GameClientRPCMessage>();
        this.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;
        this.PostStateChange(typeof(GameClientState_WaitingForServer));
    }

    #endregion Constructors & Destructors

    #region Properties

    public GameClientConnectionState GameClientConnectionState { get; private set; }

    #endregion Properties

    #region Methods

    public void OnSteamGameServerReady()
    {
        if (this.MessageBox != null)
        {
            return;
        }

        // The host's client talks to the game server of its own process.
        this.steamIDServer = this.Session.IsHosting ? this.UserID : (ulong)this.Session.ServerId;
        this.steamNetworkingProxy = new NetworkingProxy(false);
        this.MessageBox = new MessageBox(this.steamNetworkingProxy);
    }

    public void Connect()
    {
        Diagnostics.Log("{0} Connecting to server 0x{1:x16}...", new object[] { "[GameClient][Net]", this.steamIDServer });
        this.GameClientConnectionState = GameClientConnectionState.ConnectingToServer;
        Message message = new GameClientInitiateConnectionMessage();
        this.SendMessageToServer(ref message);
    }

    public void Authentify()
    {
        if (this.Session.IsHosting)
        {
            // The game server has authenticated its local client when it connected.
            this.GameClientConnectionState = GameClientConnectionState.AuthenticatedToServer;
            return;
        }

        Diagnostics.Log("{0} Sending the authentication ticket to the server...", new object[] { "[GameClient][Net][Auth]" });
        this.GameClientConnectionState = GameClientConnectionState.AuthenticatingToServer;
        Message message = new GameClientAuthTicketMessage(SteamAPI.SteamUser.GetAuthSessionTicket());
        this.SendMessageToServer(ref message);
    }

    public void Disconnect(GameDisconnectionReason reason = GameDisconnectionReason.Default, int errorCode = 0)
    {
        GameClientConnectionState gameClientConnectionState = this.GameClientConnectionState;
        Diagnostics.Log("{0} Disconnecting (state={1}, reason={2}, errcode={3})...", new object[] { "[GameClient][Net]", gameClientConnectionState, reason, errorCode });
        switch (gameClientConnectionState)
        {
            case GameClientConnectionState.ConnectedToServer:
            case GameClientConnectionState.AuthenticatingToServer:
            case GameClientConnectionState.AuthenticatedToServer:
                if (reason == GameDisconnectionReason.Default || reason == GameDisconnectionReason.ClientLeft)
                {
                    Message message = new GameClientLeaveMessage();
                    this.SendMessageToServer(ref message);
                }

                break;
        }

        if (this.steamNetworkingProxy != null && this.steamIDServer != this.UserID)
        {
            this.steamNetworkingProxy.CloseP2PSessionWithUser(this.steamIDServer);
        }

        this.GameClientConnectionState = (reason == GameDisconnectionReason.ConnectionTimeout) ? GameClientConnectionState.ConnectionToServerHasTimedOut : GameClientConnectionState.DisconnectedFromServer;
        this.PostStateChange(typeof(GameClientState_DisconnectedFromServer), gameClientConnectionState, reason, errorCode);
    }

    public void ProcessDownloadGameResponse(GameServerDownloadGameResponseMessage message)
    {
        // The server answers every request, and the response may come both as a message and as a networking event.
        if (!(this.CurrentState is GameClientState_DownloadGame))
        {
            return;
        }

        Dungeon.SetGenerationParams(message.GenerationParams);
        this.PostStateChange(typeof(GameClientState_LaunchGame));
    }

    public override void SendMessageToServer(ref Message message)
    {
        if (this.Session.GameServer != null)
        {
            this.Session.GameServer.SendMessageToServer(ref message);
        }
        else if (this.MessageBox != null)
        {
            this.MessageBox.SendMessage(ref message, new ulong[] { this.steamIDServer });
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                this.Disconnect(GameDisconnectionReason.ClientLeft, 0);
                if (this.Game != null && this.GameService != null)
                {
                    this.GameService.ReleaseGame();
                }
            }

            this.disposed = true;
        }

        base.Dispose(disposing);
    }

    protected override void ProcessMessage(ref IMessage message, ref ulong steamIDRemote)
    {
        switch (message.ID)
        {
            case (short)GameServerMessageID.InitiateConnectionResponse:
                Diagnostics.Log("{0} Connected to server '{1}'.", new object[] { "[Net] [GameClient]", steamIDRemote.ToString() });
                this.GameClientConnectionState = GameClientConnectionState.ConnectedToServer;
                break;

            case (short)GameServerMessageID.LeaveGame:
                Diagnostics.Log("{0} The server has left the game.", new object[] { "[Net] [GameClient]" });
                this.Disconnect(GameDisconnectionReason.HostLeft, 0);
                break;

            case (short)GameServerMessageID.AuthTicketResponse:
                {
                    GameServerAuthTicketResponseMessage authTicketResponseMessage = message as GameServerAuthTicketResponseMessage;
                    this.GameClientConnectionState = (authTicketResponseMessage.Response == EAuthSessionResponse.k_EAuthSessionResponseOK) ? GameClientConnectionState.AuthenticatedToServer : GameClientConnectionState.AuthenticationHasFailed;
                }

                break;

            case (short)GameServerMessageID.PostStateChange:
                {
                    string assemblyQualifiedName = (message as GameServerPostStateChangeMessage).AssemblyQualifiedName;
                    Type type = Type.GetType(assemblyQualifiedName);
                    if (type == null)
                    {
                        Diagnostics.LogError("{0} Unknown game client state '{1}'.", new object[] { "[Net] [GameClient]", assemblyQualifiedName });
                        break;
                    }

                    this.PostStateChange(type);
                }

                break;

            case (short)GameServerMessageID.PostOrder:
                {
                    Order order = (message as GameServerPostOrderMessage).Order;
                    if (order != null)
                    {
                        this.OnTicketRaised(order.TicketNumber, PostOrderResponse.Processed, order);
                        Message postOrderResponseMessage = new GameClientPostOrderResponseMessage(order.Serial);
                        this.SendMessageToServer(ref postOrderResponseMessage);
                    }
                }

                break;

            case (short)GameServerMessageID.PostOrderResponse:
                {
                    GameServerPostOrderResponseMessage postOrderResponseMessage = message as GameServerPostOrderResponseMessage;
                    if (postOrderResponseMessage.Order != null)
                    {
                        this.OnTicketRaised(postOrderResponseMessage.Order.TicketNumber, postOrderResponseMessage.Response, postOrderResponseMessage.Order);
                    }
                }

                break;

            case (short)GameServerMessageID.DownloadGameResponse:
                this.ProcessDownloadGameResponse(message as GameServerDownloadGameResponseMessage);
                break;

            case (short)GameClientMessageID.RPC:
                if (this.gameNetworkManager == null)
                {
                    this.gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
                }

                this.gameNetworkManager.OnRPCMessageReceived(message as GameClientRPCMessage, steamIDRemote, false);
                break;
        }
    }

    #endregion Methods
}
