/// <summary>
/// Non-player character kinds: Default, Merchant and DeathMerchant, numbered 0 to 2.
/// </summary>
public enum NPCTypeEnum
{
    Default,
    Merchant,
    DeathMerchant,
}
