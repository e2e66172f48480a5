// Replacement for the framework's achievement statistic: a named value that is set, added to and incremented.
using System.Globalization;

namespace Cyrotor.Unity.Achievement
{
	public class AchievementStatistic
	{
		public AchievementStatistic(AchievementStatisticDefinition definition, float value)
		{
			this.Name = definition.Name;
			this.Type = definition.Type;
			this.Value = value;
		}

		public string Name { get; private set; }

		public string Type { get; private set; }

		public float Value { get; private set; }

		public string IntValue
		{
			get
			{
				return ((int)this.Value).ToString(CultureInfo.InvariantCulture);
			}
		}

		public string FloatValue
		{
			get
			{
				return this.Value.ToString(CultureInfo.InvariantCulture);
			}
		}

		public void SetValue(float value)
		{
			this.Value = value;
		}

		public void AddToStat(float value)
		{
			this.Value += value;
		}

		public void Increment()
		{
			this.Value += 1f;
		}
	}
}
