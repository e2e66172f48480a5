/*
 * Connection state. Begin opens a connection when the client is disconnected and records the start
 * time. Each Run then reads the connection state: it moves on to
 * GameClientState_ConnectedToServer, moves to GameClientState_DisconnectedFromServer on failure,
 * or forces a disconnect once the wait exceeds the timeout.
 */
using UnityEngine;


public class GameClientState_ConnectingToServer : GameClientState
{
    /// <summary>
    /// Seconds of real time, measured against Time.realtimeSinceStartup, allowed for the connecting
    /// phase.
    /// </summary>
    private const float connectionTimeout = 10.0f;

    /// <summary>
    /// Time when the connection was started
    /// </summary>
    private float connectionStartTime;

    public GameClientState_ConnectingToServer(GameClient gameClient)
        : base(gameClient)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        switch (this.GameClient.GameClientConnectionState)
        {
            case GameClientConnectionState.ConnectedToServer:
                // This is initial state
                break;

            case GameClientConnectionState.ConnectionToServerHasFailed:
            case GameClientConnectionState.ConnectionToServerHasTimedOut:
                throw new System.NotImplementedException();

            case GameClientConnectionState.DisconnectedFromServer:
                this.GameClient.Connect();
                break;

            default:
                throw new System.NotImplementedException();
        }

        // The clock starts after the switch, so a connection opened by Connect is timed from this
        // point.
        this.connectionStartTime = Time.realtimeSinceStartup;
    }

    public override void Run()
    {
        base.Run();

        switch (this.GameClient.GameClientConnectionState)
        {
            case GameClientConnectionState.ConnectedToServer:
                this.GameClient.PostStateChange(typeof(GameClientState_ConnectedToServer));
                break;

            case GameClientConnectionState.ConnectingToServer:
                // For example, a start at 5.0 s disconnects on the first Run after 15.0 s.
                // realtimeSinceStartup keeps counting regardless of the time scale.
                if (Time.realtimeSinceStartup > this.connectionStartTime + connectionTimeout)
                {
                    Cyrotor.Diagnostics.LogWarning("GameClientState_ConnectingToServer > Connection timeout!");
                    // The timeout only disconnects; leaving this state is left to a later Run that
                    // reads a changed connection state.
                    this.GameClient.Disconnect(GameDisconnectionReason.ConnectionTimeout, 0);
                }

                break;

            case GameClientConnectionState.ConnectionToServerHasFailed:
            case GameClientConnectionState.ConnectionToServerHasTimedOut:
                this.GameClient.PostStateChange(typeof(GameClientState_DisconnectedFromServer));
                break;

            case GameClientConnectionState.DisconnectedFromServer:
                this.GameClient.PostStateChange(typeof(GameClientState_DisconnectedFromServer));
                break;

            default:
                throw new System.NotImplementedException();
        }
    }
}
