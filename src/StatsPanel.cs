/*
 * Lists the statistics set in the inspector, one StatItem row per entry. Every Show refreshes the
 * table: it reserves one row per entry from the prefab, then binds and refreshes each row's
 * StatItem with its statistic.
 */
using UnityEngine;

public class StatsPanel : GuiPanel
{
	public override void Show(params object[] parameters)
	{
		base.Show(parameters);
		this.RefreshContent();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.statsTable.ReserveChildren(this.stats.Length, this.statItemPfb, "StatItem");
		this.statsTable.RefreshChildrenArray(this.stats, new AgeTransform.RefreshTableItem<StatisticName>(this.RefreshStatsTable), true, false);
	}

	private void RefreshStatsTable(AgeTransform tableItem, StatisticName stat, int index)
	{
		StatItem component = tableItem.GetComponent<StatItem>();
		component.Bind(stat);
		component.RefreshContent();
	}

	[SerializeField]
	private StatisticName[] stats;

	[SerializeField]
	private AgeTransform statsTable;

	[SerializeField]
	private Transform statItemPfb;
}
