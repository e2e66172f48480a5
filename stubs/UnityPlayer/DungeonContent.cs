// The host's part (stand-in for the Unity player): the level-design prefabs the dungeon generator loads (a 3x3 grid of square rooms, a door and its step) and the prefabs the floor instantiates.
using System;
using System.Reflection;
using UnityEngine;

public static class DungeonContent
{
	private const float RoomSize = 16f;
	private static readonly TemplateTag[] NoTags = new TemplateTag[0];
	private static readonly RuntimeAnimatorController Controller = new RuntimeAnimatorController();
	private static readonly string[] Sides = { "N", "E", "S", "W" };
	private static readonly Vector3[] SideDirections = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };

	public static void Wire(DungeonGenerator2 generator, TemplateManager templateManager, Dungeon dungeon)
	{
		// The animations that end with the event their units wait for: a death (a mob or a merchant is then removed), a cryo capsule's opening, a dust factory's disappearance (after an explosion or a use), a mob's level up (it attacks again), the crystal unplugged (its module is removed), the merchant's teleport out and in.
		DungeonContent.Controller.animationClips = new AnimationClip[] { UnityPlayer.Scene.Clip("OnDeath", "OnDeathEnd"), UnityPlayer.Scene.Clip("OnKamikaze", "OnDeathEnd"), UnityPlayer.Scene.Clip("OnOpen", "OnOpenEnd"), UnityPlayer.Scene.Clip("OnDisappear", "OnDisappearEnd"), UnityPlayer.Scene.Clip("OnUsage", "OnDisappearEnd"), UnityPlayer.Scene.Clip("OnLevelUp", "OnLevelUpEnd"), UnityPlayer.Scene.Clip("OnUnplug", "OnAnimFinished"), UnityPlayer.Scene.Clip("OnTeleportOut", "OnTeleportOutEnd"), UnityPlayer.Scene.Clip("OnTeleportIn", "OnTeleportInEnd") };
		DungeonContent.Set(generator, "initSlotType", "Dungeon");
		DungeonContent.Set(generator, "slotPfb", DungeonContent.Slot(null, "Slot", Vector3.zero).gameObject);
		foreach (string field in new[] { "mandatoryTags", "forbiddenTags", "recursiveMandatoryTags", "recursiveForbiddenTags" })
		{
			DungeonContent.Set(generator, field, DungeonContent.NoTags);
		}

		TemplateHotSpot[] hotSpots = new TemplateHotSpot[4];
		for (int i = 0; i < 4; i++)
		{
			hotSpots[i] = new TemplateHotSpot { RelPosition = DungeonContent.SideDirections[i] * (RoomSize / 2f), AutoTag = DungeonContent.Sides[i] };
		}
		DungeonContent.Set(templateManager, "templateTypes", new[]
		{
			new TemplateTypeData { Name = "Dungeon", Category = TemplateCategory.Dungeon, Size = new Vector3(3f * RoomSize, 2f, 3f * RoomSize), HotSpots = new TemplateHotSpot[0] },
			new TemplateTypeData { Name = "Room", Category = TemplateCategory.Room, Size = new Vector3(RoomSize, 2f, RoomSize), HotSpots = hotSpots },
			new TemplateTypeData { Name = "DoorStep", Category = TemplateCategory.DoorStep, Size = Vector3.one, HotSpots = new TemplateHotSpot[0] },
			new TemplateTypeData { Name = "Door", Category = TemplateCategory.Door, Size = Vector3.one, HotSpots = new TemplateHotSpot[0] }
		});
		DungeonContent.Set(templateManager, "templateCategories", new[]
		{
			new TemplateCategoryData { Category = TemplateCategory.Dungeon },
			new TemplateCategoryData { Category = TemplateCategory.Room, SpecificPfb = DungeonContent.RoomPrefab(dungeon) },
			new TemplateCategoryData { Category = TemplateCategory.DoorStep },
			new TemplateCategoryData { Category = TemplateCategory.Door, SpecificPfb = DungeonContent.DoorPrefab() }
		});

		DungeonContent.Set(dungeon, "containerScale", Vector3.one);
		DungeonContent.Set(dungeon, "tileSize", 2f * Vector3.one);
		Hero hero = PlayerLoop.Make<Hero>("Hero", true);
		Mover heroMover = hero.gameObject.AddComponent<Mover>();
		DungeonContent.Set(heroMover, "netSync", true);
		DungeonContent.Set(heroMover, "netSyncPosCatchingSpeedModifier", 2f);
		hero.gameObject.AddComponent<Seeker>();
		DungeonContent.CombatExcluder(hero.gameObject.AddComponent<HeroAI>());
		hero.gameObject.AddComponent<MovableAITarget>();
		hero.gameObject.AddComponent<AudioEmitter>();
		DungeonContent.Updates(hero.gameObject, "HealthRegenUpdate", "HealthDOTUpdate", "HealthSyncUpdate", "SimEffectUpdate");
		DungeonContent.Set(dungeon, "heroPfb", DungeonContent.Unit(hero));
		DungeonContent.Set(hero.gameObject.AddComponent<Attacker>(), "anim", hero.SpriteAnim);
		DungeonContent.Detector(hero, RoomDetectorType.Hero, "hero");
		GameObject fidsItem = DungeonContent.Item(PlayerLoop.Make<ItemAnimated>("ItemAnimated", true));
		GameObject heroItem = DungeonContent.Item(PlayerLoop.Make<ItemHero>("ItemHero", true));
		DungeonContent.Set(dungeon, "itemsPfb", new[]
		{
			new ItemConfig.ItemConfigPrefab { Type = ItemType.FIDS, Prefab = fidsItem },
			new ItemConfig.ItemConfigPrefab { Type = ItemType.ItemHero, Prefab = heroItem },
			new ItemConfig.ItemConfigPrefab { Type = ItemType.Chest, Prefab = heroItem }
		});
		Mob mob = PlayerLoop.Make<Mob>("Mob", true);
		mob.SpriteAnim.gameObject.AddComponent<SpriteRenderer>();
		mob.gameObject.AddComponent<MobMover>();
		mob.gameObject.AddComponent<Seeker>();
		DungeonContent.CombatExcluder(mob.gameObject.AddComponent<MobAI>());
		DungeonContent.Detector(mob, RoomDetectorType.Mob, "mob");
		mob.gameObject.AddComponent<MovableAITarget>();
		mob.gameObject.AddComponent<AudioEmitter>();
		GameObject selfLight = new GameObject("SelfLight");
		selfLight.transform.parent = mob.transform;
		selfLight.AddComponent<CleanLight>();
		selfLight.AddComponent<Light>();
		DungeonContent.Set(dungeon, "mobPfb", DungeonContent.Unit(mob));
		DungeonContent.Set(mob.gameObject.AddComponent<MobAttacker>(), "anim", mob.SpriteAnim);
		DungeonContent.Set(dungeon, "npcPfb", DungeonContent.Unit(PlayerLoop.Make<NPCMerchant>("NPCMerchant", true)));
		OffscreenMarker marker = PlayerLoop.Make<OffscreenMarker>("OffscreenMarker", true);
		marker.transform.FindChild("iconAnim").gameObject.AddComponent<SpriteRenderer>();
		marker.transform.FindChild("timerGUIPrefab").gameObject.AddComponent<HealthValue>().gameObject.AddComponent<SpriteRenderer>();
		DungeonContent.Set(dungeon, "offscreenMarkerPfb", DungeonContent.Animated(marker.gameObject));
		MobDustLoot mobDust = PlayerLoop.Make<MobDustLoot>("MobDustLoot", true);
		mobDust.gameObject.AddComponent<AudioEmitter>();
		DungeonContent.Set(mobDust, "moveSpeed", 10f);
		DungeonContent.Set(mobDust, "captureDist", 0.5f);
		DungeonContent.Set(dungeon, "dustLootPfb", mobDust.gameObject);

		GameObject lighting = (GameObject)Resources.Load("HxLight/PostGenerationDungeon");
		HxDungeonMeshPacker packer = lighting.AddComponent<HxDungeonMeshPacker>();
		packer.impactedShaders = new Shader[0];
		packer.convertedShaders = new Shader[0];
		lighting.AddComponent<LightToLightManagerAdder>();

		Transform content = DungeonContent.Template("Dungeons", "Dungeon_3x3", "Dungeon");
		for (int x = -1; x <= 1; x++)
		{
			for (int z = -1; z <= 1; z++)
			{
				TemplateSlot slot = DungeonContent.Slot(content, "Room", new Vector3(x, 0f, z) * RoomSize);
				TemplateTag[] tags = new TemplateTag[] { new TemplateTag(TemplateTagCategory.Room, x == 0 && z == 0 ? "StartRoom" : "Room") };
				for (int i = 0; i < 4; i++)
				{
					Vector3 side = DungeonContent.SideDirections[i];
					if (Mathf.Abs(x + side.x) <= 1f && Mathf.Abs(z + side.z) <= 1f)
					{
						Array.Resize(ref tags, tags.Length + 1);
						tags[tags.Length - 1] = new TemplateTag(TemplateTagCategory.Door, DungeonContent.Sides[i]);
					}
				}
				slot.MandatoryTags = tags;
			}
		}

		content = DungeonContent.Template("Props", "DoorStep", "DoorStep");
		content.gameObject.AddComponent<DoorStep>();
		content.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);
		DungeonContent.Template("Props", "Door", "Door");

		RoomDustLootVFX dustLoot = PlayerLoop.Make<RoomDustLootVFX>("RoomDustLootVFX", true);
		DungeonContent.Set(dustLoot, "vfxPfbs", new[] { PlayerLoop.Make<ParticleSystem>("DustLootVFX", true).gameObject });
		foreach (Tileset tileset in Enum.GetValues(typeof(Tileset)))
		{
			content = DungeonContent.Template("Rooms_" + tileset, "Room_" + tileset, "Room");
			FloorTile floor = DungeonContent.Part<FloorTile>(content, "Floor", Vector3.zero);
			floor.transform.localScale = new Vector3(RoomSize, 1f, RoomSize);
			DungeonContent.Set(floor, "dustLootPfb", dustLoot.gameObject);
			DungeonContent.Part<RoomCenter>(content, "RoomCenter", Vector3.zero);
			// The major module (the crystal) stands off the room's centre, so that the pad's stick picks it apart from the room.
			DungeonContent.Unique(DungeonContent.Part<MajorModuleSlot>(content, "MajorModuleSlot", Vector3.back * (RoomSize / 8f))).gameObject.AddComponent<BoxCollider>();
			for (int i = 0; i < 4; i++)
			{
				Vector3 corner = Quaternion.Euler(0f, 90f * i, 0f) * new Vector3(RoomSize / 4f, 0f, RoomSize / 4f);
				DungeonContent.Unique(DungeonContent.Part<MinorModuleSlot>(content, "MinorModuleSlot", corner)).gameObject.AddComponent<BoxCollider>();
				RoomDefenseSpot spot = DungeonContent.Unique(DungeonContent.Part<RoomDefenseSpot>(content, "RoomDefenseSpot", DungeonContent.SideDirections[i] * (RoomSize / 4f)));
				spot.gameObject.AddComponent<RoomElement>();
				spot.gameObject.AddComponent<AITarget>();
			}
			foreach (ModuleSlot moduleSlot in content.GetComponentsInChildren<ModuleSlot>(true))
			{
				ModuleSlotHighlightItem highlight = PlayerLoop.Make<ModuleSlotHighlightItem>("ModuleSlotHighlightItem", true);
				DungeonContent.Set(highlight, "AgeTransform", highlight.gameObject.AddComponent<AgeTransform>());
				DungeonContent.Set(highlight, "GameToScreenPositionSync", highlight.gameObject.AddComponent<GameToScreenPositionSync>());
				DungeonContent.Set(moduleSlot, "highlightPanelPfb", highlight.gameObject);
			}
			DungeonContent.Animated(content.gameObject);
		}
	}

	private static GameObject RoomPrefab(Dungeon dungeon)
	{
		Room room = DungeonContent.Unique(PlayerLoop.Make<Room>("Room", true));
		room.gameObject.AddComponent<BoxCollider>();
		room.gameObject.AddComponent<UniqueIDNetSyncElement>();
		// Where the room's modules and visitors stand: off its origin, where its selectables are, so that the stick tells a merchant from its room.
		DungeonContent.Part<RoomCenter>(room.transform, "RoomCenter", new Vector3(2f, 0f, 2f));
		foreach (RoomSelectable selectable in new RoomSelectable[] { room.gameObject.AddComponent<RoomForMoveSelectable>(), room.gameObject.AddComponent<RoomForBuildSelectable>() })
		{
			foreach (string field in new[] { "markerBottomLeft", "markerBottomRight", "markerUpLeft", "markerUpRight" })
			{
				GameObject marker = new GameObject(field);
				marker.transform.parent = room.transform;
				DungeonContent.Set(selectable, field, marker);
			}
		}
		GameObject particles = PlayerLoop.Make<ParticleSystem>("Particles", true).gameObject;
		foreach (string field in new[] { "fogOfWarVFXPfb", "toxicCloudVFXPfb", "autoPowerVFXPfb" })
		{
			DungeonContent.Set(room, field, particles);
		}
		room.gameObject.AddComponent<AudioEmitter>();
		RoomPowerVFX powerVFX = PlayerLoop.Make<RoomPowerVFX>("RoomPowerVFX", true);
		powerVFX.gameObject.AddComponent<Seeker>();
		foreach (string field in new[] { "minMoveSpeed", "maxMoveSpeed", "destroyDelay" })
		{
			DungeonContent.Set(powerVFX, field, field == "destroyDelay" ? 1f : 10f);
		}
		foreach (string field in new[] { "powerVFXPfb", "powerAlternativeVFXPfb" })
		{
			DungeonContent.Set(room, field, powerVFX.gameObject);
		}
		foreach (string field in new[] { "powerPulseDefaultVFXPfb", "powerPulseAlternativeVFXPfb" })
		{
			DungeonContent.Set(dungeon, field, powerVFX.gameObject);
		}
		VFXZone zone = PlayerLoop.Make<VFXZone>("VFXZone", true);
		zone.gameObject.AddComponent<BoxCollider>();
		DungeonContent.Set(room, "vfxZonePfb", zone.gameObject);
		CrystalModuleSlot crystalSlot = DungeonContent.Unique(PlayerLoop.Make<CrystalModuleSlot>("CrystalModuleSlot", true));
		crystalSlot.gameObject.AddComponent<BoxCollider>();
		DungeonContent.Set(room, "crystalModuleSlotPfb", DungeonContent.Animated(crystalSlot.gameObject));
		// The crystal has a prefab of its own: the controller interface makes it selectable.
		foreach (string field in new[] { "majorModulePfb", "crystalPfb" })
		{
			GameObject majorModule = DungeonContent.Unit(PlayerLoop.Make<MajorModule>("MajorModule", true));
			majorModule.AddComponent<AudioEmitter>();
			DungeonContent.Updates(majorModule, "BuildingUpdate", "HealthRegenUpdate", "HealthSyncUpdate");
			DungeonContent.Set(majorModule.GetComponent<MajorModule>(), "instantBuildSpeedMultiplier", 10f);
			DungeonContent.Set(room, field, majorModule);
		}
		DungeonContent.Set(room, "artifactPfb", DungeonContent.SpecialModule(PlayerLoop.Make<Artifact>("Artifact", true)));
		Stele stele = PlayerLoop.Make<Stele>("Stele", true);
		GameObject steleTimer = PlayerLoop.Make<GameToScreenPositionSync>("SteleTimer", true).gameObject;
		steleTimer.AddComponent<AgeTransform>();
		steleTimer.AddComponent<AgePrimitiveLabel>();
		DungeonContent.Set(stele, "steleTimerPrefab", steleTimer);
		DungeonContent.Set(room, "stelePfb", DungeonContent.SpecialModule(stele));
		DungeonContent.Set(room, "dustFactoryPfb", DungeonContent.SpecialModule(PlayerLoop.Make<DustFactory>("DustFactory", true)));
		DungeonContent.Set(room, "cryoCapsulePfb", DungeonContent.SpecialModule(PlayerLoop.Make<CryoCapsule>("CryoCapsule", true)));
		MinorModule minorModule = PlayerLoop.Make<MinorModule>("MinorModule", true);
		DungeonContent.Set(room, "minorModulePfb", DungeonContent.Unit(minorModule));
		DungeonContent.Set(minorModule, "health", minorModule.GetComponent<Health>());
		DungeonContent.Set(minorModule, "energy", minorModule.gameObject.AddComponent<Energy>());
		minorModule.gameObject.AddComponent<AudioEmitter>();
		// A minor module picks the mobs of its room and attacks them with its face animation (the turret; the medic has no AI config and heals through its descriptor).
		MinorModuleAttacker attacker = minorModule.gameObject.AddComponent<MinorModuleAttacker>();
		DungeonContent.Set(attacker, "anim", typeof(Module).GetField("faceSpriteAnim", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(minorModule));
		DungeonContent.Set(attacker, "overheatingLevelVFXPfb", new GameObject[0]);
		minorModule.gameObject.AddComponent<ModuleAI>();
		DungeonContent.Updates(minorModule.gameObject, "BuildingUpdate", "HealthRegenUpdate", "HealthSyncUpdate");
		// Built in the strategy phase in more than one building step, so that its health reaches the other players before it is complete.
		DungeonContent.Set(minorModule, "instantBuildSpeedMultiplier", 4f);
		GameObject map = room.GetComponentInChildren<RoomTacticalMapElement>().gameObject;
		map.AddComponent<BoxCollider>();
		map.AddComponent<SpriteAnimationRuntime2>();
		return DungeonContent.Animated(room.gameObject);
	}

	// The prefab's UpdateGenerator: each named update sent four times a second.
	private static void Updates(GameObject prefab, params string[] names)
	{
		Type type = typeof(UpdateGenerator).GetNestedType("UpdateConfig", BindingFlags.NonPublic);
		Array configs = Array.CreateInstance(type, names.Length);
		for (int i = 0; i < names.Length; i++)
		{
			object config = Activator.CreateInstance(type);
			type.GetField("Name").SetValue(config, names[i]);
			type.GetField("Period").SetValue(config, 0.25f);
			configs.SetValue(config, i);
		}
		DungeonContent.Set(prefab.AddComponent<UpdateGenerator>(), "configs", configs);
	}

	private static GameObject Unit<T>(T unit) where T : Component
	{
		DungeonContent.Unique(unit);
		unit.gameObject.AddComponent<UniqueIDNetSyncElement>();
		unit.gameObject.AddComponent<Health>();
		unit.gameObject.AddComponent<HealthBarDisplayer>();
		unit.gameObject.AddComponent<RoomElement>();
		unit.gameObject.AddComponent<BoxCollider>();
		foreach (string field in unit is MajorModule ? new[] { "attackTargetCpnt", "repairTargetCpnt", "operateTargetCpnt" } : unit is Module ? new[] { "attackTargetCpnt", "repairTargetCpnt" } : new string[0])
		{
			AITarget target = unit.gameObject.AddComponent<AITarget>();
			DungeonContent.Set(target, "type", AITargetType.MinorModule);
			DungeonContent.Set(target, "interaction", field == "repairTargetCpnt" ? AIInteraction.Repair : field == "operateTargetCpnt" ? AIInteraction.Operate : AIInteraction.Attack);
			DungeonContent.Set(target, "uniqueActor", field == "operateTargetCpnt");
			DungeonContent.Set(unit, field, target);
		}
		return DungeonContent.Animated(unit.gameObject);
	}

	private static GameObject SpecialModule<T>(T module) where T : SpecialMajorModule
	{
		module.gameObject.AddComponent<AudioEmitter>();
		return DungeonContent.Unit(module);
	}

	private static void CombatExcluder(MovableAI ai)
	{
		CombatExcluderDetector detector = new GameObject("CombatExcluderDetector").AddComponent<CombatExcluderDetector>();
		detector.transform.parent = ai.transform;
		detector.gameObject.AddComponent<BoxCollider>();
		DungeonContent.Set(ai, "combatExcluderDetector", detector);
	}

	private static GameObject Item<T>(T item) where T : Component
	{
		DungeonContent.Unique(item);
		item.gameObject.AddComponent<RoomElement>();
		AITarget loot = item.gameObject.AddComponent<AITarget>();
		DungeonContent.Set(loot, "type", AITargetType.Item);
		DungeonContent.Set(loot, "interaction", AIInteraction.Loot);
		item.gameObject.AddComponent<AudioEmitter>();
		item.gameObject.AddComponent<BoxCollider>();
		return DungeonContent.Animated(item.gameObject);
	}

	private static GameObject DoorPrefab()
	{
		Door door = DungeonContent.Unique(PlayerLoop.Make<Door>("Door", true));
		door.gameObject.AddComponent<UniqueIDNetSyncElement>();
		door.gameObject.AddComponent<Health>();
		door.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);
		return door.gameObject;
	}

	internal static GameObject Animated(GameObject prefab)
	{
		foreach (SpriteAnimationRuntime2 animation in prefab.GetComponentsInChildren<SpriteAnimationRuntime2>(true))
		{
			if (animation.GetComponent<Animator>() == null)
			{
				animation.gameObject.AddComponent<Animator>().runtimeAnimatorController = DungeonContent.Controller;
			}
		}
		return prefab;
	}

	private static Transform Template(string container, string name, string type)
	{
		GameObject root = new GameObject(name);
		root.transform.parent = Resources.Load<GameObject>("DungeonGeneratorContent/" + container).transform;
		Template template = DungeonContent.Part<Template>(root.transform, "Template", Vector3.zero);
		template.Type = type;
		template.Tags = DungeonContent.NoTags;
		Transform content = new GameObject("Content").transform;
		content.parent = root.transform;
		return content;
	}

	private static TemplateSlot Slot(Transform parent, string type, Vector3 position)
	{
		TemplateSlot slot = DungeonContent.Part<TemplateSlot>(parent, type + "Slot", position);
		slot.Type = type;
		slot.MandatoryTags = DungeonContent.NoTags;
		slot.ForbiddenTags = DungeonContent.NoTags;
		slot.RecursiveMandatoryTags = DungeonContent.NoTags;
		slot.RecursiveForbiddenTags = DungeonContent.NoTags;
		return slot;
	}

	// The unit's trigger through which the rooms it walks into take it in (Room.OnTriggerEnter).
	private static void Detector(Component unit, RoomDetectorType type, string field)
	{
		RoomDetector detector = new GameObject("RoomDetector").AddComponent<RoomDetector>();
		detector.transform.parent = unit.transform;
		detector.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1f, 0.5f);
		detector.gameObject.AddComponent<Rigidbody>();
		DungeonContent.Set(detector, "type", type);
		DungeonContent.Set(detector, field, unit);
	}

	private static T Part<T>(Transform parent, string name, Vector3 position) where T : Component
	{
		T part = PlayerLoop.Make<T>(name, true);
		part.transform.parent = parent;
		part.transform.localPosition = position;
		return part;
	}

	private static T Unique<T>(T component) where T : Component
	{
		UniqueID uniqueID = component.GetComponent<UniqueID>() ?? component.gameObject.AddComponent<UniqueID>();
		DungeonContent.Set(uniqueID, "instance", component);
		return component;
	}

	private static void Set(object target, string name, object value)
	{
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (field != null)
			{
				GameObject blank = field.GetValue(target) is Component ? ((Component)field.GetValue(target)).gameObject : field.GetValue(target) as GameObject;
				field.SetValue(target, value);
				if (blank != null && blank.name == name)
				{
					UnityEngine.Object.DestroyImmediate(blank);
				}
				return;
			}
		}
	}
}
