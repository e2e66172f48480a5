/*
 * Pairs a hero config name with the level at which it unlocks.
 */
using Cyrotor;

public struct UnlockingHeroData
{
	public StaticString ConfigName;

	public int UnlockLevel;
}
