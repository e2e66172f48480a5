/*
 * Adds a reset of volatile stats to local achievements; it commits by default.
 */
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Framework;

public interface ILocalAchievementDOTEService : ILocalAchievementService, IService, IAchievementService
{
    void ResetVolatileStats(bool commit = true);
}
