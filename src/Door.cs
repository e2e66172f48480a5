using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;

public class Door : MonoBehaviour
{
	private static List<Door> openableDoors = new List<Door>();
	private static List<DoorOpeningData> openedDoorIDsHistory = new List<DoorOpeningData>();

	public static List<Door> OpenableDoors { get { return openableDoors; } }
	public static List<DoorOpeningData> OpenedDoorIDsHistory { get { return openedDoorIDsHistory; } }
	public static int MultiDoorCount { get; set; }

	[SerializeField] private float openingDuration = 0.5f;
	[SerializeField] private float openingSlideDistance = 1f;

	public Room Room1 { get; private set; }
	public Room Room2 { get; private set; }
	public float RoomAngle { get; set; }
	public bool IsOpening { get; private set; }
	public UniqueIDNetSyncElement NetSyncElement { get; private set; }

	private bool isOpened;
	private Vector3 openingDir;
	private DoorStep doorStep;
	private UniqueID uniqueID;
	private Health health;
	private AITarget aiTarget;
	private DoorSelectable selectable;
	private Dungeon dungeon;
	private GameNetworkManager gameNetManager;
	private IGameEventService gameEventManager;
	private HashSet<string> attackerKeys = new HashSet<string>();

	#region Init
	void Awake()
	{
		NetSyncElement = GetComponent<UniqueIDNetSyncElement>();
		uniqueID = GetComponent<UniqueID>();
		health = GetComponent<Health>();
		aiTarget = GetComponent<AITarget>();
		selectable = GetComponent<DoorSelectable>();
		dungeon = SingletonManager.Get<Dungeon>(true);
		gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
		gameEventManager = Services.GetService<IGameEventService>();
	}

	public void Init(Room room1, Room room2, Vector3 doorOpeningDir, DoorStep doorStep)
	{
		Room1 = room1;
		Room2 = room2;
		openingDir = doorOpeningDir;
		this.doorStep = doorStep;
		room1.AddDoor(this);
		room2.AddDoor(this);

		uniqueID.RequestUniqueID();
		NetSyncElement.SetOwner(gameNetManager.GetServerPlayerID());

		health.InitHealth();
		health.OnHit += Health_OnHit;
		health.OnDeath += Health_OnDeath;
		if (aiTarget != null)
		{
			aiTarget.Init(false);
		}
	}

	void OnDestroy()
	{
		openableDoors.Remove(this);
	}
	#endregion

	#region Visibility
	public void Show(Room room)
	{
		if (isOpened)
		{
			return;
		}

		gameObject.SetActive(true);
		if (doorStep != null)
		{
			doorStep.gameObject.SetActive(true);
		}
		if (!openableDoors.Contains(this))
		{
			openableDoors.Add(this);
		}
		if (selectable != null)
		{
			selectable.Register();
		}
		if (aiTarget != null)
		{
			aiTarget.SetActive(true);
		}
	}

	public void Hide()
	{
		openableDoors.Remove(this);
		if (selectable != null)
		{
			selectable.Unregister();
		}
		if (aiTarget != null)
		{
			aiTarget.SetActive(false);
		}
		if (doorStep != null)
		{
			doorStep.gameObject.SetActive(false);
		}
		gameObject.SetActive(false);
	}
	#endregion

	#region Opening
	// Called by a hero reaching the door, or when a mob breaks it
	public void OpenByHeroOrMob(HeroMobCommon opener)
	{
		if (opener != null)
		{
			NetSyncElement.SendRPCToServer(UniqueIDRPC.Door_RequestOpenByHeroOrMob, opener.UniqueID.GetCategory(), opener.UniqueID.ID);
		}
		else
		{
			NetSyncElement.SendRPCToServer(UniqueIDRPC.Door_RequestOpenByHeroOrMob, StaticString.Empty, 0);
		}
	}

	void RPC_RequestOpenByHeroOrMob(StaticString openerCategory, int openerID)
	{
		if (isOpened)
		{
			return;
		}
		NetSyncElement.SendRPCToAll(UniqueIDRPC.Door_DoOpenByHeroOrMob, openerCategory, openerID, GetRoomID(GetClosedRoom(Room1)));
	}

	void RPC_DoOpenByHeroOrMob(StaticString openerCategory, int openerID, int openingRoomID)
	{
		if (isOpened)
		{
			return;
		}

		HeroMobCommon opener = null;
		if (openerID > 0)
		{
			Component openerComp = UniqueIDManager.Get(openerCategory, openerID);
			if (openerComp != null)
			{
				opener = openerComp.GetComponent<HeroMobCommon>();
			}
		}
		BeginOpening();
		StartCoroutine(OpenByHeroOrMobCoroutine(GetRoom(openingRoomID), opener));
	}

	IEnumerator OpenByHeroOrMobCoroutine(Room openingRoom, HeroMobCommon opener)
	{
		Diagnostics.Log("{0} > Door opening (opener={1}, room={2})", name, opener, openingRoom);

		if (dungeon.CurrentGamePhase == GamePhase.Action)
		{
			MultiDoorCount++;
			dungeon.Statistics.IncrementStat(DungeonStatistics.Stat_ActionOpenedDoors);
		}
		else
		{
			dungeon.Statistics.IncrementStat(DungeonStatistics.Stat_OpenedDoors);
		}

		bool openedByLocalHero = opener is Hero && opener.NetSyncElement.IsOwnedByLocalPlayer();
		if (openedByLocalHero)
		{
			SingletonManager.Get<AchievementManagerDOTE>(true).IncrementStatistic(StatisticName.DOORS_OPENED);
		}

		dungeon.OpeningDoorCount++;
		dungeon.UpdateGamePhase();
		Services.GetService<IAudioEventService>().Play2DEvent(GameConfig.GetGameConfig().GetTilesetConfig().DoorOpeningSFXPath);

		// Door slides open
		Vector3 closedPosition = transform.position;
		float elapsedTime = 0f;
		while (elapsedTime < openingDuration)
		{
			elapsedTime += Time.deltaTime;
			transform.position = closedPosition + openingDir * (openingSlideDistance * Mathf.Min(1f, elapsedTime / openingDuration));
			yield return null;
		}

		OpenRoom(openingRoom);
		dungeon.IncrementTurn();

		if (openableDoors.Count == 0)
		{
			gameEventManager.TriggerLastDoorOpenedEvent();
		}
		if (openedByLocalHero && TutorialManager.IsEnable)
		{
			gameEventManager.TriggerDoorOpenedByHeroTutorialEvent();
		}

		yield return dungeon.StartCoroutine(dungeon.ApplyFIDSIncome());

		if (openingRoom != null && gameNetManager.IsServerOrSinglePlayer())
		{
			yield return dungeon.StartCoroutine(dungeon.TriggerEvents(openingRoom, opener));
		}

		dungeon.OpeningDoorCount--;
		dungeon.UpdateGamePhase();
		Destroy(gameObject);
	}

	// Server side: the crystal is unplugged, every door of the room opens
	public void OpenForCrystalPhase(Room room)
	{
		if (isOpened)
		{
			return;
		}
		NetSyncElement.SendRPCToAll(UniqueIDRPC.Door_DoOpenForCrystalPhase, GetRoomID(GetClosedRoom(room)));
	}

	void RPC_DoOpenForCrystalPhase(int openingRoomID)
	{
		if (isOpened)
		{
			return;
		}
		BeginOpening();
		OpenRoom(GetRoom(openingRoomID));
		Destroy(gameObject);
	}

	public void OpenForSaveRestore(Room openingRoom)
	{
		if (isOpened)
		{
			return;
		}
		NetSyncElement.SendRPCToAll(UniqueIDRPC.Door_DoOpenForSaveRestore, GetRoomID(openingRoom));
	}

	void RPC_DoOpenForSaveRestore(int openingRoomID)
	{
		if (isOpened)
		{
			return;
		}
		BeginOpening();
		OpenRoom(GetRoom(openingRoomID));
		Destroy(gameObject);
	}

	void BeginOpening()
	{
		isOpened = true;
		IsOpening = true;
		openableDoors.Remove(this);
		if (selectable != null)
		{
			selectable.Unregister();
		}
		if (aiTarget != null)
		{
			aiTarget.SetActive(false);
		}
	}

	void OpenRoom(Room openingRoom)
	{
		openedDoorIDsHistory.Add(new DoorOpeningData { DoorID = uniqueID.ID, OpeningRoomID = GetRoomID(openingRoom) });

		// Free the passage
		Collider doorCollider = GetComponent<Collider>();
		if (doorCollider != null)
		{
			doorCollider.enabled = false;
			AstarPath.active.UpdateGraphs(doorCollider.bounds);
		}

		if (openingRoom != null)
		{
			openingRoom.Open(this);
			openingRoom.InitAgents();
		}
	}

	// The room on the other side of the door from the given one, if it is not opened yet
	Room GetClosedRoom(Room room)
	{
		Room closedRoom = (room == Room1) ? Room2 : Room1;
		if (closedRoom.IsVisible)
		{
			closedRoom = (closedRoom == Room1) ? Room2 : Room1;
		}
		return closedRoom.IsVisible ? null : closedRoom;
	}

	static int GetRoomID(Room room)
	{
		return (room != null) ? room.UniqueID.ID : -1;
	}

	static Room GetRoom(int roomID)
	{
		return (roomID >= 0) ? UniqueIDManager.Get<Room>(roomID) : null;
	}
	#endregion

	#region Attackers
	void Health_OnHit(AttackInfo hit)
	{
		attackerKeys.Add(hit.AttackerCategory + "#" + hit.AttackerID);
	}

	void Health_OnDeath(ulong attackerOwnerPlayerID)
	{
		if (gameNetManager.IsServerOrSinglePlayer())
		{
			OpenByHeroOrMob(null);
		}
	}

	// A mob attacking the door died or was tamed: once no one attacks it, the door is whole again
	void RPC_OnAttackerDied(StaticString attackerCategory, int attackerID)
	{
		attackerKeys.Remove(attackerCategory + "#" + attackerID);
		if (attackerKeys.Count == 0 && NetSyncElement.IsOwnedByLocalPlayer() && health.IsAlive())
		{
			health.SetHealthRatio(1f);
		}
	}
	#endregion

	#region Inputs
	void OnRightClickDown(ClickDownInfo clickInfo)
	{
		if (IsOpening || Hero.SelectedHeroes.Count < 1)
		{
			return;
		}

		for (int i = 0; i < Hero.SelectedHeroes.Count; i++)
		{
			Hero.SelectedHeroes[i].MoveToDoor(this, false, null, true);
		}
		Services.GetService<IInputService>().StopClickEventPropagation();
	}
	#endregion
}
