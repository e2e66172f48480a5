/*
 * Statistic built from a local definition, copying its Volatile, BaseValue, BestOnly and Network
 * settings; ResetValue sets the value back to BaseValue.
 */
using Cyrotor.Unity.Achievement;



    public class LocalAchievementStatistic : AchievementStatistic
    {
        public bool Volatile;

        public float BaseValue;

        public bool BestOnly;

        public bool Network; 

        public LocalAchievementStatistic(LocalAchievementStatisticDefinition definition, float value = 0) : base(definition, value)
        {
            Volatile = definition.Volatile;
            BaseValue = definition.BaseValue;
            BestOnly = definition.BestOnly;
            Network = definition.Network;
        }

        public void ResetValue()
        {
            SetValue(BaseValue);
        }
    }
