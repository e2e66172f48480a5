/// <summary>
/// Dungeon-wide event kind: either none or mob waves.
/// </summary>
public enum DungeonEvent
{
	None,
	MobWaves
}
