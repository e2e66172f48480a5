/// <summary>
/// Network RPC proxy names.
/// </summary>
public enum RPCProxyName
{
    /// <summary>
    /// Explicit numbers keep each proxy's value fixed if members are reordered.
    /// </summary>
    UniqueID_RPC = 0,
    Singleton_RPC = 1,
    AITarget_RPC = 2
}
