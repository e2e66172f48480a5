/// <summary>
/// Saved minor module; unlike the major one, it stores a slot ID instead of a room, plus a kill
/// count.
/// </summary>
public struct MinorModuleSaveData
{
    public string BPName;
    public float Health;
    public int SlotID;
    public ulong OwnerPlayerID;
    public int KillCount;
}
