/// <summary>
/// Two game difficulty settings: Easy and Normal.
/// </summary>
public enum GameDifficulty
{
	Easy,
	Normal
}
