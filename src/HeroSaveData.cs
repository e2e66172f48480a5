/*
 * Saved state of one hero: owner, position, parent room, description name, levels, recruitment
 * flags, health and its malus, tamed mob, descriptors, items and active skills.
 */
using Cyrotor;
using UnityEngine;

public struct HeroSaveData
{
	public ulong OwnerPlayerID;

	public Vector3 Position;

	public int ParentRoomID;

	public StaticString SimDescName;

	public int Level;

	public int UnlockLevel;

	public bool IsRecruited;

	public bool HasOperatingBonus;

	public float HealthValue;

	public float PermanantHealthMalus;

	public int FloorRecruited;

	public bool IsStartingHero;

	public int CurrentRespawnRoomCount;

	public bool IsUnrecruitable;

	public MobSaveData TamedMob;

	public StaticString[] PermanentDescriptors;

	public HeroItemData[] Items;

	public HeroActiveSkillData[] ActiveSkills;
}
