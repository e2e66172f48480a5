/// <summary>
/// Save record pairing a room ID, a health value and a stele type name.
/// </summary>
public struct SteleSaveData
{
	public int RoomID;

	public float Health;

	public string SteleTypeName;
}
