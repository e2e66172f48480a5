/*
 * Saved major module: BPName, health, room ID and the owning player's ulong ID.
 */
using Cyrotor;

public struct MajorModuleSaveData
{
    public string BPName;
    public float Health;
    public int RoomID;
    public ulong OwnerPlayerID;
}
