/*
 * Lifetime stats for one hero: config name, discovery status, and recruit, death and victory
 * counts.
 */
using Cyrotor;

public struct HeroGameStatsData
{
	public StaticString ConfigName;

	public HeroStatus Status;

	public int RecruitCount;

	public int DeathCount;

	public int VictoryCount;
}
