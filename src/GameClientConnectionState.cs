/// <summary>
/// Lifecycle states of a client's connection to, and authentication with, the game server.
/// </summary>
public enum GameClientConnectionState
{
	ConnectedToServer,
	ConnectingToServer,
	ConnectionToServerHasFailed,
	ConnectionToServerHasTimedOut,
	AuthenticatingToServer,
	AuthenticatedToServer,
	AuthenticationHasFailed,
	DisconnectedFromServer
}
