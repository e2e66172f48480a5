/// <summary>
/// Serializable link between a LobbyType and the AgeControlToggle that stands for it.
/// </summary>
[System.Serializable]
public struct LobbyTypeToggle
{
    public LobbyType Type;

    public AgeControlToggle Toggle;
}
