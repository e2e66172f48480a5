/// <summary>
/// Categories of unique IDs, implicitly numbered 0 to 22 in order; INVALID_TYPE is fixed at 1000,
/// outside that range.
/// </summary>
public enum UniqueIDType
{
	Game,
	Door,
	Hero,
	ItemAnimated,
	ItemHero,
	Mob,
	Artifact,
	CryoCapsule,
	Crystal,
	CrystalModuleSlot,
	DustFactory,
	MajorModule,
	MajorModuleSlot,
	MinorModule,
	MinorModuleSlot,
	Stele,
	NPCMerchant,
	Player,
	Room,
	RoomDefenseSpot,
	ActiveSkill,
	PassiveSkill,
    Dungeon,

    INVALID_TYPE = 1000
}
