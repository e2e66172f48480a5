/// <summary>
/// Disconnection reasons numbered 0 to 7, with _Debug set apart at 255.
/// </summary>
public enum GameDisconnectionReason
{
	Default,
	ClientLeft,
	HostLeft,
	SteamFailure,
	P2PFailure,
	SteamServerFailure,
	AuthFailure,
	ConnectionTimeout,
	_Debug = 255
}
