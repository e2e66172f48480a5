/// <summary>
/// Received RPC message kept with its reception time and sender ID.
/// </summary>
public struct DelayedRPCReception
{
	public GameClientRPCMessage Message;

	public float ReceptionTime;

	public ulong SenderID;
}
