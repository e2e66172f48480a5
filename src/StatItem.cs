/*
 * Displays one achievement statistic as a localized name and its current value. Bind picks the
 * statistic. RefreshContent localizes "%Stat_" plus the enum name and reads the value from the
 * achievement manager fetched in Awake.
 */
using UnityEngine;

public class StatItem : MonoBehaviour
{
	private void Awake()
	{
		this.achievementManager = SingletonManager.Get<AchievementManagerDOTE>(true);
	}

	public void Bind(StatisticName achievementStatName)
	{
		this.achievementStatName = achievementStatName;
	}

	public void RefreshContent()
	{
		this.statNameLabel.Text = AgeLocalizer.Instance.LocalizeString("%Stat_" + this.achievementStatName.ToString());
		float statisticValue = this.achievementManager.GetStatisticValue(this.achievementStatName);
		this.statValueLabel.Text = statisticValue.ToString();
	}

	[SerializeField]
	private AgePrimitiveLabel statNameLabel;

	[SerializeField]
	private AgePrimitiveLabel statValueLabel;

	private StatisticName achievementStatName;

	private AchievementManagerDOTE achievementManager;
}
