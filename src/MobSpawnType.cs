/// <summary>
/// Ways mobs spawn: per room, in a wave, in an exit wave, or randomly.
/// </summary>
public enum MobSpawnType
{
    Room,
    Wave,
    ExitWave,
    Random,
}
