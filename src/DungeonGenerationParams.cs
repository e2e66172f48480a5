/*
 * Dungeon generation inputs: type, difficulty, level, ship and two seeds, plus data fields
 * prefixed by the start case they serve.
 */
using Cyrotor;

public struct DungeonGenerationParams
{
	public GameType GameType;

	public GameDifficulty GameDifficulty;

	public int Level;

	public StaticString ShipName;

	public int GenerationSeed;

	public int PostGenerationSeed;

	public StaticString[] NewGame_SelectedHeroes;

	public DungeonGenerationSaveData NextLevel_LevelPersistentData;

	public string SavedGame_SaveDataSerial;
}
