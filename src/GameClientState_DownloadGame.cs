/*
 * Download state. Begin subscribes to the networking service's received messages and asks the
 * server for the game, and Run resends that request every second until the server answers. The
 * handler marks the answer and hands it to the GameClient, and End unsubscribes.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Networking;
using UnityEngine;


public class GameClientState_DownloadGame : GameClientState
{
    #region Static Fields

    public static readonly string DownloadSaveFileName = "%DownloadSaveFileName";

    #endregion Static Fields

    #region Constructors & Destructors

    public GameClientState_DownloadGame(GameClient gameClient)
        : base(gameClient)
    {
    }

    #endregion Constructors & Destructors

    #region Properties

    /// <summary>
    /// Set by the message handler; it stops the resend loop in Run.
    /// </summary>
    public bool DownloadGameMessageAcknowledgedByServer { get; private set; }

    public double TimeWhenLastMessageWasSentToServer { get; private set; }

    [Cyrotor.Unity.Framework.Service]
    private INetworkingService SteamNetworkingService { get; set; }

    #endregion Properties

    #region Methods

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.SteamNetworkingService = Cyrotor.Unity.Framework.Services.GetService<INetworkingService>();
        Cyrotor.Diagnostics.Assert(this.SteamNetworkingService != null);
        // The handler is attached before the first request goes out, so the answer to it has a
        // listener.
        this.SteamNetworkingService.MessageReceived += this.SteamNetworkingService_MessageReceived;

        this.DownloadGameMessageAcknowledgedByServer = false;
        this.SendDownloadGameMessageToServer();

        Cyrotor.Diagnostics.Progress.SetProgress(0.4f, "Waiting for game data...", "NETWORKING");
    }

    public override void End(bool abort)
    {
        // The null check keeps End from failing if Begin never obtained the service, and clearing
        // the reference stops a second End from unsubscribing again.
        if (this.SteamNetworkingService != null)
        {
            this.SteamNetworkingService.MessageReceived -= this.SteamNetworkingService_MessageReceived;
            this.SteamNetworkingService = null;
        }

        base.End(abort);
    }

    public override void Run()
    {
        base.Run();

        if (this.DownloadGameMessageAcknowledgedByServer == false)
        {
            // Session.Time is used for both stamps. For example, a request sent at 12.3 is resent
            // once Session.Time reaches 13.3, and again every second after that until it is
            // acknowledged.
            double secondsFromLastSent = Session.Time - this.TimeWhenLastMessageWasSentToServer;
            if (secondsFromLastSent >= 1.0)
            {
                this.SendDownloadGameMessageToServer();
            }
        }
    }

    private void SendDownloadGameMessageToServer()
    {
        Cyrotor.Unity.Messaging.Message message = new GameClientDownloadGameMessage();
        this.GameClient.SendMessageToServer(ref message);
        this.TimeWhenLastMessageWasSentToServer = Session.Time;
    }

    private void SteamNetworkingService_MessageReceived(object sender, NetworkingMessageReceivedEventArgs e)
    {
        switch (e.Message.ID)
        {
            // Only messages with ID 1301 are handled. The as cast yields null if that message is
            // of another class, and the null is passed on as is.
            case 1301:
                Cyrotor.Diagnostics.Log("Download game message has been acknowledged by server.");
                this.DownloadGameMessageAcknowledgedByServer = true;
                var message = e.Message as GameServerDownloadGameResponseMessage;
                this.GameClient.ProcessDownloadGameResponse(message);
                break;
        }
    }

    #endregion Methods
}
