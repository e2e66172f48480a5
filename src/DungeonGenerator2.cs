/*
 * Builds a dungeon procedurally inside a Unity coroutine. It seeds the shared RandomGenerator,
 * loads template prefabs from Resources into a table keyed by type, and expands slots starting
 * from a single initial slot: room packs open into room slots. From a start slot it grows a
 * connected set of room slots through door hot spots and replaces them with Room instances, then
 * links rooms that share a door position and places doors and light blockers. It then fills the
 * remaining slots with props, scales the dungeon, sizes and scans the A* grid graph, and hands out
 * dust loot and static room events. The position-keyed dictionaries are shared state: AddDoors and
 * RemoveDoors keep slot connectivity current while packs expand, and InstanciateRoom records door
 * spots and wall sections that the main coroutine reads afterwards. Each stage advances a progress
 * counter and may yield a frame once too much time has passed since the last yield.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class DungeonGenerator2 : MonoBehaviour
{
	#region Unity serialized fields
	/// <summary>
	/// Passed to RandomGenerator.SetSeed when generation starts; GenerateDungeonUsingSeedCoroutine
	/// overwrites it before each run.
	/// </summary>
	[SerializeField]
	private int randomSeed = 0;
	/// <summary>
	/// Type given to the initial slot, so it selects which templatesByType list supplies the first
	/// room pack.
	/// </summary>
	[SerializeField]
	private string initSlotType;
	/// <summary>
	/// Prefab carrying a TemplateSlot component. It is instantiated for the initial slot and for
	/// every door step and door slot.
	/// </summary>
	[SerializeField]
	private GameObject slotPfb = null;
	/// <summary>
	/// Instantiated once per merged light blocker section, with its x scale stretched to the
	/// section length.
	/// </summary>
	[SerializeField]
	private GameObject lightBlockerPfb;
	/// <summary>
	/// Copied onto the initial slot only. Unlike the recursive arrays, these tags are not pushed
	/// down into sub slots.
	/// </summary>
	[SerializeField]
	private TemplateTag[] mandatoryTags;
	[SerializeField]
	private TemplateTag[] forbiddenTags;
	/// <summary>
	/// At runtime this array is rebuilt on every generation. Earlier Level, Tileset and Ship tags
	/// are dropped and fresh ones are appended, so repeated generations do not pile them up.
	/// </summary>
	[SerializeField]
	private TemplateTag[] recursiveMandatoryTags;
	/// <summary>
	/// Set on the initial slot. ApplyRecursiveTags then appends it to every sub slot of each
	/// template instantiated beneath it.
	/// </summary>
	[SerializeField]
	private TemplateTag[] recursiveForbiddenTags;
	/// <summary>
	/// Its children are destroyed once scaling is done, because no further template instantiation
	/// needs them.
	/// </summary>
	[SerializeField]
	private Transform templateDBContainerTfm = null;
	/// <summary>
	/// Root used instead of the Dungeon's StaticContainer when IsGeneratingForRuntime is false.
	/// </summary>
	[SerializeField]
	private Transform testGenerationContainerTfm = null;

	/// <summary>
	/// Target room count outside runtime generation. At runtime it is replaced by a random value
	/// taken from the game config range.
	/// </summary>
	[SerializeField]
	private int debugMaxRoomCount;
	/// <summary>
	/// Seconds of generator time allowed between yields. NeedToWaitForNextFrame compares the
	/// elapsed time against it.
	/// </summary>
	[SerializeField]
	private float maxFreezeDuration;
	[SerializeField]
	private float stepWait = -1f;
	/// <summary>
	/// When false, doors do not split sections and no blocker objects are created. Sections are
	/// still collected and merged.
	/// </summary>
	[SerializeField]
	private bool drawLightBlockers = true;
	[SerializeField]
    private bool stepByStepOuhBaby = false;
	#endregion Unity serialized fields


	#region Private fields
	/// <summary>
	/// Fetched from the singleton during generation. FreeMemory sets it back to null, which is why
	/// it is assigned only after the first FreeMemory call.
	/// </summary>
	private Dungeon dungeon;
	/// <summary>
	/// Rooms created in the slot replacement stage. After PropagateDepth they are sorted by
	/// ascending Depth.
	/// </summary>
	private List<Room> dungeonRooms;
	/// <summary>
	/// Set when the start slot's room is instantiated. A second assignment logs an error.
	/// </summary>
	private Room dungeonStartRoom = null;

	/// <summary>
	/// Real time at start, used only for the duration logged at the end.
	/// </summary>
	private float generationStartTime;

	/// <summary>
	/// Templates grouped by Template.Type. RegisterTemplates fills it, GetRandomTemplate reads it,
	/// and FreeMemory empties it.
	/// </summary>
	private Dictionary<StaticString, List<Template>> templatesByType;
	/// <summary>
	/// Keyed by the rounded world position of a door hot spot. Every room with a door there adds an
	/// entry, so two entries mean two rooms share that doorway and one entry is a door leading
	/// nowhere.
	/// </summary>
	private Dictionary<Vector3, List<DoorSpotData>> doorSpotsByPosition;
	/// <summary>
	/// Maps a rounded hot-spot position to the room and room-pack slots that have a door there.
	/// GetConnectedSlot picks the other slot at a position to step from one neighbour to the next.
	/// </summary>
	private Dictionary<Vector3, List<TemplateSlot>> templateSlotsByHotSpotPosition; // To check for inter template collision
	/// <summary>
	/// Key is the z of a room's north or south edge. Each Vector2 is an x interval on that line,
	/// with x as start and y as end.
	/// </summary>
	private Dictionary<float, List<Vector2>> lightBlockerSectionsH; // To build globaly lit blockers
	/// <summary>
	/// Key is the x of a room's east or west edge. Each Vector2 is a z interval on that line.
	/// </summary>
	private Dictionary<float, List<Vector2>> lightBlockerSectionsV; // To build globaly lit blockers

	/// <summary>
	/// Restarted at the beginning of each generation. GetGeneratorTime reads it.
	/// </summary>
	private Stopwatch stopWatch = null;
	/// <summary>
	/// Denominator of the progress ratio. The full runtime path calls UpdateProgress 26 times, so
	/// the final step reports 26/26 = 1.
	/// </summary>
	private float progressStepsCount = 26f;
	/// <summary>
	/// Generator time of the last yield chosen by NeedToWaitForNextFrame.
	/// </summary>
	private float previousFrameTime = 0;
	/// <summary>
	/// Reset before the A* scan and set by the OnLatePostScan handler. The coroutine polls it once
	/// per frame.
	/// </summary>
	private bool pathFindingScanComplete = false;
	private float currentProgressStep = 0f;

	/// <summary>
	/// Assigned by ShowLoadingScreen, or fetched lazily by UpdateProgress.
	/// </summary>
	private LoadingPanel loadingPanel = null;
	private TemplateManager templateManager = null;
	#endregion Private fields


	#region Public properties
	/// <summary>
	/// Always returns true, so every check of it takes the runtime branch.
	/// </summary>
	private bool IsGeneratingForRuntime
	{
		get { return true; }
	}

	public int RandomSeed
	{
		get { return randomSeed; }
	}

	/// <summary>
	/// RandomGenerator's seed as captured after static room events are placed, before static
	/// batching.
	/// </summary>
	public int PostGenerationSeed { get; private set; }
	#endregion Public properties


	#region MonoBehaviour
	private void Start()
	{
		// GetDoors, InstanciateProps and InstanciateRoom all use templateManager, so Start must
		// have run before generation begins.
		templateManager = SingletonManager.Get<TemplateManager>();
	}
	#endregion MonoBehaviour


	#region Public methods
	/// <summary>
	/// Undoes a previous generation. It clears the static flags set at the end of generation,
	/// destroys every child of the container, and resets the scale that the scaling stage set to
	/// ContainerScale.
	/// </summary>
	public void Clear()
	{
		Transform generationContainerTfm = IsGeneratingForRuntime
			? SingletonManager.Get<Dungeon>().StaticContainer
			: testGenerationContainerTfm;
		generationContainerTfm.gameObject.SetStaticRecursively(false);

		Transform[] children = generationContainerTfm.GetChildren();
		for (int i = 0; i < children.Length; ++i)
		{
			DestroyImmediate(children[i].gameObject);
		}
		generationContainerTfm.localScale = Vector3.one;
	}

	/// <summary>
	/// Stores the seed in the field that GenerateDungeonCoroutine seeds from and logs, then runs
	/// the whole generation as a nested coroutine.
	/// </summary>
	public IEnumerator GenerateDungeonUsingSeedCoroutine(int level, int randomSeed, StaticString shipName)
	{
		this.randomSeed = randomSeed;
		yield return GenerateDungeonCoroutine(level, shipName);
	}
	#endregion Public methods



	/// <summary>
	/// Register slot hotSpot pos by path
	/// </summary>
	/// <param name="slot"></param>
	private void AddDoors(TemplateSlot slot)
	{
		// Registers the slot at the rounded position of each of its doors. A position shared by
		// two slots lets GetConnectedSlot reach one from the other. Registering the same slot
		// twice adds it twice.
		ICollection<TemplateHotSpot> doors = GetDoors(slot);
		foreach (TemplateHotSpot doorSpot in doors)
		{
			Vector3 hotSpotPos = GetHotSpotPosition(slot, doorSpot);

			List<TemplateSlot> slots;
			if (!templateSlotsByHotSpotPosition.TryGetValue(hotSpotPos, out slots))
			{
				slots = new List<TemplateSlot>();
				templateSlotsByHotSpotPosition.Add(hotSpotPos, slots);
			}
			slots.Add(slot);
		}
	}

	/// <summary>
	/// Appends this slot's recursive tags after the existing tags of every TemplateSlot in the new
	/// map, so the constraints carry down through nested expansions. Duplicate tags are kept.
	/// </summary>
	private void ApplyRecursiveTags(TemplateSlot slot, GameObject map)
	{
		if (slot.RecursiveMandatoryTags.Length > 0 || slot.RecursiveForbiddenTags.Length > 0)
		{
			TemplateSlot[] subSlots = map.GetComponentsInChildren<TemplateSlot>();
			foreach (TemplateSlot subSlot in subSlots)
			{
				if (slot.RecursiveMandatoryTags.Length > 0)
				{
					List<TemplateTag> recursiveMandatoryTagsList = new List<TemplateTag>(subSlot.RecursiveMandatoryTags);
					recursiveMandatoryTagsList.AddRange(slot.RecursiveMandatoryTags);
					subSlot.RecursiveMandatoryTags = recursiveMandatoryTagsList.ToArray();
				}

				if (slot.RecursiveForbiddenTags.Length > 0)
				{
					List<TemplateTag> recursiveForbiddenTagsList = new List<TemplateTag>(subSlot.RecursiveForbiddenTags);
					recursiveForbiddenTagsList.AddRange(slot.RecursiveForbiddenTags);
					subSlot.RecursiveForbiddenTags = recursiveForbiddenTagsList.ToArray();
				}
			}
		}
	}

	/// <summary>
	/// The stages must run in this order. Templates are registered before any slot expands. Door
	/// spots and wall sections are gathered while rooms are instantiated, then linking and door
	/// placement read them. Sections are merged before doors split them, and rooms are initialized
	/// before their bounds size the pathfinding grid. Most failures are logged and generation
	/// carries on.
	/// </summary>
	private IEnumerator GenerateDungeonCoroutine(int level, StaticString shipName)
	{
		Diagnostics.Log("Starting dungeon generation for level {0}, ship {1}, using {2} seed", level, shipName, randomSeed);
		this.generationStartTime = Time.realtimeSinceStartup;

		this.stopWatch = Stopwatch.StartNew();
		this.previousFrameTime = GetGeneratorTime();
		this.currentProgressStep = 0f;
		UpdateProgress("Setting up generator");
		// Every random pick that follows draws from RandomGenerator: templates, rooms, spawn
		// order, loot and events. The same seed therefore only gives the same dungeon on each peer
		// if the order of calls stays the same.
		RandomGenerator.SetSeed(this.randomSeed);
		RandomGenerator.WarnOnSeedAlteration = true; // Used to check whenever generation is desynchronized between client/server



		// (RUNTIME ONLY) Setting up layout specific parameters
		Tileset curTileset = Tileset.Sewer; //Default value
		GameConfig gameCfg = null;
		if (IsGeneratingForRuntime)
		{
			gameCfg = GameConfig.GetGameConfig();
			GameConfig.ResetRandomTileset();
			curTileset = gameCfg.GetTileset();
		}

		// Unloads main GUI
		if (IsGeneratingForRuntime)
		{
			// Must finish before UpdateProgress can show a ratio, since progress is drawn only
			// once the panel is loaded and visible.
			yield return ShowLoadingScreen();
		}

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}

		// Free memory
		UpdateProgress("Garbage collection");
		// Drops the templates, rooms and dungeon reference left by the previous run before new
		// ones are built.
		yield return FreeMemory();


		// Dungeon root transform
		Transform generationContainerTfm = IsGeneratingForRuntime
			? SingletonManager.Get<Dungeon>().StaticContainer
			: testGenerationContainerTfm;

		// Reset start room registry
		dungeonStartRoom = null;

		Vector3 tileSize;
		if (IsGeneratingForRuntime)
		{
			dungeon = SingletonManager.Get<Dungeon>();

			tileSize = dungeon.GetTileSize();

			// Clone recursive mandatory tags to prevent hardcoded tags saving
			List<TemplateTag> recursiveMandatoryTagsList = new List<TemplateTag>();

			// Keeps only the tags outside the Level, Tileset and Ship categories, so the per-run
			// tags added next replace the earlier ones instead of stacking up.
			for (int i = 0; i < recursiveMandatoryTags.Length; ++i)
			{
				TemplateTag tag = recursiveMandatoryTags[i];
				if (tag.Category != TemplateTagCategory.Level
				&&  tag.Category != TemplateTagCategory.Tileset
				&&  tag.Category != TemplateTagCategory.Ship)
				{
					recursiveMandatoryTagsList.Add(tag);
				}
			}

			Diagnostics.Log("Generating dungeon for level {0}", level);
			// For example, level 3 adds a Level tag with the value "Level3". The Ship tag is added
			// only on level 1.
			recursiveMandatoryTagsList.Add(new TemplateTag(TemplateTagCategory.Level, "Level" + level));

			Diagnostics.Log("Generating dungeon for tileset {0}", curTileset);
			recursiveMandatoryTagsList.Add(new TemplateTag(TemplateTagCategory.Tileset, curTileset.ToString()));

			if (level == 1)
			{
				Diagnostics.Log("Generating dungeon for {0} ship", shipName);
				recursiveMandatoryTagsList.Add(new TemplateTag(TemplateTagCategory.Ship, shipName));
			}

			recursiveMandatoryTags = recursiveMandatoryTagsList.ToArray();
		}
		else
		{
			tileSize = 32f * Vector3.one;
		}


		// Runs after the dungeon singleton is fetched and empties its container, which is where
		// the new dungeon will be built.
		Clear();

		this.templatesByType = new Dictionary<StaticString, List<Template>>();

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Building templates database (Dungeons)");
		// Registration order sets the order within each type list, and that order affects which
		// template a given seed picks.
		yield return RegisterTemplates("DungeonGeneratorContent/Dungeons");

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Building templates database (RoomPacks)");
		yield return RegisterTemplates("DungeonGeneratorContent/RoomPacks");

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Building templates database (Props)");
		yield return RegisterTemplates("DungeonGeneratorContent/Props");

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Building templates database (Props_" + curTileset + ")");
		yield return RegisterTemplates("DungeonGeneratorContent/Props_" + curTileset);

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Building templates database (Rooms_" + curTileset + ")");
		yield return RegisterTemplates("DungeonGeneratorContent/Rooms_" + curTileset);


		// Search start slot
		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Search start slot");
		// The hot-spot registry starts empty for each run. AddDoors fills it as room packs expand.
		templateSlotsByHotSpotPosition = new Dictionary<Vector3, List<TemplateSlot>>();
		GameObject dungeonSlotGO = Instantiate(this.slotPfb, generationContainerTfm.position, generationContainerTfm.rotation) as GameObject;
		dungeonSlotGO.transform.parent = generationContainerTfm;
		dungeonSlotGO.transform.localScale = Vector3.one;
		TemplateSlot initialSlot = dungeonSlotGO.GetComponent<TemplateSlot>();
		initialSlot.Type = this.initSlotType;
		initialSlot.MandatoryTags = this.mandatoryTags;
		initialSlot.ForbiddenTags = this.forbiddenTags;
		initialSlot.RecursiveMandatoryTags = this.recursiveMandatoryTags;
		initialSlot.RecursiveForbiddenTags = this.recursiveForbiddenTags;

		// Instanciate starter
		GameObject initMap = null;
		// Expands the initial slot into a room pack and registers its room and pack sub slots. On
		// failure initMap stays null and only an error is logged.
		yield return InstanciateRoomPack(initialSlot, (GameObject result) => { initMap = result; });
		if (null == initMap)
		{
			Diagnostics.LogError("No template found for: {0}", initialSlot);
		}
		// The map was parented to the slot's parent, not to the slot, so destroying the slot
		// leaves the map in place.
		DestroyImmediate(initialSlot.gameObject);

		TemplateSlot startSlot = null;
		// Descends through start slots, expanding packs, until it reaches a start slot that is a
		// room.
		yield return GetStartSlot(initMap, (TemplateSlot result) => { startSlot = result; });
		if (null == startSlot)
		{
			Diagnostics.LogError("No start slot found!");
		}

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Apply room count constraint");
		int choosenRoomSetCount = debugMaxRoomCount;
		if (IsGeneratingForRuntime)
		{
			choosenRoomSetCount = (int)RandomGenerator.RangeInt((int)gameCfg.DungeonRoomCountMin.GetValue(),
															    (int)gameCfg.DungeonRoomCountMax.GetValue() + 1);
		}

		// chosen holds the selected room slots, eligible is the frontier, and excluded holds
		// neighbours that failed the probability check, kept so they are never evaluated again.
		List<TemplateSlot> choosenRoomSlots = new List<TemplateSlot>();
		List<TemplateSlot> eligibleRooms = new List<TemplateSlot>();
		List<TemplateSlot> excludedRooms = new List<TemplateSlot>();

		List<TemplateSlot> adjacentRooms = null;
		if (null != startSlot)
		{
			choosenRoomSlots.Add(startSlot);
			adjacentRooms = null;
			// Finding neighbours may expand intermediate room packs, which adds new slots to the
			// hot-spot registry.
			yield return GetAdjacentRooms(startSlot, (List<TemplateSlot> result) => { adjacentRooms = result; });
			eligibleRooms.AddRange(adjacentRooms);
		}
		// Grows a random connected set. With a target of 3: start S is chosen and its neighbours A
		// and B become eligible; A is pulled at random and its new neighbours join the frontier;
		// one more pull reaches 3. If the frontier runs empty first, an error is logged and fewer
		// rooms are used.
		while (choosenRoomSlots.Count < choosenRoomSetCount)
		{
			if (eligibleRooms.Count < 1)
			{
				Diagnostics.LogError("No more elligible rooms! :(");
				break;
			}
			// Takes a random slot out of the frontier, so each slot can be chosen only once.
			TemplateSlot choosenRoomSlot = eligibleRooms.PullRandom();
			choosenRoomSlots.Add(choosenRoomSlot);
			adjacentRooms = null;
			yield return GetAdjacentRooms(choosenRoomSlot, (List<TemplateSlot> result) => { adjacentRooms = result; });
			foreach (TemplateSlot adjRoom in adjacentRooms)
			{
				// A room reachable through several doors is skipped once it has been seen in any
				// of the three lists.
				if (choosenRoomSlots.Contains(adjRoom)
				||  eligibleRooms.Contains(adjRoom)
				||  excludedRooms.Contains(adjRoom))
				{
					continue;
				}

				if (adjRoom.HasPassedProbabilityCheck)
				{
					eligibleRooms.Add(adjRoom);
				}
				else
				{
					excludedRooms.Add(adjRoom);
				}
			}
		}

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Removing not choosen rooms");
		// Includes inactive slots. Only room and room-pack slots that were not chosen are
		// destroyed, so prop and other slots survive for later stages.
		TemplateSlot[] initMapSlots = initMap.GetComponentsInChildren<TemplateSlot>(true);
		foreach (TemplateSlot slotToRemove in initMapSlots)
		{
			if (!slotToRemove.IsRoomOrRoomPack())
			{
				continue;
			}

			if (choosenRoomSlots.Contains(slotToRemove))
			{
				continue;
			}

			DestroyImmediate(slotToRemove.gameObject);
		}


		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Replacing slots by rooms");
		dungeonRooms = new List<Room>();
		doorSpotsByPosition = new Dictionary<Vector3, List<DoorSpotData>>();
		lightBlockerSectionsH = new Dictionary<float, List<Vector2>>();
		lightBlockerSectionsV = new Dictionary<float, List<Vector2>>();
		// Slots are pulled in random order, which also sets the order of rooms in dungeonRooms
		// before sorting.
		while (choosenRoomSlots.Count > 0)
		{
			TemplateSlot slot = choosenRoomSlots.PullRandom();
			// Compared before the slot is destroyed, since destroying it ends the identity check.
			bool isStartSlot = slot == startSlot;

			Room room = null;
			yield return InstanciateRoom(slot, result => { room = result; });
			// The slot is destroyed whether or not a room replaced it.
			DestroyImmediate(slot.gameObject);

			if (null == room)
			{
				Diagnostics.LogError("No room could be found to replace slot!");
				// Something really wrong just happened
				continue;
			}

			dungeonRooms.Add(room);
			if (isStartSlot)
			{
				if (dungeonStartRoom != null)
				{
					Diagnostics.LogError("Several start room detected!");
				}

				room.gameObject.name += "[StartRoom]";
				room.IsStartRoom = true;
				room.Depth = 0;
				dungeonStartRoom = room;
			}
		} // A room slot


		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}

		if (dungeonStartRoom == null)
		{
			Diagnostics.LogError("No start room found!");
		}
		else
		{
			UpdateProgress("Link rooms");
			// Each shared door position links its first two rooms in both directions. A position
			// listed by only one room is skipped.
			foreach (Vector3 doorSpotPos in doorSpotsByPosition.Keys)
			{
				List<DoorSpotData> doorSpotDatas = doorSpotsByPosition[doorSpotPos];

				if (1 == doorSpotDatas.Count)
				{ // Door leading nowhere
					continue;
				}

				Room room1 = doorSpotDatas[0].Room;
				Room room2 = doorSpotDatas[1].Room;

				if (null == room1.AdjacentRooms)
				{
					room1.AdjacentRooms = new List<Room>();
				}
				room1.AdjacentRooms.Add(room2);

				if (null == room2.AdjacentRooms)
				{
					room2.AdjacentRooms = new List<Room>();
				}
				room2.AdjacentRooms.Add(room1);
			}



			if (NeedToWaitForNextFrame())
			{
				yield return null;
			}
			UpdateProgress("Check holes");
			if (IsGeneratingForRuntime)
			{
				dungeon.RoomCount = dungeonRooms.Count;
			}

			// Depth spreads out from the start room, which has depth 0.
			dungeonStartRoom.PropagateDepth(IsGeneratingForRuntime);

			// Apply depth order to dungeonRooms
			dungeonRooms.Sort((Room x, Room y) => { return x.Depth - y.Depth; });

			Diagnostics.Log("dungeonRooms count={0}", dungeonRooms.Count);

			// Check for holes
			foreach (Room dungeonRoom in dungeonRooms)
			{
				if (dungeonRoom.Depth < 0)
				{
					Diagnostics.LogError("Hole detected! ({0} depth={1})", dungeonRoom.GetScenePath(), dungeonRoom.Depth);
				}
				else
				{ // the rest is sorted
					break;
				}
			}

			if (NeedToWaitForNextFrame())
			{
				yield return null;
			}
			UpdateProgress("Merge light blockers");
			// Merged lists of overlapping or touching sections along each wall line. Doors split
			// these next.
			Dictionary<float, List<Vector2>> mergedLightBlockerSectionsH = GetMergedLightBlockers(lightBlockerSectionsH);
			Dictionary<float, List<Vector2>> mergedLightBlockerSectionsV = GetMergedLightBlockers(lightBlockerSectionsV);

			if (NeedToWaitForNextFrame())
			{
				yield return null;
			}
			UpdateProgress("Place doors");
			foreach (Vector3 doorSpotPos in doorSpotsByPosition.Keys)
			{
				List<DoorSpotData> doorSpotDatas = doorSpotsByPosition[doorSpotPos];

				if (1 == doorSpotDatas.Count)
				{ // Door leading nowhere
					continue;
				}

				Room room1 = doorSpotDatas[0].Room;
				Room room2 = doorSpotDatas[1].Room;
				// Vector from room1's centre to room2's centre. When the x offset dominates, the
				// rooms sit side by side along x, the door lies on a wall of constant x, and it is
				// turned 90 degrees around y, or -90 if room2 lies toward -x.
				Vector3 doorDir = room2.transform.position - room1.transform.position;

				bool isVerticalDoor = Mathf.Abs(doorDir.x) > Mathf.Abs(doorDir.z);
				Vector3 doorEulerAngles;
				Vector3 doorOpeningDir;
				if (isVerticalDoor)
				{
					doorEulerAngles = Mathf.Sign(doorDir.x) * 90f * Vector3.up;
					doorOpeningDir = Vector3.forward;
				}
				else
				{
					doorOpeningDir = Vector3.right;
					doorEulerAngles = Vector3.zero;
				}

				// The door step and the door slot both get the recursive tags of both neighbouring
				// rooms combined.
				List<TemplateTag> doorSlotRecursiveMandatoryTags = new List<TemplateTag>();
				doorSlotRecursiveMandatoryTags.AddRange(doorSpotDatas[0].RecursiveMandatoryTags);
				doorSlotRecursiveMandatoryTags.AddRange(doorSpotDatas[1].RecursiveMandatoryTags);
				List<TemplateTag> doorSlotRecursiveForbiddenTags = new List<TemplateTag>();
				doorSlotRecursiveForbiddenTags.AddRange(doorSpotDatas[0].RecursiveForbiddenTags);
				doorSlotRecursiveForbiddenTags.AddRange(doorSpotDatas[1].RecursiveForbiddenTags);

				// Step
				GameObject doorStepSlotGO = Instantiate(this.slotPfb, doorSpotPos, Quaternion.Euler(doorEulerAngles)) as GameObject;
				// Parented to room1 so that InstanciateTemplate, which parents to the slot's
				// parent, places the content under room1. The step is then moved to the generation
				// container.
				doorStepSlotGO.transform.parent = room1.transform;
				TemplateSlot doorStepSlot = doorStepSlotGO.GetComponent<TemplateSlot>();
				doorStepSlot.Type = "DoorStep";
				doorStepSlot.RecursiveMandatoryTags = doorSlotRecursiveMandatoryTags.ToArray();
				doorStepSlot.RecursiveForbiddenTags = doorSlotRecursiveForbiddenTags.ToArray();

				GameObject doorStepGO = null;
				// InstanciateProps also expands any slots nested inside the chosen door step
				// template.
				yield return InstanciateProps(doorStepSlot, (GameObject result) => { doorStepGO = result; });
				DestroyImmediate(doorStepSlot.gameObject);
				doorStepGO.transform.parent = generationContainerTfm;
				DoorStep doorStep = doorStepGO.GetComponent<DoorStep>();

				// Door

				GameObject doorSlotGO = Instantiate(this.slotPfb, doorSpotPos, Quaternion.Euler(doorEulerAngles)) as GameObject;
				doorSlotGO.transform.parent = room1.transform;
				TemplateSlot doorSlot = doorSlotGO.GetComponent<TemplateSlot>();
				doorSlot.Type = "Door";
				doorSlot.RecursiveMandatoryTags = doorSlotRecursiveMandatoryTags.ToArray();
				doorSlot.RecursiveForbiddenTags = doorSlotRecursiveForbiddenTags.ToArray();

				GameObject doorGO = null;
				yield return InstanciateProps(doorSlot, (GameObject result) => { doorGO = result; });
				DestroyImmediate(doorSlot.gameObject);
				// The door is registered as a dynamic element for scaling rather than being left
				// inside the static container.
				AddDynamicElementForScaling(doorGO.transform);

				Door door = doorGO.GetComponent<Door>();
				if (IsGeneratingForRuntime)
				{
					door.Init(room1, room2, doorOpeningDir, doorStep);
				}

				// DoorPlugs
				DoorPlug[] doorPlugs = room1.GetComponentsInChildren<DoorPlug>();
				foreach (DoorPlug doorPlug in doorPlugs)
				{
					if (doorPlug.DoorTag == doorSpotDatas[0].DoorTag)
					{
						DestroyImmediate(doorPlug.gameObject);
						break;
					}
				}

				doorPlugs = room2.GetComponentsInChildren<DoorPlug>();
				foreach (DoorPlug doorPlug in doorPlugs)
				{
					if (doorPlug.DoorTag == doorSpotDatas[1].DoorTag)
					{
						DestroyImmediate(doorPlug.gameObject);
						break;
					}
				}

				// Splitting light blockers
				if (drawLightBlockers)
				{
					// A vertical door cuts the sections on the line whose key is the door's x. A
					// horizontal door cuts the line whose key is the door's z.
					List<Vector2> lightBlockerSections = isVerticalDoor
						? mergedLightBlockerSectionsV[doorSpotPos.x]
						: mergedLightBlockerSectionsH[doorSpotPos.z];

					// One tile wide and centred on the door. With a door at z=48 and tile size 32,
					// the span is (32, 64).
					Vector2 doorSection = isVerticalDoor
						? new Vector2(doorSpotPos.z - tileSize.z / 2f, doorSpotPos.z + tileSize.z / 2f)
						: new Vector2(doorSpotPos.x - tileSize.x / 2f, doorSpotPos.x + tileSize.x / 2f);

					for (int sectionIndex = 0; sectionIndex < lightBlockerSections.Count; ++sectionIndex)
					{
						// For a section (0,128) and a door (32,64), the section becomes (0,32) and
						// (64,128) is appended. The loop then breaks, so the appended piece is not
						// examined again.
						if (doorSection.x >= lightBlockerSections[sectionIndex].x
						&&  doorSection.x <= lightBlockerSections[sectionIndex].y)
						{ // doorSection start is in light blocker section

							if (doorSection.y <= lightBlockerSections[sectionIndex].y)
							{
								// We need to add a section after the door
								lightBlockerSections.Add(new Vector2(doorSection.y, lightBlockerSections[sectionIndex].y));
							}

							// We need to split current light blocker section before the door
							lightBlockerSections[sectionIndex] = new Vector2(lightBlockerSections[sectionIndex].x, doorSection.x);

							break;
						}
						else if (doorSection.y >= lightBlockerSections[sectionIndex].x
							 &&  doorSection.y <= lightBlockerSections[sectionIndex].y)
						{ // doorSection end is in light blocker section
							// We need to cut start of current light blocker
							lightBlockerSections[sectionIndex] = new Vector2(doorSection.x, lightBlockerSections[sectionIndex].y);
							break;
						}
					}
				}
			} // A door


			if (NeedToWaitForNextFrame())
			{
				yield return null;
			}
			UpdateProgress("Draw light blockers");
			if (drawLightBlockers)
			{
				foreach (var kvp in mergedLightBlockerSectionsH)
				{
					foreach (Vector2 section in kvp.Value)
					{
						// Centred on the section midpoint on the line z = key. Adding (length -
						// scale.x) to x sets the x scale to the length: a section (0,32) on a
						// prefab with x scale 1 adds 31, giving 32.
						GameObject lightBlockerGO = Instantiate(lightBlockerPfb, new Vector3((section.x + section.y) / 2f, 0f, kvp.Key), Quaternion.Euler(180f * Vector3.up)) as GameObject;
						lightBlockerGO.transform.parent = generationContainerTfm;
						lightBlockerGO.transform.localScale += ((section.y - section.x) - lightBlockerGO.transform.localScale.x) * Vector3.right;
						lightBlockerGO.name += "_H_" + kvp.Key + "_" + section.x + "_" + section.y;
					}
				}
				foreach (var kvp in mergedLightBlockerSectionsV)
				{
					foreach (Vector2 section in kvp.Value)
					{
						// Rotated 90 degrees around y so the stretched x axis runs along z.
						GameObject lightBlockerGO = Instantiate(lightBlockerPfb, new Vector3(kvp.Key, 0f, (section.x + section.y) / 2f), Quaternion.Euler(90f * Vector3.up)) as GameObject;
						lightBlockerGO.transform.parent = generationContainerTfm;
						lightBlockerGO.transform.localScale += ((section.y - section.x) - lightBlockerGO.transform.localScale.x) * Vector3.right;
						lightBlockerGO.name += "_V_" + kvp.Key + "_" + section.x + "_" + section.y;
					}
				}
			}
		}

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Replace remaining template slots");
		// Every slot still under the container is expanded in random order. InstanciateProps
		// recurses into nested slots, and each top-level slot is destroyed after its content is
		// placed.
		List<TemplateSlot> subSlots = new List<TemplateSlot>(generationContainerTfm.GetComponentsInChildren<TemplateSlot>());
		while (subSlots.Count > 0)
		{
			TemplateSlot subSlot = subSlots.PullRandom();
			yield return InstanciateProps(subSlot);
			DestroyImmediate(subSlot.gameObject);
		}


		if (!IsGeneratingForRuntime)
		{
			Diagnostics.Log("Dungeon generated in {0} seconds (seed={1}/{2})", Time.realtimeSinceStartup - generationStartTime, randomSeed, RandomGenerator.Seed);
			yield break; // Exit point for #GTO2DD
		}

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		// After this point, positions are in scaled world space, which is why room sizes are
		// multiplied by ContainerScale when computing the bounds below.
		UpdateProgress("Scale dungeon");
		// Apply scaling to the entire dungeon, except walls.
		generationContainerTfm.localScale = dungeon.ContainerScale;

		// Divides each light's world y and local y scale by the container's y scale. With
		// ContainerScale.y of 2, a light at y 6 moves to 3 and a local y scale of 1 becomes 0.5.
		RoomLight[] roomLights = generationContainerTfm.GetComponentsInChildren<RoomLight>();
		foreach (RoomLight roomLight in roomLights)
		{
			roomLight.transform.position = new Vector3(roomLight.transform.position.x,
													   roomLight.transform.position.y / dungeon.ContainerScale.y,
													   roomLight.transform.position.z);
			roomLight.transform.localScale = new Vector3(roomLight.transform.localScale.x,
														 roomLight.transform.localScale.y / dungeon.ContainerScale.y,
														 roomLight.transform.localScale.z);
		}

		dungeon.AssertElementsAreScaled();



		Transform[] templateDBChildren = templateDBContainerTfm.GetChildren();
		for (int templateDBChildIndex = 0; templateDBChildIndex < templateDBChildren.Length; ++templateDBChildIndex)
		{ // Instanciations done, we don't need template database anymore
			DestroyImmediate(templateDBChildren[templateDBChildIndex].gameObject);
		}

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Initialize rooms");
		// The firstBounds flag starts the union from the first room instead of a default zero-size
		// box at the origin, which would pull the bounds toward the origin.
		Bounds dungeonBounds = new Bounds();
		bool firstBounds = true;
		foreach (Room dungeonRoom in dungeonRooms)
		{ // Compute dungeon bounds
			// Init runs before the room's size is read for the bounds.
			dungeonRoom.Init();
			Bounds roomBounds = new Bounds(dungeonRoom.transform.position, dungeonRoom.Size.MultiplyBy(dungeon.ContainerScale));
			if (firstBounds)
			{
				dungeonBounds = roomBounds;
				firstBounds = false;
			}
			else
			{
				dungeonBounds.Encapsulate(roomBounds);
			}
		}


		// Pathfinding
		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Compute pathfinding");
		// Waits one frame before the grid graph is resized.
		yield return Cyrotor.Coroutine.WaitForNumberOfFrames(1u);

		AstarData data = AstarPath.active.astarData;
		GridGraph gg = data.gridGraph;
		// Node counts round up to cover the bounds. A 300-unit width with nodeSize 4 and
		// aspectRatio 1 gives 75 nodes, while 302 gives 76.
		float nodeWidth = gg.nodeSize * gg.aspectRatio;
		float nodeHeight = gg.nodeSize;
		gg.width = (int)Mathf.Ceil(dungeonBounds.size.x / nodeWidth);
		gg.depth = (int)Mathf.Ceil(dungeonBounds.size.z / nodeHeight);
		gg.center = new Vector3(dungeonBounds.center.x, gg.center.y, dungeonBounds.center.z);

		
		// Checks that the grid centre, with container scale removed, lies on a multiple of 8. A
		// centre of 100 divided by 8 is 12.5, which rounds to 13, giving 104 and a delta of 4, so
		// an error is logged.
		float unscaledCenterX = gg.center.x / dungeon.ContainerScale.x;
		float unscaledCenterX8Multiple = Extensions.RoundHalfAwayFromZero(unscaledCenterX / 8f) * 8f;
		float xDelta = Mathf.Abs(unscaledCenterX - unscaledCenterX8Multiple);

		float unscaledCenterZ = gg.center.z / dungeon.ContainerScale.z;
		float unscaledCenterZ8Multiple = Extensions.RoundHalfAwayFromZero(unscaledCenterZ / 8f) * 8f;
		float zDelta = Mathf.Abs(unscaledCenterZ - unscaledCenterZ8Multiple);

		if(xDelta >= 0.001f || zDelta >= 0.001f)
		{
			Diagnostics.LogError("Pathfinding grid not correctly centered :(");
		}

		gg.UpdateSizeFromWidthDepth();
		this.pathFindingScanComplete = false;
		// Subscribed before Scan so the completion callback cannot be missed. The handler
		// unsubscribes itself.
		AstarPath.OnLatePostScan += GenerateDungeonPostPathfindingScan;
		AstarPath.active.Scan();

		while (!pathFindingScanComplete)
		{
			yield return null;
		}


		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Initialize rooms");
		// Every room starts hidden with all its lights off. The start room is then opened and
		// powered.
		foreach (Room dungeonRoom in dungeonRooms)
		{
			dungeonRoom.AssertIsLoaded();
			dungeonRoom.Hide();
			dungeonRoom.TurnCleanLights(false);
			dungeonRoom.TurnDirtyLights(false);
			dungeonRoom.TurnLowLights(false);
		}


		dungeon.StartRoom = dungeonStartRoom;
		// open doors for player to pass when arriving on this level
		dungeonStartRoom.Open(null, true);
		dungeonStartRoom.InitAgents();
		dungeonStartRoom.PowerByLocalPlayer(playPowerVFX: false);

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Compute rooms dust loot");
		// Rooms dust loot
		int remainingDust = GenericUtilities.RoundHalfAwayFromZeroToInt(RandomGenerator.RangeFloat(gameCfg.DungeonRoomDustLootMin.GetValue(), gameCfg.DungeonRoomDustLootMax.GetValue()));

		// Prepare scoring data
		Dictionary<Room, float> dustLootRoomsWeights = new Dictionary<Room, float>();
		int dungeonRoomsCount = dungeonRooms.Count;
		for (int roomIndex = 0; roomIndex < dungeonRoomsCount; ++roomIndex)
		{
			Room dustLootRoom = dungeonRooms[roomIndex];
			dustLootRoomsWeights.Add(dustLootRoom, gameCfg.RoomDustLootProbWeight.GetValue(dustLootRoom));
		}

		// Spread remaining loot aroud
		while (remainingDust > 0 && dustLootRoomsWeights.Count > 0)
		{
			Room dustLootRoom = dustLootRoomsWeights.GetWeightedRandom();

			if(dustLootRoom == null)
			{
				break;
			}

			dustLootRoomsWeights.Remove(dustLootRoom);

			dustLootRoom.SetDustLootAmount(remainingDust);
			remainingDust -= dustLootRoom.DustLootAmount;
		}

		if (remainingDust > 0)
		{
			Diagnostics.LogError("{0} dungeon dust loot remaining!", remainingDust);
		}

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Compute static room events");
		// Shared across all event configs. A room that receives an event is removed, so no room
		// gets a second event.
		List<Room> staticEventRooms = new List<Room>(this.dungeonRooms);
		Dictionary<Room, float> staticEventRoomsWeights = new Dictionary<Room, float>();
		// Weights are rebuilt for each config. Rooms without a MajorModuleSlot are left out when
		// the config needs one.
		foreach (StaticRoomEventConfig eventCfg in gameCfg.StaticRoomEventConfigs)
		{
			staticEventRoomsWeights.Clear();
			int availableRoomCount = staticEventRooms.Count;
			for (int roomIndex = 0; roomIndex < availableRoomCount; ++roomIndex)
			{
				Room staticEventRoom = staticEventRooms[roomIndex];

				if (eventCfg.NeedMajorModuleSlot && staticEventRoom.MajorModuleSlot == null)
				{ // Not major module slot for this
					continue;
				}

				staticEventRoomsWeights.Add(staticEventRoom, eventCfg.ProbWeight.GetValue(staticEventRoom));
			}

			RoomEvent roomEvent = eventCfg.Name.ToEnum<RoomEvent>();
			// The count is rounded half away from zero. A draw of 2.5, for example, places 3
			// events.
			int remainingEventCount = GenericUtilities.RoundHalfAwayFromZeroToInt(RandomGenerator.RangeFloat(eventCfg.CountMin.GetValue(), eventCfg.CountMax.GetValue()));
			while (remainingEventCount > 0 && staticEventRooms.Count > 0 && staticEventRoomsWeights.Count > 0)
			{
				Room staticEventRoom = staticEventRoomsWeights.GetWeightedRandom();
				if (staticEventRoom == null)
				{
					Diagnostics.LogError("No room elligible for {0} static room event!", roomEvent);
					break;
				}

				// A room that already has an event stops this config's placement instead of being
				// replaced.
				if (staticEventRoom.StaticRoomEvent != RoomEvent.None)
				{
					Diagnostics.LogError("{0} already marked with {1} event!", staticEventRoom.name, staticEventRoom.StaticRoomEvent);
					break;
				}

				staticEventRoom.StaticRoomEvent = roomEvent;
				staticEventRoom.ForbidDungeonEvent = eventCfg.ForbidDungeonEvent;
				staticEventRooms.Remove(staticEventRoom);
				staticEventRoomsWeights.Remove(staticEventRoom);
				--remainingEventCount;
			}

			if (remainingEventCount > 0)
			{
				Diagnostics.LogError("{0} {1} static room event remaining!", remainingEventCount, roomEvent);
			}
		}

		// Let's save this here so if something below throws an exception we don't
		// overwrite the seed used for the next generation.
		PostGenerationSeed = RandomGenerator.Seed;

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Static batching");
		generationContainerTfm.gameObject.SetStaticRecursively(true);

		// Copies the settings of the two components from the loaded prefab onto new components on
		// the dungeon and the container, then runs their conversion and packing immediately.
		if (GameManager.Preferences.GameGraphicSettings.HxLightTotallyDeactivated == false)
		{ // activate postfx lights and meshpacker prefab
			GameObject postGenerationDungeonPrefab = Resources.Load("HxLight/PostGenerationDungeon") as GameObject;
			if (postGenerationDungeonPrefab != null)
			{
				LightToLightManagerAdder lightToLightManagerAdder = postGenerationDungeonPrefab.GetComponent<LightToLightManagerAdder>();
				LightToLightManagerAdder newLightToLightManagerAdder = dungeon.gameObject.AddComponent<LightToLightManagerAdder>();
				newLightToLightManagerAdder.LoadFrom(lightToLightManagerAdder);
				newLightToLightManagerAdder.ConvertAllMaterialNow();

				HxDungeonMeshPacker dungeonMeshPacker = postGenerationDungeonPrefab.GetComponent<HxDungeonMeshPacker>();
				HxDungeonMeshPacker newDungeonMeshPacker = generationContainerTfm.gameObject.AddComponent<HxDungeonMeshPacker>();
				newDungeonMeshPacker.LoadFrom(dungeonMeshPacker);
				newDungeonMeshPacker.DoItNow();
			}
		}

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Garbage collection");
		// Clears the templates, rooms list and dungeon reference once they have been used. Only
		// loadingPanel and services are needed after this.
		yield return FreeMemory();

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}
		UpdateProgress("Dungeon generation complete!");
		Diagnostics.Log("Dungeon generated in {0} seconds (seed={1}/{2})", Time.realtimeSinceStartup - generationStartTime, randomSeed, RandomGenerator.Seed);

		if (SingletonManager.Get<GameNetworkManager>().IsMultiplayerSession())
		{
			loadingPanel.DisplayWaitingForOtherPlayersLabel();
		}
	}

	/// <summary>
	/// For each door of the slot, it resolves the first room slot reachable from that door,
	/// expanding packs along the way. The same room can appear more than once when several doors
	/// reach it; the caller filters duplicates.
	/// </summary>
	private IEnumerator GetAdjacentRooms(TemplateSlot slot, Action<List<TemplateSlot>> slotsSetter)
	{
		List<TemplateSlot> adjacentRooms = new List<TemplateSlot>();
		foreach (TemplateHotSpot hotSpot in GetDoors(slot))
		{
			Vector3 hotSpotPos = GetHotSpotPosition(slot, hotSpot);

			TemplateSlot adjacentRoom = null;
			yield return GetAdjacentRoom(slot, hotSpotPos, (TemplateSlot result) => { adjacentRoom = result; });
			if (null != adjacentRoom)
			{
				adjacentRooms.Add(adjacentRoom);
			}
		}

		slotsSetter(adjacentRooms);
	}

	/// <summary>
	/// When the connected slot is a pack, it is expanded, which swaps its registration for its sub
	/// slots. The pack slot is then destroyed and the same position is searched again, where a sub
	/// slot of the pack now sits. The search ends at a room or when nothing is found.
	/// </summary>
	private IEnumerator GetAdjacentRoom(TemplateSlot slot, Vector3 hotSpotPos, Action<TemplateSlot> slotSetter)
	{
		TemplateSlot connectedSlot = GetConnectedSlot(slot, hotSpotPos);
		if (null == connectedSlot)
		{ // Template does not have this hotSpot set, or no connected slot
			yield break;
		}

		if (connectedSlot.IsRoom())
		{ // We can stop at the first room we found
			slotSetter(connectedSlot);
			yield break;
		}

		GameObject map = null;
		yield return InstanciateRoomPack(connectedSlot, (GameObject result) => { map = result; });
		DestroyImmediate(connectedSlot.gameObject);
		if (null == map)
		{ // No map found for this slot
			yield break;
		}

		connectedSlot = null;
		yield return GetAdjacentRoom(slot, hotSpotPos, (TemplateSlot result) => { connectedSlot = result; });
		slotSetter(connectedSlot);
	}

	/// <summary>
	/// Returns the first slot registered at the position other than the caller, or null when the
	/// position is unknown or holds only the caller.
	/// </summary>
	private TemplateSlot GetConnectedSlot(TemplateSlot slot, Vector3 hotSpotPos)
	{
		List<TemplateSlot> templateSlots;
		if (!(templateSlotsByHotSpotPosition.TryGetValue(hotSpotPos, out templateSlots)))
		{
			return null;
		}

		foreach (TemplateSlot templateSlot in templateSlots)
		{
			if (slot == templateSlot)
			{ // Not ourselves
				continue;
			}

			return templateSlot;
		}

		return null;
	}

	/// <summary>
	/// A door is a hot spot of the slot's type whose AutoTag equals the value of one of the slot's
	/// Door-category mandatory tags. A slot without Door tags has no doors, and a tag that is
	/// repeated yields the hot spot twice.
	/// </summary>
	private ICollection<TemplateHotSpot> GetDoors(TemplateSlot slot)
	{
		TemplateTypeData ttd = templateManager.GetTemplateTypeData(slot.Type);

		List<TemplateHotSpot> doors = new List<TemplateHotSpot>(4);
		foreach (TemplateTag mandatoryTag in slot.MandatoryTags)
		{
			if (mandatoryTag.Category != TemplateTagCategory.Door)
			{ // Not a door
				continue;
			}

			foreach (TemplateHotSpot templateHotSpot in ttd.HotSpots)
			{
				if (mandatoryTag.Value == templateHotSpot.AutoTag)
				{
					doors.Add(templateHotSpot);
				}
				else
				{ // Not this door!
					continue;
				}
			}
		} // A mandatory tag

		return doors;
	}

	/// <summary>
	/// Adds the hot spot's relative position, scaled by the slot's world scale but not rotated, to
	/// the slot position. Each component is then rounded half away from zero so that both
	/// neighbours compute an identical key: (15.5, 0, -15.5) becomes (16, 0, -16).
	/// </summary>
	private Vector3 GetHotSpotPosition(TemplateSlot slot, TemplateHotSpot hotSpot)
	{
		Vector3 hotSpotPosRaw = slot.transform.position + Vector3.Scale(slot.transform.lossyScale, hotSpot.RelPosition);
		return new Vector3(
			GenericUtilities.RoundHalfAwayFromZero(hotSpotPosRaw.x),
			GenericUtilities.RoundHalfAwayFromZero(hotSpotPosRaw.y),
			GenericUtilities.RoundHalfAwayFromZero(hotSpotPosRaw.z)
		);
	}

	/// <summary>
	/// Returns null when the slot failed its probability check, its type has no registered
	/// templates, or no template passes all four tag filters. Otherwise it picks one uniformly from
	/// those that pass.
	/// </summary>
	private Template GetRandomTemplate(TemplateSlot slot)
	{
		if (!slot.HasPassedProbabilityCheck)
		{ // Fail probability check to be included in dungeon generation (m8, pls)
			return null;
		}

		// Retrieve eligible room templates
		List<Template> templateList;
		if (!(templatesByType.TryGetValue(slot.Type, out templateList)))
		{
			Diagnostics.LogError("Unable to find template of type \"{0}\"!", slot.Type);
			return null;
		}

		List<Template> eligibleTemplates = new List<Template>();
		foreach (Template template in templateList)
		{
			if (slot.MandatoryTags.Length > 0 && !TemplateTag.CheckTags(template.Tags, slot.MandatoryTags, false))
			{ // This template is not compatible
				continue;
			}

			if (slot.ForbiddenTags.Length > 0 && TemplateTag.CheckTags(template.Tags, slot.ForbiddenTags, true))
			{ // This template is not compatible either!
				continue;
			}

			if (slot.RecursiveMandatoryTags.Length > 0 && !TemplateTag.CheckTags(template.Tags, slot.RecursiveMandatoryTags, false))
			{
				continue;
			}

			if (slot.RecursiveForbiddenTags.Length > 0 && TemplateTag.CheckTags(template.Tags, slot.RecursiveForbiddenTags, true))
			{
				continue;
			}

			// We found a template which is not incompatible with this slot, y'all!
			eligibleTemplates.Add(template);
		}
		if (eligibleTemplates.Count < 1)
		{
			return null;
		}

		return eligibleTemplates.GetRandom();
	}

	/// <summary>
	/// Find first StartRoom, or more generally StartSlot, descending until a StartRoom is found
	/// </summary>
	/// <param name="map"></param>
	/// <param name="slotSetter"></param>
	/// <returns></returns>
	private IEnumerator GetStartSlot(GameObject map, Action<TemplateSlot> slotSetter)
	{
		List<TemplateSlot> startSlots = new List<TemplateSlot>();
		TemplateSlot[] mapSlots = map.GetComponentsInChildren<TemplateSlot>(true);
		foreach (TemplateSlot slot in mapSlots)
		{
			if (slot.IsStartRoomSlot())
			{
				startSlots.Add(slot);
			}
		}

		TemplateSlot startSlot;
		Template startTemplate;
		do
		{
			if (startSlots.Count == 0)
			{
				yield break;
			}
			startSlot = startSlots.GetRandom();

			if (startSlot.IsRoom())
			{
				slotSetter(startSlot);
				yield break;
			}

			startTemplate = GetRandomTemplate(startSlot);
		}
		while (null == startTemplate && startSlots.Remove(startSlot));

		GameObject startMap = null;
		yield return InstanciateRoomPack(startSlot, startTemplate, (GameObject result) => { startMap = result; });
		DestroyImmediate(startSlot.gameObject);
		startSlot = null;
		yield return GetStartSlot(startMap, (TemplateSlot result) => { startSlot = result; });

		slotSetter(startSlot);
	}

	/// <summary>
	/// Create a props instance at pos of slot
	/// </summary>
	/// <param name="slot"></param>
	/// <param name="propsSetter"></param>
	/// <returns></returns>
	private IEnumerator InstanciateProps(TemplateSlot slot, Action<GameObject> propsSetter = null)
	{
		GameObject props = null;
		yield return InstanciateTemplate(slot, (GameObject result) => { props = result; });
		if (null == props)
		{
			yield break;
		}


		TemplateTypeData templateTypeData = templateManager.GetTemplateTypeData(slot.Type);
		TemplateCategoryData templateCategoryData = templateManager.GetTemplateCategoryData(templateTypeData.Category);
		if (templateCategoryData.SpecificPfb != null)
		{
			GameObject templateParentGO = Instantiate(templateCategoryData.SpecificPfb, slot.transform.position, slot.transform.rotation) as GameObject;
			templateParentGO.transform.parent = slot.transform.parent;
			templateParentGO.name = props.name;
			props.transform.parent = templateParentGO.transform;
			props.name = "Template_Content";
			props = templateParentGO;
		}

		List<TemplateSlot> subSlots = new List<TemplateSlot>(props.GetComponentsInChildren<TemplateSlot>());
		while (subSlots.Count > 0)
		{
			TemplateSlot subSlot = subSlots.PullRandom();
			yield return InstanciateProps(subSlot);
			DestroyImmediate(subSlot.gameObject);
		}

		if (propsSetter != null)
		{
			propsSetter(props);
		}
	}

	/// <summary>
	/// Create a Room instance at pos of slot
	/// </summary>
	/// <param name="slot"></param>
	/// <returns></returns>
	private IEnumerator InstanciateRoom(TemplateSlot slot, Action<Room> roomSetter)
	{
		if (!slot.IsRoom())
		{
			Diagnostics.LogError("slot must be a slot for room.");
			yield break;
		}

		GameObject templateGO = null;
		yield return InstanciateTemplate(slot, (GameObject result) => { templateGO = result; });
		if (null == templateGO)
		{
			yield break;
		}


		TemplateTypeData templateTypeData = templateManager.GetTemplateTypeData(slot.Type);
		TemplateCategoryData templateCategoryData = templateManager.GetTemplateCategoryData(templateTypeData.Category);
		if (templateCategoryData.SpecificPfb == null)
		{
			Diagnostics.LogError("A room type must have a prefab.");
			yield break;
		}

		if (null == templateCategoryData.SpecificPfb.GetComponent<Room>())
		{
			Diagnostics.LogError("The prefab of a room must have a Room component.");
			yield break;
		}

		GameObject templateParentGO = Instantiate(templateCategoryData.SpecificPfb, slot.transform.position, slot.transform.rotation) as GameObject;
		templateParentGO.name = templateGO.name;
		templateGO.transform.parent = templateParentGO.transform;
		templateGO.name = "Template_Content";
		// The wrapper goes under the slot's parent, so the room survives when the caller destroys
		// the slot.
		templateParentGO.transform.parent = slot.transform.parent;

		Room room = templateParentGO.GetComponent<Room>();
		if (!IsGeneratingForRuntime)
		{
			room.Depth = -1;
		}

		room.GetComponent<UniqueID>().RequestUniqueID();

		ICollection<TemplateHotSpot> doors = GetDoors(slot);
		foreach (TemplateHotSpot doorSpot in doors)
		{
			Vector3 hotSpotPos = GetHotSpotPosition(slot, doorSpot);

			if (!doorSpotsByPosition.ContainsKey(hotSpotPos))
			{
				doorSpotsByPosition.Add(hotSpotPos, new List<DoorSpotData>());
			}
			// Each entry keeps the room, its door tag and the slot's recursive tags, which the
			// linking and door placement stages read later.
			doorSpotsByPosition[hotSpotPos].Add(new DoorSpotData(room, doorSpot.AutoTag, slot.RecursiveMandatoryTags, slot.RecursiveForbiddenTags));
		}


		// Room collider
		BoxCollider roomCollider = room.GetComponent<BoxCollider>();
		// The collider covers 90% of the footprint in x and z, divided by local scale. A size of
		// (32, 8, 32) at scale 1 gives (28.8, 8, 28.8), and the centre is raised by half the
		// height, 4.
		roomCollider.size = templateTypeData.Size
									.DivideBy(room.transform.localScale)
									.MultiplyBy(new Vector3(0.9f, 1f, 0.9f));
		roomCollider.center = (roomCollider.size.y / 2f) * Vector3.up;

		// Light blocker sections
		if (!lightBlockerSectionsV.ContainsKey(room.transform.position.x - templateTypeData.Size.x / 2f))
		{
			lightBlockerSectionsV.Add(room.transform.position.x - templateTypeData.Size.x / 2f, new List<Vector2>());
		}
		lightBlockerSectionsV[room.transform.position.x - templateTypeData.Size.x / 2f].Add(new Vector2(room.transform.position.z - templateTypeData.Size.z / 2f, room.transform.position.z + templateTypeData.Size.z / 2f));

		if (!lightBlockerSectionsV.ContainsKey(room.transform.position.x + templateTypeData.Size.x / 2f))
		{
			lightBlockerSectionsV.Add(room.transform.position.x + templateTypeData.Size.x / 2f, new List<Vector2>());
		}
		lightBlockerSectionsV[room.transform.position.x + templateTypeData.Size.x / 2f].Add(new Vector2(room.transform.position.z - templateTypeData.Size.z / 2f, room.transform.position.z + templateTypeData.Size.z / 2f));


		if (!lightBlockerSectionsH.ContainsKey(room.transform.position.z - templateTypeData.Size.z / 2f))
		{
			lightBlockerSectionsH.Add(room.transform.position.z - templateTypeData.Size.z / 2f, new List<Vector2>());
		}
		lightBlockerSectionsH[room.transform.position.z - templateTypeData.Size.z / 2f].Add(new Vector2(room.transform.position.x - templateTypeData.Size.x / 2f, room.transform.position.x + templateTypeData.Size.x / 2f));

		if (!lightBlockerSectionsH.ContainsKey(room.transform.position.z + templateTypeData.Size.z / 2f))
		{
			lightBlockerSectionsH.Add(room.transform.position.z + templateTypeData.Size.z / 2f, new List<Vector2>());
		}
		lightBlockerSectionsH[room.transform.position.z + templateTypeData.Size.z / 2f].Add(new Vector2(room.transform.position.x - templateTypeData.Size.x / 2f, room.transform.position.x + templateTypeData.Size.x / 2f));

		room.SetSize(templateTypeData.Size);
		roomSetter(room);
	}

	/// <summary>
	/// Create an instance of a room area at pos of "slot". Adds hotspot-doors and checks doorSlots for each of the containing room-/-slots.
	/// </summary>
	/// <param name="slot"></param>
	/// <returns></returns>
	private IEnumerator InstanciateRoomPack(TemplateSlot slot, Action<GameObject> mapSetter)
	{
		GameObject map = null;
		yield return InstanciateTemplate(slot, (GameObject result) => { map = result; });
		if (null == map)
		{
			yield break;
		}

		RemoveDoors(slot);

		TemplateSlot[] newSlots = map.GetComponentsInChildren<TemplateSlot>();
		foreach (TemplateSlot newSlot in newSlots)
		{
			if (!newSlot.IsRoomOrRoomPack())
			{
				continue;
			}

			AddDoors(newSlot);
		}

		mapSetter(map);
	}

	/// <summary>
	/// Create an instance of a room prefab and check-doorslot children. A RoomPack has Room-Slot children and DoorSlot children.
	/// </summary>
	/// <param name="slot"></param>
	/// <param name="template"></param>
	/// <param name="mapSetter"></param>
	/// <returns></returns>
	private IEnumerator InstanciateRoomPack(TemplateSlot slot, Template template, Action<GameObject> mapSetter)
	{
		GameObject map = null;
		yield return InstanciateTemplate(slot, template, (GameObject result) => { map = result; });

		RemoveDoors(slot);

		TemplateSlot[] newSlots = map.GetComponentsInChildren<TemplateSlot>();
		foreach (TemplateSlot newSlot in newSlots)
		{
			if (!newSlot.IsRoomOrRoomPack())
			{
				continue;
			}

			AddDoors(newSlot);
		}

		mapSetter(map);
	}

	/// <summary>
	/// When no template fits, the setter is not called, so the caller's variable stays null.
	/// </summary>
	private IEnumerator InstanciateTemplate(TemplateSlot slot, Action<GameObject> mapSetter)
	{
		Template selectedTemplate = GetRandomTemplate(slot);
		if (null == selectedTemplate)
		{
			yield break;
		}


		GameObject map = null;
		yield return InstanciateTemplate(slot, selectedTemplate, (GameObject result) => { map = result; });
		mapSetter(map);
	}

	/// <summary>
	/// Instantiates the content at the slot's pose, parents it to the slot's parent, copies the
	/// slot's local scale, names it after the template's parent object, and applies recursive tags.
	/// It yields nothing, so it finishes in the same frame.
	/// </summary>
	private IEnumerator InstanciateTemplate(TemplateSlot slot, Template template, Action<GameObject> mapSetter)
	{
		// Instanciate template
		GameObject map = Instantiate(template.GetContent(), slot.transform.position, slot.transform.rotation) as GameObject;
		map.name = template.transform.parent.name;
		map.transform.parent = slot.transform.parent;
		map.transform.localScale = slot.transform.localScale;

		// Post generation
		ApplyRecursiveTags(slot, map);

		mapSetter(map);
		yield break;
	}

	/// <summary>
	/// Clear intern link of slot hotspots
	/// </summary>
	/// <param name="slot"></param>
	private void RemoveDoors(TemplateSlot slot)
	{ // Clear door list now that we popped it!
		ICollection<TemplateHotSpot> doors = GetDoors(slot);
		foreach (TemplateHotSpot doorSpot in doors)
		{
			Vector3 hotSpotPos = GetHotSpotPosition(slot, doorSpot);
			List<TemplateSlot> slots;
			if (!(templateSlotsByHotSpotPosition.TryGetValue(hotSpotPos, out slots)))
			{ // Not relevent: no map has been put here yet
				continue;
			}

			slots.Remove(slot);
		}
	}

	/// <summary>
	/// Loads one container prefab and groups all its Template components, inactive ones included,
	/// by Type. A missing container only logs an error, so generation continues with fewer
	/// templates.
	/// </summary>
	private IEnumerator RegisterTemplates(string containerPath)
	{
		GameObject templateContainer = Resources.Load<GameObject>(containerPath);
		if (null == templateContainer)
		{
			Diagnostics.LogError("Couldn't find any template container at path {0}!", containerPath);
			yield break;
		}

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}

		List<Template> templates = new List<Template>();
		templates.AddRange(templateContainer.GetComponentsInChildren<Template>(true));

		if (NeedToWaitForNextFrame())
		{
			yield return null;
		}

		foreach (Template template in templates)
		{
			if (!templatesByType.ContainsKey(template.Type))
			{
				templatesByType.Add(template.Type, new List<Template>());
			}
			templatesByType[template.Type].Add(template);

			if (NeedToWaitForNextFrame())
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Empties each template list, the dictionary and the room list, and drops the dungeon and
	/// start room references. It then waits for the application-wide memory release.
	/// </summary>
	private IEnumerator FreeMemory()
	{
		if (null != templatesByType)
		{
			IEnumerator typeEnum = templatesByType.Keys.GetEnumerator();
			while (typeEnum.MoveNext())
			{
				List<Template> templates = templatesByType[typeEnum.Current as StaticString];
				for (int i = 0; i < templates.Count; ++i)
				{
					templates[i] = null;
				}
				templates.Clear();
			}
			templatesByType.Clear();
			templatesByType = null;
		}

		if (null != dungeonRooms)
		{
			for (int i = 0; i < dungeonRooms.Count; ++i)
			{
				dungeonRooms[i] = null;
			}

			dungeonRooms.Clear();
			dungeonRooms = null;
		}

		dungeon = null;
		dungeonStartRoom = null;

		yield return DungeonsApplication.FreeMemory();
	}

	/// <summary>
	/// Hides the selection panel and switches to the loading view. It waits for the loading screen
	/// to load and become visible, then hides the loading panel, resets it to 0 and shows it again,
	/// waiting at each step. It keeps the panel for UpdateProgress and for the final waiting label.
	/// </summary>
	private IEnumerator ShowLoadingScreen()
	{
		// Disabling selection panel
		SingletonManager.Get<GameSelectionPanel>().Hide(true);

		// Load and display GameLoadingView. It is needed even by solo games because GameSelectionPanel deactivation (above)
		// automatically activate LobbyView, which is not suitable for loading screen.
		if (SingletonManager.Get<GameNetworkManager>().IsMultiplayerSession())
		{
			// Plays a 2D audio event only in multiplayer sessions.
			IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
			audioEventService.Play2DEvent("Master/GUI/Lobby/ItsTheFinalCountdown");
		}

		IViewService viewService = Services.GetService<IViewService>();
		Diagnostics.Assert(viewService != null);
		viewService.PostViewChange(typeof(GameLoadingView));

		GameLoadingScreen gameLoadingScreen = SingletonManager.Get<GameLoadingScreen>();
		gameLoadingScreen.Load();

		while (!gameLoadingScreen.IsLoaded)
		{
			Diagnostics.Log("Waiting for GameLoadingScreen to be loaded...");
			yield return null;
		}

		gameLoadingScreen.Show();

		while (!gameLoadingScreen.IsVisible)
		{
			Diagnostics.Log("Waiting for GameLoadingScreen to be visible...");
			yield return null;
		}


		// Load and display Loading panel (same as in stock UI)
		this.loadingPanel = SingletonManager.Get<LoadingPanel>();
		loadingPanel.Load();

		while (!loadingPanel.IsLoaded)
		{
			Diagnostics.Log("Waiting for LoadingPanel to be loaded...");
			yield return null;
		}

		loadingPanel.Hide(false);
		while (loadingPanel.IsVisible)
		{
			Diagnostics.Log("Waiting for LoadingPanel to be hidden...");
			yield return null;
		}
		loadingPanel.SetLoadingProgress(0f);
		loadingPanel.Show();

		while (!loadingPanel.IsVisible)
		{
			Diagnostics.Log("Waiting for LoadingPanel to be visible...");
			yield return null;
		}
	}

	/// <summary>
	/// One-shot handler. It unsubscribes first so a later scan does not set the flag for a finished
	/// generation.
	/// </summary>
	private void GenerateDungeonPostPathfindingScan(AstarPath script)
	{
		AstarPath.OnLatePostScan -= GenerateDungeonPostPathfindingScan;
		this.pathFindingScanComplete = true;
	}

	/// <summary>
	/// At runtime the dungeon tracks the element for scaling. Otherwise the element is simply moved
	/// under the test container.
	/// </summary>
	private void AddDynamicElementForScaling(Transform tfm)
	{
		if (IsGeneratingForRuntime)
		{
			dungeon.AddDynamicElementForScaling(tfm);
		}
		else
		{
			tfm.parent = testGenerationContainerTfm;
		}
	}

	/// <summary>
	/// For each line, sorts the sections by start and sweeps through them, extending the current
	/// section while the next one starts at or before its end. (0,32), (32,64), (96,128) becomes
	/// (0,64), (96,128). The current section starts as a zero-length span at the first start so the
	/// first section merges into it.
	/// </summary>
	private Dictionary<float, List<Vector2>> GetMergedLightBlockers(Dictionary<float, List<Vector2>> lightBlockerSections)
	{
		Dictionary<float, List<Vector2>> mergedLightBlockerSections = new Dictionary<float, List<Vector2>>();
		foreach (var kvp in lightBlockerSections)
		{
			mergedLightBlockerSections.Add(kvp.Key, new List<Vector2>());
			List<Vector2> sortedSections = new List<Vector2>(kvp.Value);
			sortedSections.Sort((Vector2 first, Vector2 next) => { return System.Math.Sign(first.x - next.x); });
			Vector2 curSection = new Vector2(sortedSections[0].x, sortedSections[0].x);
			foreach (Vector2 section in sortedSections)
			{
				if (section.x <= curSection.y)
				{ // Next section has a common segment with current section --> Merge
					if (curSection.y < section.y)
					{
						curSection.y = section.y;
					}
				}
				else
				{ // Next section is not overlapping current section --> New section
					mergedLightBlockerSections[kvp.Key].Add(curSection);
					curSection = section;
				}
			}

			mergedLightBlockerSections[kvp.Key].Add(curSection);
		}

		return mergedLightBlockerSections;
	}

	/// <summary>
	/// Seconds since generation started, at millisecond resolution.
	/// </summary>
	private float GetGeneratorTime()
	{
		return (float)stopWatch.ElapsedMilliseconds / (float)1000;
	}

	/// <summary>
	/// Increments the step before computing the ratio, so the first call reports 1/26. Passing true
	/// to GC.GetTotalMemory forces a full collection on every call, just for the log line.
	/// </summary>
	private void UpdateProgress(string msg)
	{
		++currentProgressStep;
		float ratio = currentProgressStep / progressStepsCount;
		if (ratio < 0f || ratio > 1f)
		{
			Diagnostics.LogError("Invalid dungeon generation progress: {0} ({1}/{2})", ratio, currentProgressStep, progressStepsCount);
		}
		Diagnostics.Log("{0} (step {1}/{2} ({3}%), seed={4}, mem={5})", msg, currentProgressStep, progressStepsCount, ratio * 100f, RandomGenerator.Seed, System.GC.GetTotalMemory(true));

		if (IsGeneratingForRuntime)
		{
			if (this.loadingPanel == null)
			{
				this.loadingPanel = SingletonManager.Get<LoadingPanel>();
			}

			if (this.loadingPanel != null
				&& this.loadingPanel.IsLoaded
				&& this.loadingPanel.IsVisible)
			{
				this.loadingPanel.SetLoadingProgress(ratio);
			}
		}
	}

	/// <summary>
	/// Outside runtime generation it never yields. Otherwise, with maxFreezeDuration 0.05, a last
	/// yield at 1.00 s and now at 1.08 s, it returns true and records 1.08. Only yields decided
	/// here reset the timer.
	/// </summary>
	private bool NeedToWaitForNextFrame()
	{
		if (!IsGeneratingForRuntime)
		{
			return false;
		}

		float now = GetGeneratorTime();
		float delta = now - previousFrameTime;
		if (delta > maxFreezeDuration)
		{
			Diagnostics.Log("Previous step took {0} sec., will wait for next frame to continue...", delta);
			previousFrameTime = now;
			return true;
		}

		return false;
	}

	private static Comparison<Vector2> vx;
}
