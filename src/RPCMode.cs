/// <summary>
/// Network RPC mode.
/// </summary>
public enum RPCMode
{
	/// <summary>
	/// Numbering is All 0, Others 1, Server 2, Player 3; reordering changes those values.
	/// </summary>
	All,
	Others,
	Server,
	Player
}
