/*
 * Authentication state. Begin shows progress and, if the client has only just connected, asks it
 * to authenticate; each Run then polls the connection state and moves to
 * GameClientState_DownloadGame on success or to GameClientState_AuthenticationFailed on failure.
 */
using System.Text;
using Cyrotor;
using UnityEngine;


public class GameClientState_Authentication : GameClientState
{
    #region Constructors & Destructors

    public GameClientState_Authentication(GameClient gameClient)
        : base(gameClient)
    {
    }

    #endregion Constructors & Destructors

    #region Methods

    /// <summary>
    /// Writes the first length bytes as two-digit lowercase hex with a dash after every fourth
    /// byte. For example, bytes 0a ff 01 02 03 with length 5 give "0aff0102-03", and exactly four
    /// bytes leave a trailing dash. A length above the array's size throws.
    /// </summary>
    public static string TicketToString(byte[] ticket, uint length)
    {
        var builder = new StringBuilder();
        for (int i = 0; i < length; i++)
        {
            builder.Append(string.Format("{0}{1}", ticket[i].ToString("x2"), (i + 1) % 4 == 0 ? "-" : string.Empty));
        }

        return builder.ToString();
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        Cyrotor.Diagnostics.Progress.SetProgress(0.3f, "Authenticating...", "NETWORKING");

        // If we've just connected, then run the authentication process.
        if (this.GameClient.GameClientConnectionState == GameClientConnectionState.ConnectedToServer)
        {
            this.GameClient.Authentify();
        }
    }

    public override void End(bool abort)
    {
        base.End(abort);
    }

    public override void Run()
    {
        base.Run();

        // Any state not listed, ConnectedToServer included, throws.
        switch (this.GameClient.GameClientConnectionState)
        {
            case GameClientConnectionState.AuthenticatingToServer:
                break;

            case GameClientConnectionState.AuthenticatedToServer:
                this.GameClient.PostStateChange(typeof(GameClientState_DownloadGame));
                break;

            case GameClientConnectionState.AuthenticationHasFailed:
                this.GameClient.PostStateChange(typeof(GameClientState_AuthenticationFailed));
                break;

            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    #endregion Methods
}
