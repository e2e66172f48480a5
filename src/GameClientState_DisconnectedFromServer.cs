/*
 * State entered after a disconnection. Begin logs the optional state, reason and error code, picks
 * a redirection from the reason, and marks it pending for every listed reason except Default and
 * ClientLeft. The first Run after that applies it once, either by sending the runtime machine to
 * RuntimeState_OutGame or by asking the session to return to the lobby.
 */
using Cyrotor;
using Cyrotor.Unity.Runtime;


public class GameClientState_DisconnectedFromServer : GameClientState
{
    #region Constructors & Destructors

    public GameClientState_DisconnectedFromServer(GameClient gameClient)
        : base(gameClient)
    {
    }

    #endregion Constructors & Destructors

    #region Fields

    /// <summary>
    /// Set when a redirection is pending; Run applies it and clears the flag, so it fires at most
    /// once per Begin.
    /// </summary>
    private bool acknowledged;

    private GuiRedirection guiRedirection;

    #endregion Fields

    #region Methods

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.acknowledged = false;

        string arguments = string.Empty;
        int errcode = 0;
        GameDisconnectionReason reason = GameDisconnectionReason.Default;
        // Parameters are read only as an exact triple of connection state, reason and error code,
        // in that order, and any other count leaves reason at Default. For example,
        // (DisconnectedFromServer, HostLeft, 5) logs
        // "state=DisconnectedFromServer,reason=HostLeft,errcode=5".
        if (parameters.Length == 3)
        {
            GameClientConnectionState state = (GameClientConnectionState)parameters[0];
            arguments = "state=" + state.ToString();

            reason = (GameDisconnectionReason)parameters[1];
            arguments += ",reason=" + reason;

            errcode = (int)parameters[2];
            arguments += ",errcode=" + errcode;
        }

        Cyrotor.Diagnostics.Log("GameClientState_DisconnectedFromServer {0}", arguments);

        // Define a default redirection case
        switch (reason)
        {
            // Redirect on the main menu
            case GameDisconnectionReason.Default:
            // Default and ClientLeft set a target but leave acknowledged false, so Run never
            // applies it and the state stays idle.
            case GameDisconnectionReason.ClientLeft:
                this.guiRedirection = GuiRedirection.MainMenu;
                break;

            case GameDisconnectionReason.HostLeft:
                {
                    this.guiRedirection = GuiRedirection.MainMenu;

                    var networkingManager = SingletonManager.Get<GameNetworkManager>();
                    ulong playerID = networkingManager.GetServerPlayerID();
                    string playerName = networkingManager.GetPlayerName(playerID);

                    // The localized text's $PlayerName placeholder is replaced with the host's
                    // name, looked up from the server's player ID.
                    string message = AgeLocalizer.Instance.LocalizeString("%HostLeftMessage").Replace("$PlayerName", playerName);
                    SingletonManager.Get<RequesterPanel>().Display(message, null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1.0f, true);
                    this.acknowledged = true;
                    break;
                }

            case GameDisconnectionReason.P2PFailure:
                this.guiRedirection = GuiRedirection.Lobby;
                this.acknowledged = true;
                break;

            case GameDisconnectionReason.SteamFailure:
            case GameDisconnectionReason.SteamServerFailure:
            case GameDisconnectionReason.AuthFailure:
            case GameDisconnectionReason.ConnectionTimeout:
            case GameDisconnectionReason._Debug:
                this.guiRedirection = GuiRedirection.MainMenu;
                this.acknowledged = true;
                break;

            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    public override void Run()
    {
        base.Run();

        // Skip when acknowledged
        if (this.acknowledged == false)
            return;

        // Cleared before redirecting so that later Runs in this state do nothing.
        this.acknowledged = false;

        // Apply the current gui redirection
        switch (this.guiRedirection)
        {
            case GuiRedirection.MainMenu:
                var runtimeService = Cyrotor.Unity.Framework.Services.GetService<IRuntimeService>();
                Cyrotor.Diagnostics.Assert(null != runtimeService);
                // This posts to the runtime's own state machine, not to the GameClient's.
                runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
                break;

            case GuiRedirection.Lobby:
                // For the lobby only a session flag is set; no state change is posted here.
                this.GameClient.Session.ReturnToLobby = true;
                break;

            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    #endregion Methods

    /// <summary>
    /// Define what is the redirection after IO
    /// </summary>
    private enum GuiRedirection
    {
        MainMenu,
        Lobby,
    }
}
