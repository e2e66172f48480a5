/// <summary>
/// Saved exit state, recorded only as the ID of its room.
/// </summary>
public struct ExitSaveData
{
	public int RoomID;
}
