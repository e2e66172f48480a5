/*
 * Defines the StaticString keys the simulation uses to name descriptor types, element properties,
 * resource stocks and rates, item slots and costs, room and module state descriptors, special
 * modules, and skill-name affixes. Each key is built once from its literal text when the class is
 * first used and cannot be reassigned afterwards. The text, not the field name, is what data must
 * match. Most fields carry their own name as text, but DustLootAmountMin and the SimDesc fields do
 * not.
 */
using Cyrotor;

/// <summary>
/// Only readonly static fields live here, so the type initializer sets every key once and nothing
/// can reassign one later.
/// </summary>
public static class SimulationProperties {
	// SimulationDescriptor types
	public static readonly StaticString SimDescTypeClass			= (StaticString)"Class";
	/// <summary>
	/// Descriptor type keys drop the SimDescType part of the field name from their text, so
	/// SimDescTypeHero is looked up as Hero.
	/// </summary>
	public static readonly StaticString SimDescTypeHero				= (StaticString)"Hero";
	public static readonly StaticString SimDescTypeRoom				= (StaticString)"Room";
	public static readonly StaticString SimDescTypeMob				= (StaticString)"Mob";
	public static readonly StaticString SimDescTypeItem				= (StaticString)"Item";
	/// <summary>
	/// ItemHero and Item are different keys, so a check for one does not cover the other.
	/// </summary>
	public static readonly StaticString SimDescTypeItemHero			= (StaticString)"ItemHero";
	public static readonly StaticString SimDescTypeMajorModule		= (StaticString)"MajorModule";
	/// <summary>
	/// The three minor module kinds are separate keys whose text starts with MinorModule_; none of
	/// them is a plain MinorModule key.
	/// </summary>
	public static readonly StaticString SimDescTypeMinorModule_Support = (StaticString)"MinorModule_Support";
	public static readonly StaticString SimDescTypeMinorModule_Offense = (StaticString)"MinorModule_Offense";
	public static readonly StaticString SimDescTypeMinorModule_Debuff  = (StaticString)"MinorModule_Debuff";

	// SimulationElement Properties
	public static readonly StaticString Duration							= (StaticString)"Duration";
	public static readonly StaticString MaxHealth							= (StaticString)"MaxHealth";
	public static readonly StaticString HealthBarHeight						= (StaticString)"HealthBarHeight";
	public static readonly StaticString HealFoodCostCoeff					= (StaticString)"HealFoodCostCoeff";
	public static readonly StaticString Defense								= (StaticString)"Defense";
	public static readonly StaticString MoveSpeed							= (StaticString)"MoveSpeed";
	/// <summary>
	/// MoveSpeedReal is a separate key from MoveSpeed; a value stored under one is not read through
	/// the other.
	/// </summary>
	public static readonly StaticString MoveSpeedReal						= (StaticString)"MoveSpeedReal";
	public static readonly StaticString AttackRange							= (StaticString)"AttackRange";
	public static readonly StaticString AttackPower							= (StaticString)"AttackPower";
	/// <summary>
	/// MaximumAttackPower stands beside AttackPower and ScienceAttackPowerBonus as its own key;
	/// each is read and written separately.
	/// </summary>
	public static readonly StaticString MaximumAttackPower					= (StaticString)"MaximumAttackPower";
	public static readonly StaticString ScienceAttackPowerBonus			  = (StaticString)"ScienceAttackPowerBonus";
	public static readonly StaticString AttackHitCount						= (StaticString)"AttackHitCount";
	public static readonly StaticString AttackCooldown						= (StaticString)"AttackCooldown";
	/// <summary>
	/// These burn keys are whole names; the AttackBurnSuffix affix near the end of the class has
	/// the text _AttackBurn and equals neither of them.
	/// </summary>
	public static readonly StaticString AttackBurnDamage					= (StaticString)"AttackBurnDamage";
	public static readonly StaticString AttackBurnDuration					= (StaticString)"AttackBurnDuration";
	public static readonly StaticString ZoneAttackRadius					= (StaticString)"ZoneAttackRadius";
	/// <summary>
	/// Zone attack power is split into four keys, one per target kind in the name;
	/// AttackPowerOnDoors has no Zone prefix and no zone variant here.
	/// </summary>
	public static readonly StaticString ZoneAttackPowerOnMobs				= (StaticString)"ZoneAttackPowerOnMobs";
	public static readonly StaticString ZoneAttackPowerOnHeroes				= (StaticString)"ZoneAttackPowerOnHeroes";
	public static readonly StaticString ZoneAttackPowerOnModules			= (StaticString)"ZoneAttackPowerOnModules";
	public static readonly StaticString ZoneAttackPowerOnNPCs				= (StaticString)"ZoneAttackPowerOnNPCs";
	public static readonly StaticString AttackPowerOnDoors					= (StaticString)"AttackPowerOnDoors";
	/// <summary>
	/// ModuleOperatorWit, OperateWit and OperatorWit are three different keys with close names;
	/// using one in place of another reads a different property.
	/// </summary>
	public static readonly StaticString ModuleOperatorWit					= (StaticString)"ModuleOperatorWit";
	public static readonly StaticString HPByKill							= (StaticString)"HPByKill";
	/// <summary>
	/// The three FIDS keys keep the FIDS spelling, while FISBonusPerRoomMobKilled below is spelled
	/// FIS, so the two stems never match each other.
	/// </summary>
	public static readonly StaticString FIDSQuantityPerKill					= (StaticString)"FIDSQuantityPerKill";
	public static readonly StaticString FIDSResourcePerKill					= (StaticString)"FIDSResourcePerKill";
	public static readonly StaticString FIDSRewardKillCount					= (StaticString)"FIDSRewardKillCount";
	public static readonly StaticString TameKillCountForLevelUp				= (StaticString)"TameKillCountForLevelUp";
	public static readonly StaticString SelfDamage							= (StaticString)"SelfDamage";
	/// <summary>
	/// The minimum and maximum are stored as two keys rather than as one range.
	/// </summary>
	public static readonly StaticString SelfDestructDelayMin				= (StaticString)"SelfDestructDelayMin";
	public static readonly StaticString SelfDestructDelayMax				= (StaticString)"SelfDestructDelayMax";
	public static readonly StaticString HeatCooling							= (StaticString)"HeatCooling";
	public static readonly StaticString HeatMaximum							= (StaticString)"HeatMaximum";
	public static readonly StaticString OverheatingDuration					= (StaticString)"OverheatingDuration";
	public static readonly StaticString LureMaxEnergy						= (StaticString)"LureMaxEnergy";
	public static readonly StaticString LureActivationDelay					= (StaticString)"LureActivationDelay";
	/// <summary>
	/// The text is DustLootAmount without Min, while the max key keeps its Max suffix, so data must
	/// spell the minimum as DustLootAmount for this field to find it.
	/// </summary>
	public static readonly StaticString DustLootAmountMin					= (StaticString)"DustLootAmount";
	public static readonly StaticString DustLootAmountMax					= (StaticString)"DustLootAmountMax";
	public static readonly StaticString DustLootProbability					= (StaticString)"DustLootProbability";
	public static readonly StaticString DelayUp								= (StaticString)"DelayUp";
	public static readonly StaticString RoomDustBonus						= (StaticString)"RoomDustBonus";
	public static readonly StaticString FoodBonusPerMobKilled				= (StaticString)"FoodBonusPerMobKilled";
	public static readonly StaticString IndustryBonusPerMobKilled			= (StaticString)"IndustryBonusPerMobKilled";
	/// <summary>
	/// Defense and attack per-kill bonuses each follow one pattern of four keys: the per-kill
	/// amount, _Max, _TimeMalus and a FromMobKills key.
	/// </summary>
	public static readonly StaticString DefenseBonusPerMobKilled			= (StaticString)"DefenseBonusPerMobKilled";
	public static readonly StaticString DefenseBonusPerMobKilled_Max		= (StaticString)"DefenseBonusPerMobKilled_Max";
	public static readonly StaticString DefenseBonusPerMobKilled_TimeMalus	= (StaticString)"DefenseBonusPerMobKilled_TimeMalus";
	public static readonly StaticString DefenseBonusFromMobKills			= (StaticString)"DefenseBonusFromMobKills";
	public static readonly StaticString AttackBonusPerMobKilled				= (StaticString)"AttackBonusPerMobKilled";
	public static readonly StaticString AttackBonusPerMobKilled_Max			= (StaticString)"AttackBonusPerMobKilled_Max";
	public static readonly StaticString AttackBonusPerMobKilled_TimeMalus	= (StaticString)"AttackBonusPerMobKilled_TimeMalus";
	public static readonly StaticString AttackBonusFromMobKills				= (StaticString)"AttackBonusFromMobKills";
	public static readonly StaticString FISBonusPerRoomMobKilled			= (StaticString)"FISBonusPerRoomMobKilled";
	public static readonly StaticString IsAttackedByOneMob					= (StaticString)"IsAttackedByOneMob";
	public static readonly StaticString MobsAggro							= (StaticString)"MobsAggro";
	public static readonly StaticString Stealth								= (StaticString)"Stealth";
	public static readonly StaticString RepairFirst							= (StaticString)"RepairFirst";
	/// <summary>
	/// Troubled and Poison each pair a state key with an Inflict...Chance key, so the state and the
	/// chance are read separately.
	/// </summary>
	public static readonly StaticString Troubled							= (StaticString)"Troubled";
	public static readonly StaticString InflictTroubledChance				= (StaticString)"InflictTroubledChance";
	public static readonly StaticString Poison								= (StaticString)"Poison";
	public static readonly StaticString InflictPoisonChance					= (StaticString)"InflictPoisonChance";
	/// <summary>
	/// Taming uses three keys here, plus TameKillCountForLevelUp above as a fourth.
	/// </summary>
	public static readonly StaticString MobTaming							= (StaticString)"MobTaming";
	public static readonly StaticString MobTamedHealPct						= (StaticString)"MobTamedHealPct";
	public static readonly StaticString IsTamed								= (StaticString)"IsTamed";
	public static readonly StaticString NoCrystalCarryDescriptor			= (StaticString)"NoCrystalCarryDescriptor";
	public static readonly StaticString RespawnRoomCount					= (StaticString)"RespawnRoomCount";
	public static readonly StaticString LifeHealPctOnRespawn				= (StaticString)"LifeHealPctOnRespawn";
	public static readonly StaticString Wit									= (StaticString)"Wit";
	public static readonly StaticString OperateWit							= (StaticString)"OperateWit";
	public static readonly StaticString RepairWit							= (StaticString)"RepairWit";
	public static readonly StaticString RuinAnalysisWit						= (StaticString)"RuinAnalysisWit";
	/// <summary>
	/// ReparationRate and RepairCapacity use different stems, and both spellings are part of the
	/// key text.
	/// </summary>
	public static readonly StaticString ReparationRate						= (StaticString)"ReparationRate";
	public static readonly StaticString RepairCapacity						= (StaticString)"RepairCapacity";
	public static readonly StaticString OperateCapacity						= (StaticString)"OperateCapacity";
	/// <summary>
	/// There is one key per support effect kind and one for the debuff; each effect is looked up by
	/// its own key.
	/// </summary>
	public static readonly StaticString SupportHealingEffect				= (StaticString)"SupportHealingEffect";
	public static readonly StaticString SupportBoosterEffect				= (StaticString)"SupportBoosterEffect";
	public static readonly StaticString SupportSonarEffect					= (StaticString)"SupportSonarEffect";
	public static readonly StaticString DebuffSpeedReducerEffect			= (StaticString)"DebuffSpeedReducerEffect";
	public static readonly StaticString StayInRoom							= (StaticString)"StayInRoom";
	public static readonly StaticString SuicideTimer						= (StaticString)"SuicideTimer";
	public static readonly StaticString HealthRegen							= (StaticString)"HealthRegen";
	/// <summary>
	/// HealthRegenGamePhaseIndependent is separate from HealthRegen; a value stored under one is
	/// not read through the other.
	/// </summary>
	public static readonly StaticString HealthRegenGamePhaseIndependent		= (StaticString)"HealthRegenGamePhaseIndependent";
	public static readonly StaticString DamageOverTime						= (StaticString)"DamageOverTime";

	/// <summary>
	/// Each of the four resources has a current, a Min and a Max key, twelve in all: Food, MinFood
	/// and MaxFood, and the same for Industry, Dust and Science.
	/// </summary>
	public static readonly StaticString Food								= (StaticString)"Food";
	public static readonly StaticString MinFood								= (StaticString)"MinFood";
	public static readonly StaticString MaxFood								= (StaticString)"MaxFood";
	public static readonly StaticString Industry							= (StaticString)"Industry";
	public static readonly StaticString MinIndustry							= (StaticString)"MinIndustry";
	public static readonly StaticString MaxIndustry							= (StaticString)"MaxIndustry";
	public static readonly StaticString Dust								= (StaticString)"Dust";
	public static readonly StaticString MinDust								= (StaticString)"MinDust";
	public static readonly StaticString MaxDust								= (StaticString)"MaxDust";
	public static readonly StaticString Science								= (StaticString)"Science";
	public static readonly StaticString MinScience							= (StaticString)"MinScience";
	public static readonly StaticString MaxScience							= (StaticString)"MaxScience";

	// Skills
	public static readonly StaticString Skill_A0039_Effect					= (StaticString)"Skill_A0039_Effect";
	/// <summary>
	/// Radius and power for this skill share the Skill_A0039_ start with its effect key.
	/// </summary>
	public static readonly StaticString Skill_A0039_ZoneAttackRadius		= (StaticString)"Skill_A0039_ZoneAttackRadius";
	public static readonly StaticString Skill_A0039_AttackPower				= (StaticString)"Skill_A0039_AttackPower";

	// Match has four resources (Food, Industry, Dust, Science) 
	public static readonly StaticString InitFoodStock						= (StaticString)"InitFoodStock";
	/// <summary>
	/// Starting stocks have one key per resource; InitDustStockPctBonus and InitDustStockBonusMax
	/// add a pair that applies to Dust only.
	/// </summary>
	public static readonly StaticString InitIndustryStock					= (StaticString)"InitIndustryStock";
	public static readonly StaticString InitDustStock						= (StaticString)"InitDustStock";
	public static readonly StaticString InitScienceStock					= (StaticString)"InitScienceStock";
	public static readonly StaticString ScoreModifier						= (StaticString)"ScoreModifier";
	public static readonly StaticString InitDustStockPctBonus				= (StaticString)"InitDustStockPctBonus";
	public static readonly StaticString InitDustStockBonusMax				= (StaticString)"InitDustStockBonusMax";

	/// <summary>
	/// Production keys add Prod to each resource name, for example FoodProd and DustProd.
	/// </summary>
	public static readonly StaticString FoodProd							= (StaticString)"FoodProd";
	public static readonly StaticString IndustryProd						= (StaticString)"IndustryProd";
	public static readonly StaticString DustProd							= (StaticString)"DustProd";
	public static readonly StaticString ScienceProd							= (StaticString)"ScienceProd";

	// Match-only properties
	public static readonly StaticString RoomPowerDustCost					= (StaticString)"RoomPowerDustCost";
	public static readonly StaticString DustHealthValue						= (StaticString)"DustHealthValue";
	/// <summary>
	/// MaxDustStock is a different key from MaxDust above, so the two can hold different values.
	/// </summary>
	public static readonly StaticString MaxDustStock						= (StaticString)"MaxDustStock";
	public static readonly StaticString OperatorWit							= (StaticString)"OperatorWit";
	/// <summary>
	/// ReparatorWit differs from RepairWit, just as OperatorWit differs from OperateWit; each pair
	/// is two keys.
	/// </summary>
	public static readonly StaticString ReparatorWit						= (StaticString)"ReparatorWit";

	/// <summary>
	/// There is one key per equipment slot, three in all.
	/// </summary>
	public static readonly StaticString WeaponSlot							= (StaticString)"WeaponSlot";
	public static readonly StaticString ArmorSlot							= (StaticString)"ArmorSlot";
	public static readonly StaticString HeadSlot							= (StaticString)"HeadSlot";
	/// <summary>
	/// Cost, SellingCost and GiftItemCost are three separate keys; nothing in this class derives
	/// one from another.
	/// </summary>
	public static readonly StaticString Cost								= (StaticString)"Cost";
	public static readonly StaticString SellingCost							= (StaticString)"SellingCost";
	public static readonly StaticString GiftItemCost						= (StaticString)"GiftItemCost";

	// Module-only properties
	public static readonly StaticString ModuleDamagePerTurn					= (StaticString)"ModuleDamagePerTurn";
	/// <summary>
	/// ResearchingBP differs from SimDescDungeonResearchingBP below, whose text is
	/// Dungeon_ResearchingBP.
	/// </summary>
	public static readonly StaticString ResearchingBP						= (StaticString)"ResearchingBP";

	// Room-only properties
	public static readonly StaticString UpcomingPositiveEvents				= (StaticString)"UpcomingPositiveEvents";
	/// <summary>
	/// ToxicCloud is the room property key; SimDescRoomToxicCloud below has the different text
	/// RoomToxicCloud.
	/// </summary>
	public static readonly StaticString ToxicCloud							= (StaticString)"ToxicCloud";

	// MobPopulation-only properties
	public static readonly StaticString PopulationWeight					= (StaticString)"PopulationWeight";

	// Specific properties
	public static readonly StaticString SimDescDungeonResearchingBP					= (StaticString)"Dungeon_ResearchingBP";

	/// <summary>
	/// The descriptor text is Dungeon_Endless, not the field name.
	/// </summary>
	public static readonly StaticString SimDescLevelEndless							= (StaticString)"Dungeon_Endless";

	public static readonly StaticString SimDescHeroHasCrystal					= (StaticString)"HeroHasCrystal";

	/// <summary>
	/// The wave and exit-wave mob descriptors are two keys that share the Mob_ start.
	/// </summary>
	public static readonly StaticString SimDescMobWaveMod							= (StaticString)"Mob_WaveMod";
	public static readonly StaticString SimDescMobExitWaveMod						= (StaticString)"Mob_ExitWaveMod";

	/// <summary>
	/// Room power has two descriptor keys, and a match on RoomIsPowered does not cover
	/// RoomIsPoweredByAnotherPlayer.
	/// </summary>
	public static readonly StaticString SimDescRoomIsPowered					= (StaticString)"RoomIsPowered";
	public static readonly StaticString SimDescRoomIsPoweredByAnotherPlayer		= (StaticString)"RoomIsPoweredByAnotherPlayer";
	public static readonly StaticString SimDescRoomToxicCloud					= (StaticString)"RoomToxicCloud";
	/// <summary>
	/// The unpowered descriptor texts keep an underscore, MajorModule_Unpowered and
	/// MinorModule_Unpowered, unlike the field names.
	/// </summary>
	public static readonly StaticString SimDescMajorModuleUnpowered					= (StaticString)"MajorModule_Unpowered";
	public static readonly StaticString SimDescMinorModuleUnpowered					= (StaticString)"MinorModule_Unpowered";

	// Specific modules
	public static readonly StaticString SpecialModule_Crystal = (StaticString)"SpecialModule_Crystal";
	/// <summary>
	/// Every special module key starts with SpecialModule_; there are five, counting the crystal
	/// key above.
	/// </summary>
	public static readonly StaticString SpecialModule_Artifact = (StaticString)"SpecialModule_Artifact";
	public static readonly StaticString SpecialModule_Stele = (StaticString)"SpecialModule_Stele";
	public static readonly StaticString SpecialModule_DustFactory = (StaticString)"SpecialModule_DustFactory";
	public static readonly StaticString SpecialModule_CryoCapsule = (StaticString)"SpecialModule_CryoCapsule";

	// Abilities
	public static readonly StaticString AttackBurnSuffix = (StaticString)"_AttackBurn";
	/// <summary>
	/// Prefix and suffix wrap a skill id: Skill_ plus A0039 plus _Effect spells Skill_A0039_Effect,
	/// the same text as the fixed key above.
	/// </summary>
	public static readonly StaticString SkillEffectPrefix = (StaticString)"Skill_";
	public static readonly StaticString SkillEffectSuffix = (StaticString)"_Effect";
}
