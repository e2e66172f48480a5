/// <summary>
/// FIDS = FactoryItemDropOrSpawn
/// </summary>
public enum ItemType
{
    FIDS = 0,
    ItemHero = 5,
    Chest = 6,
    /// <summary>
    /// This aliases FIDS with value 0, so both compare equal and a switch cannot list both as
    /// separate cases.
    /// </summary>
    AutomaticFIDS = FIDS,
}
