/// <summary>
/// Pairs a door ID with the ID of the room it was opened from.
/// </summary>
public struct DoorOpeningData
{
	public int DoorID;

	public int OpeningRoomID;
}
