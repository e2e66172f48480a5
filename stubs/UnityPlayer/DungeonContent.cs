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
			new TemplateCategoryData { Category = TemplateCategory.Room, SpecificPfb = DungeonContent.RoomPrefab() },
			new TemplateCategoryData { Category = TemplateCategory.DoorStep },
			new TemplateCategoryData { Category = TemplateCategory.Door, SpecificPfb = DungeonContent.DoorPrefab() }
		});

		DungeonContent.Set(dungeon, "containerScale", Vector3.one);
		DungeonContent.Set(dungeon, "tileSize", 2f * Vector3.one);
		Hero hero = PlayerLoop.Make<Hero>("Hero", true);
		hero.gameObject.AddComponent<Mover>();
		hero.gameObject.AddComponent<Seeker>();
		hero.gameObject.AddComponent<HeroAI>();
		hero.gameObject.AddComponent<MovableAITarget>();
		DungeonContent.Set(dungeon, "heroPfb", DungeonContent.Unit(hero));
		hero.gameObject.AddComponent<Attacker>();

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
		DungeonContent.Part<DoorStep>(content, "DoorStep", Vector3.zero);
		DungeonContent.Template("Props", "Door", "Door");

		foreach (Tileset tileset in Enum.GetValues(typeof(Tileset)))
		{
			content = DungeonContent.Template("Rooms_" + tileset, "Room_" + tileset, "Room");
			DungeonContent.Part<FloorTile>(content, "Floor", Vector3.zero).transform.localScale = new Vector3(RoomSize, 1f, RoomSize);
			DungeonContent.Part<RoomCenter>(content, "RoomCenter", Vector3.zero);
			DungeonContent.Unique(DungeonContent.Part<MajorModuleSlot>(content, "MajorModuleSlot", Vector3.zero)).gameObject.AddComponent<BoxCollider>();
			for (int i = 0; i < 4; i++)
			{
				Vector3 corner = Quaternion.Euler(0f, 90f * i, 0f) * new Vector3(RoomSize / 4f, 0f, RoomSize / 4f);
				DungeonContent.Unique(DungeonContent.Part<MinorModuleSlot>(content, "MinorModuleSlot", corner)).gameObject.AddComponent<BoxCollider>();
				RoomDefenseSpot spot = DungeonContent.Unique(DungeonContent.Part<RoomDefenseSpot>(content, "RoomDefenseSpot", DungeonContent.SideDirections[i] * (RoomSize / 4f)));
				spot.gameObject.AddComponent<RoomElement>();
				spot.gameObject.AddComponent<AITarget>();
			}
			DungeonContent.Animated(content.gameObject);
		}
	}

	private static GameObject RoomPrefab()
	{
		Room room = DungeonContent.Unique(PlayerLoop.Make<Room>("Room", true));
		room.gameObject.AddComponent<BoxCollider>();
		room.gameObject.AddComponent<UniqueIDNetSyncElement>();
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
		foreach (string field in new[] { "fogOfWarVFXPfb", "toxicCloudVFXPfb", "autoPowerVFXPfb", "powerVFXPfb", "powerAlternativeVFXPfb" })
		{
			DungeonContent.Set(room, field, particles);
		}
		VFXZone zone = PlayerLoop.Make<VFXZone>("VFXZone", true);
		zone.gameObject.AddComponent<BoxCollider>();
		DungeonContent.Set(room, "vfxZonePfb", zone.gameObject);
		CrystalModuleSlot crystalSlot = DungeonContent.Unique(PlayerLoop.Make<CrystalModuleSlot>("CrystalModuleSlot", true));
		crystalSlot.gameObject.AddComponent<BoxCollider>();
		DungeonContent.Set(room, "crystalModuleSlotPfb", DungeonContent.Animated(crystalSlot.gameObject));
		GameObject majorModule = DungeonContent.Unit(PlayerLoop.Make<MajorModule>("MajorModule", true));
		foreach (string field in new[] { "majorModulePfb", "crystalPfb", "artifactPfb", "stelePfb", "dustFactoryPfb", "cryoCapsulePfb" })
		{
			DungeonContent.Set(room, field, majorModule);
		}
		DungeonContent.Set(room, "minorModulePfb", DungeonContent.Unit(PlayerLoop.Make<MinorModule>("MinorModule", true)));
		GameObject map = room.GetComponentInChildren<RoomTacticalMapElement>().gameObject;
		map.AddComponent<BoxCollider>();
		map.AddComponent<SpriteAnimationRuntime2>();
		return DungeonContent.Animated(room.gameObject);
	}

	private static GameObject Unit<T>(T unit) where T : Component
	{
		DungeonContent.Unique(unit);
		unit.gameObject.AddComponent<UniqueIDNetSyncElement>();
		unit.gameObject.AddComponent<Health>();
		unit.gameObject.AddComponent<RoomElement>();
		unit.gameObject.AddComponent<BoxCollider>();
		return DungeonContent.Animated(unit.gameObject);
	}

	private static GameObject DoorPrefab()
	{
		Door door = DungeonContent.Unique(PlayerLoop.Make<Door>("Door", true));
		door.gameObject.AddComponent<UniqueIDNetSyncElement>();
		door.gameObject.AddComponent<Health>();
		door.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);
		return door.gameObject;
	}

	private static GameObject Animated(GameObject prefab)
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
