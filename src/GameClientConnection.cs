public class GameClientConnection
{
	public GameClientConnectionFlags GameClientConnectionFlags { get; set; }

	public GameClientConnectionState GameClientConnectionState { get; set; }

	public string GameClientState { get; set; }

	public ulong LastAcknowledgedOrderSerial { get; set; }

	public ulong SteamIDRemote { get; set; }
}
