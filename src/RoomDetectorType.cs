/// <summary>
/// Kinds a room detector can be set to: Hero, Mob or NPC.
/// </summary>
public enum RoomDetectorType
{
    Hero,
    Mob,
    NPC
}
