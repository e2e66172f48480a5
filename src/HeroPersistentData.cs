/*
 * Hero state without position, health or room: owner, levels, items, descriptors, tamed mob,
 * recruitment floor and respawn count.
 */
using Cyrotor;

public struct HeroPersistentData
{
	public ulong OwnerPlayerID;

	public StaticString HeroDescName;

	public int Level;

	public int UnlockLevel;

	public HeroItemData[] Items;

	public bool HasOperatingBonus;

	public int FloorRecruited;

	public bool IsStartingHero;

	public StaticString[] PermanentDescriptors;

	public MobSaveData TamedMobData;

	public int CurrentRespawnRoomCount;
}
