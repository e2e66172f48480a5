/// <summary>
/// How a game begins: new game, next level, user save or autosave.
/// </summary>
public enum GameType
{
	NewGame,
	NextLevel,
	UserSavedGame,
	AutoSavedGame
}
