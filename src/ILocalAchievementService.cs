/*
 * Checks for an achievement or statistic by StaticString name, and resets all achievements.
 */
using Cyrotor;
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Framework;
public interface ILocalAchievementService : IService, IAchievementService
{
    bool HasAchievement(StaticString achievementName);
    bool HasStatistic(StaticString statName);
    void ResetAllAchievements();
}
