/*
 * Runtime state for one achievement, copied field by field from its definition; Achieved alone
 * starts false instead of coming from the definition.
 */
namespace Cyrotor.Unity.Achievement
{
    public class LocalAchievement
    {        
        public StaticString Name;
        public bool Achieved;

		public string StatisticName;
        public float StatisticTriggerValue;

        public bool Hidden;
        public bool Volatile;
            
        public bool Network;            
        public string[] SubAchievements;

        public LocalAchievement(LocalAchievementDefinition definition)
        {
            Name = definition.Name;
            Achieved = false;
            StatisticName = definition.StatisticName;
            StatisticTriggerValue = definition.StatisticTriggerValue;
            Hidden = definition.Hidden;
            Volatile = definition.Volatile;
            Network = definition.Network;
            // Arrays are references, so this shares the definition's array rather than copying it.
            SubAchievements = definition.SubAchievements;
        }
    }
}
