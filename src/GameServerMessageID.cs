/// <summary>
/// Server message IDs in the 1000 range; most sit 1000 below a client ID, for example Chat 1201
/// against 2201.
/// </summary>
public enum GameServerMessageID
{
	InitiateConnectionResponse = 1001,
	LeaveGame = 1002,
	AuthTicketResponse = 1010,
	PostOrder = 1101,
	PostOrderResponse = 1102,
	PostStateChange = 1103,
	PlayerUpdate = 1104,
	Chat = 1201,
	DownloadGameResponse = 1301,
	DownloadDumpRequest = 1901
}
