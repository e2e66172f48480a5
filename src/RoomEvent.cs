public enum RoomEvent
{
    None,
    /// <summary>
    /// Empty aliases None (0), so both names compare equal and Mobs still follows at 1.
    /// </summary>
    Empty = None,
    Mobs,
    Item,
    Hero,
    Merchant,
    Exit,
    Artifact,
    Stele,
    DustFactory,
    CryoCapsule,
    ToxicCloud,
    AutoPower, //if the room have now no room powered
    EMP, // if the room were powered but not anymore
    DeathMerchant,
    CheatsNone
}
