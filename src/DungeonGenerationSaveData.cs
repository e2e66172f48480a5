using Cyrotor;

public class DungeonGenerationSaveData : DungeonPersistentGameData
{
    public int Level;

    public StaticString ShipName;

    public GameDifficulty GameDifficulty;
}
