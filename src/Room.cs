/*
 * Runs one room of the dungeon as a networked simulation object: it owns the room's module slots
 * and the modules built in them, its power state, its lights and fog, the heroes, mobs and NPCs
 * inside it, and its offscreen markers. Most actions follow one path: a local call checks whether
 * it can proceed, sends a request RPC to the server, the server checks again and broadcasts a
 * second RPC, and every peer then applies the change in the matching Do method. Power spreads
 * through the AdjacentRooms graph: rooms find powering neighbours, chains back to the start room
 * and shortest power paths by recursive searches that share a visited or current-path list. Awake
 * must run before Init, and Init must run before Open and InitAgents, because Init creates the
 * lists, slots and VFX arrays that later calls read. IsFullyOpened, which InitAgents sets, gates
 * building and powering.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;

/// <summary>
/// Networked room component; the event fields below let the UI and other systems react to content,
/// power and occupant changes without polling.
/// </summary>
public class Room : SimMonoBehaviour
{
	public delegate void RoomChangedEventHandler();
	public delegate void RoomPowerChangedEventHandler(bool powered);
	public delegate void EntityEnteredEventHandler(SimMonoBehaviour entity);
	public delegate void EntityExitedEventHandler(SimMonoBehaviour entity);
	public delegate void HeroEnteredOrExitedExitRoomEventHandler(Hero hero, bool enter);

	//---------------------------------------------------------------
	public event RoomPowerChangedEventHandler OnRoomPowerChanged;
	public event EntityEnteredEventHandler OnEntityEntered;
	public event EntityExitedEventHandler OnEntityExited;
	public event RoomChangedEventHandler OnRoomContentChanged;
	public event Action<Mob> OnMobDied;
	/// <summary>
	/// Static, so one subscription covers every room; it fires only from rooms where IsExitRoom is
	/// set, which happens when an exit crystal slot is added.
	/// </summary>
	public static event HeroEnteredOrExitedExitRoomEventHandler OnHeroEnteredOrExitedExitRoom;

	//---------------------------------------------------------------
	// Module slots and modules
	//---------------------------------------------------------------
	private static List<int> cleanedFromModuleSlotIDs = new List<int>();
	/// <summary>
	/// Shared across all rooms: each room whose slots were cleared by RPC_ClearAllModuleSlotsRefs
	/// adds its UniqueID.ID here, once per clear call.
	/// </summary>
	public static List<int> CleanedFromModuleSlotsIDs { get { return cleanedFromModuleSlotIDs; } }

	public MajorModuleSlot MajorModuleSlot { get; private set; }
	public List<CrystalModuleSlot> CrystalModuleSlots { get; private set; }
	public List<MinorModuleSlot> MinorModuleSlots { get; private set; }

	public MajorModule MajorModule { get; private set; }
	public List<MinorModule> MinorModules { get; private set; }

	public bool IsExitRoom { get; private set; }

	/// <summary>
	/// True only on a client that has sent a build request and has not yet got
	/// RPC_ModuleBuildRequestResponse back; while it is set, BuildModuleAtPosition refuses new
	/// requests, so one client has at most one build in flight per room.
	/// </summary>
	private bool isRequestingModuleBuild;

	#region Module slots
	/// <summary>
	/// Returns the first slot in list order that has no plugged module. With isExitSlot false any
	/// empty slot qualifies; with true only empty exit slots do. It returns null when none match,
	/// for example on an empty list.
	/// </summary>
	public CrystalModuleSlot GetFreeCrystalModuleSlot(bool isExitSlot = false)
	{
		for (int i = 0; i < CrystalModuleSlots.Count; i++)
		{
			if (CrystalModuleSlots[i].PluggedModule == null)
			{
				if (!isExitSlot || CrystalModuleSlots[i].IsExitSlot)
				{
					return CrystalModuleSlots[i];
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Sends the local player as owner to every peer, so each one creates its own copy of the slot
	/// through DoAddCrystalSlot.
	/// </summary>
	public void AddCrystalSlot(bool isExitSlot = false)
	{
		netSyncElement.SendRPCToAll(UniqueIDRPC.Room_DoAddCrystalSlot, gameNetManager.GetLocalPlayerID(), isExitSlot);
	}
	void RPC_DoAddCrystalSlot(ulong ownerPlayerID, bool isExitSlot)
	{
		DoAddCrystalSlot(ownerPlayerID, isExitSlot);
	}
	/// <summary>
	/// The new slot takes the major slot's position when there is one, and the room center
	/// otherwise. The major slot is destroyed at the end, so after this call the room cannot host a
	/// normal major module.
	/// </summary>
	public void DoAddCrystalSlot(ulong ownerPlayerID, bool isExitSlot)
	{
		Vector3 pos = CenterPosition;
		if (MajorModuleSlot != null)
		{
			pos = MajorModuleSlot.transform.position;
		}

		GameObject obj = (GameObject)Instantiate(crystalModuleSlotPfb, pos, Quaternion.identity);
		dungeon.AddDynamicElementForScaling(obj.transform);

		CrystalModuleSlot slot = obj.GetComponent<CrystalModuleSlot>();

		slot.Init(ownerPlayerID, this, isExitSlot);

		CrystalModuleSlots.Add(slot);

		// An exit slot marks both this room and the dungeon's ExitRoom; hero enter and exit events
		// in the exit room depend on this flag.
		if (isExitSlot)
		{
			IsExitRoom = true;
			dungeon.ExitRoom = this;
		}

		// Rebuilds the A* pathfinding graph only inside the new slot's collider bounds, so that
		// paths account for the slot's footprint without a full rescan.
		AstarPath.active.UpdateGraphs(obj.GetComponent<Collider>().bounds);

		// Destroyed only after its position has been read above; the property keeps pointing at
		// the destroyed object.
		if (MajorModuleSlot != null)
		{
			Destroy(MajorModuleSlot.gameObject);
		}
	}
	#endregion

	// Buildings
	#region Building modules
	public void BuildCrystal(bool instantBuild = false)
	{
		// Builds the crystal at the room center on behalf of the local player; the instantBuild
		// default is passed through.
		ulong localPlayerID = gameNetManager.GetLocalPlayerID();

		BuildModule(SimulationProperties.SpecialModule_Crystal, localPlayerID, instantBuild);
	}

	/// <summary>
	/// Special modules requested here are always built instantly, with industry consumed and power
	/// checked as per BuildModule's defaults.
	/// </summary>
	public void BuildSpecialModule(Cyrotor.StaticString bpName)
	{
		ulong localPlayerID = gameNetManager.GetLocalPlayerID();

		BuildModule(bpName, localPlayerID, true);
	}


	/// <summary>
	/// Thin wrapper that fixes the position to CenterPosition. The health value -1 means the module
	/// keeps its default health, since DoBuild methods apply health only when it is 0 or more.
	/// </summary>
	public void BuildModule(StaticString bpName, ulong builderPlayerID, bool instantBuild = false, bool restoration = false, bool checkRoomPower = true,
		bool consumeIndustry = true, float health = -1)
	{
		BuildModuleAtPosition(bpName, CenterPosition, builderPlayerID, instantBuild, restoration, checkRoomPower, consumeIndustry, health);
	}

	/// <summary>
	/// Client-side entry of the build flow: it runs a local affordability and slot check (playing
	/// an error sound on failure), decides where industry is paid, then asks the server to build.
	/// The server re-validates in RPC_RequestBuildModuleAtPosition.
	/// </summary>
	public void BuildModuleAtPosition(StaticString bpName, Vector3 worldPos, ulong builderPlayerID, bool instantBuild = false, bool restoration = false, bool checkRoomPower = true,
		bool consumeIndustry = true, float health = -1)
	{
		if (isRequestingModuleBuild)
		{
			Diagnostics.Log("Already requesting a module build to server, waiting for response...");
			return;
		}

		BluePrintConfig bpConfig = Databases.GetDatabase<BluePrintConfig>().GetValue(bpName);
		// Special modules share the major path, so they occupy the major slot (or a crystal slot)
		// rather than a minor slot.
		bool isMajorModule = bpConfig.ModuleCategory == ModuleCategory.MajorModule || bpConfig.ModuleCategory == ModuleCategory.SpecialModule;

		// Check that we can build
		if (isMajorModule)
		{
			if (!CanBuildMajorModule(bpConfig, consumeIndustry))
			{
				Diagnostics.Log("Room.BuildModuleAtPosition: cannot build major module!");

				IAudioEventService audioService = Services.GetService<IAudioEventService>();
				audioService.Play2DEvent("Master/GUI/ErrorActionMenu");
				return;
			}
		}
		else
		{
			if (!CanBuildMinorModule(bpConfig, consumeIndustry))
			{
				Diagnostics.Log("Room.BuildModuleAtPosition: cannot build minor module!");

				IAudioEventService audioService = Services.GetService<IAudioEventService>();
				audioService.Play2DEvent("Master/GUI/ErrorActionMenu");
				return;
			}
		}

		// By default the server pays. In a multiplayer session with SplitFIS, payment moves to the
		// buyer's own machine, which consumes its stock in DoBuildMajorModule or
		// DoBuildMinorModule when the broadcast arrives.
		bool consumeIndustryOnServer = consumeIndustry;
		bool consumeIndustryOnBuyer = false;
		if (consumeIndustry && gameNetManager.IsMultiplayerSession() && MultiplayerConfig.SplitFIS)
		{
			consumeIndustryOnServer = false;
			consumeIndustryOnBuyer = true;
		}

		// Then request build server side as it will do the actual building	
		isRequestingModuleBuild = !gameNetManager.IsServerOrSinglePlayer();
		// The flag set just above is true only on clients, and the same value asks the server to
		// answer, so a server or single player never waits for a response. The position is sent as
		// Int2Position and converted back on arrival.
		netSyncElement.SendRPCToServer(UniqueIDRPC.Room_RequestBuildModuleAtPosition, bpName, (Int2Position)worldPos, instantBuild, restoration, checkRoomPower, consumeIndustryOnServer,
			consumeIndustryOnBuyer, builderPlayerID, health, isRequestingModuleBuild);
	}

	/// <summary>
	/// Server-side dispatcher: it resolves the blueprint and routes to the major or minor request.
	/// </summary>
	void RPC_RequestBuildModuleAtPosition(StaticString bpName, Int2Position worldPos, bool instantBuild, bool restoration, bool checkRoomPower,
		bool consumeIndustryOnServer, bool consumeIndustryOnBuyer,
		ulong buyerPlayerID, float health, bool sendRequestResponseToBuyer)
	{
		if (!gameNetManager.IsServerOrSinglePlayer())
		{
			Diagnostics.LogError("Room.RPC_RequestBuildModuleAtPosition should only be called on server!");
			return;
		}

		BluePrintConfig bpConfig = Databases.GetDatabase<BluePrintConfig>().GetValue(bpName);

		if (bpConfig.ModuleCategory == ModuleCategory.SpecialModule || bpConfig.ModuleCategory == ModuleCategory.MajorModule)
		{
			RequestBuildMajorModule(bpConfig, checkRoomPower, consumeIndustryOnServer, consumeIndustryOnBuyer, instantBuild, restoration, buyerPlayerID, health);
		}
		else
		{
			RequestBuildMinorModule(bpConfig, (Vector3)worldPos, checkRoomPower, consumeIndustryOnServer, consumeIndustryOnBuyer, instantBuild, restoration, buyerPlayerID, health);
		}

		// The answer goes out whether or not the build succeeded, so the client's pending flag is
		// always cleared.
		if (sendRequestResponseToBuyer)
		{
			netSyncElement.SendRPCToPlayer(buyerPlayerID, UniqueIDRPC.Room_ModuleBuildRequestResponse);
		}
	}

	/// <summary>
	/// Clears the pending-build flag; receiving it while no request is pending only logs an error.
	/// </summary>
	void RPC_ModuleBuildRequestResponse()
	{
		if (!isRequestingModuleBuild)
		{
			Diagnostics.LogError("{0} > Room.RPC_ModuleBuildRequestResponse: shouldn't be received while no request is pending!");
			return;
		}

		isRequestingModuleBuild = false;
	}

	/// <summary>
	/// Lets a major module that levelled up refresh the UI listeners of this room.
	/// </summary>
	public void OnMajorModuleLevelUp()
	{
		if (OnRoomContentChanged != null)
		{
			OnRoomContentChanged();
		}
	}

	/// <summary>
	/// Removes plugged modules locally first, then tells every peer to destroy the slot objects and
	/// drop their references.
	/// </summary>
	public void DestroyAllModuleSlots()
	{
		// Remove module
		foreach (MinorModuleSlot slot in MinorModuleSlots)
		{
			if (slot.PluggedModule != null)
			{
				slot.PluggedModule.DoRemove();
			}
		}

		if (MajorModuleSlot != null && MajorModuleSlot.PluggedModule != null)
		{
			MajorModuleSlot.PluggedModule.DoRemove();
		}

		// Destroy module slots
		netSyncElement.SendRPCToAll(UniqueIDRPC.Room_ClearAllModuleSlotsRefs);
	}

	/// <summary>
	/// Runs on server and clients alike. After it, MinorModuleSlots is empty and MajorModuleSlot is
	/// null, so every later build check fails for lack of a slot.
	/// </summary>
	void RPC_ClearAllModuleSlotsRefs()
	{
		// server & clients

		// Cache ids
		cleanedFromModuleSlotIDs.Add(UniqueID.ID);

		// Clear data
		foreach (MinorModuleSlot slot in MinorModuleSlots)
		{
			Destroy(slot.gameObject);
		}
		MinorModuleSlots.Clear();

		if (MajorModuleSlot != null)
		{
			Destroy(MajorModuleSlot.gameObject);
			MajorModuleSlot = null;
		}
	}

	/// <summary>
	/// Checks run in order: fully opened (skippable), then slot availability, then the local
	/// player's industry stock. The crystal skips the slot test because it goes into a crystal
	/// slot. displayErrors only controls the on-screen notifications; log lines are always written.
	/// </summary>
	bool CanBuildMajorModule(BluePrintConfig bpConfig, bool checkIndustryStock = true, bool displayErrors = true, bool checkIsFullyOpened = true)
	{
		// Check opened state
		if (checkIsFullyOpened && !IsFullyOpened)
		{
			Diagnostics.Log("{0} > Room.CanBuildMajorModule: room not fully opened!", name);
			return false;
		}

		// Check major module slot availability
		if (MajorModuleSlot == null || !MajorModuleSlot.IsAvailable)
		{
			if (bpConfig.ModuleName != SimulationProperties.SpecialModule_Crystal)
			{
				Diagnostics.Log("{0} > Room.CanBuildMajorModule: no available major module slot! ({1})", name, MajorModuleSlot);
				if (displayErrors)
				{
					dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_MajorModuleBuildFailNoSlot"));
				}
				return false;
			}
		}

		// Check industry stock
		ModuleConfig moduleConfig = Databases.GetDatabase<ModuleConfig>().GetValue(bpConfig.ModuleName);
		float modulePrice = moduleConfig.GetIndustryCost();
		// Compares with Player.LocalPlayer, so the stock checked is the stock of the machine
		// running the call: the buyer's on the client pre-check, the server player's in the
		// request.
		if (checkIndustryStock && modulePrice > Player.LocalPlayer.IndustryStock)
		{
			Diagnostics.Log("{0} > Room.CanBuildMajorModule: not enough industry! ({1} > {2})", name, modulePrice, Player.LocalPlayer.IndustryStock);
			if (displayErrors)
			{
				dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_MajorModuleBuildFailResources"));
			}
			return false;
		}

		return true;
	}

	/// <summary>
	/// Server-only step. It re-checks without notifications, may power the room first, pays the
	/// server-side industry, then broadcasts the build. It returns false at the first step that
	/// fails, and nothing is broadcast in that case.
	/// </summary>
	bool RequestBuildMajorModule(BluePrintConfig bpConfig, bool checkRoomPower, bool consumeIndustryOnServer, bool consumeIndustryOnBuyer, bool instantBuild, bool restoration,
		ulong buyerPlayerID, float health = -1)
	{
		// server only !!!
		if (!CanBuildMajorModule(bpConfig, consumeIndustryOnServer, false))
		{
			Diagnostics.Log("Room.RequestBuildMajorModule: cannot build major module!");
			return false;
		}

		// Power is switched on automatically only when all of these hold: the module needs power,
		// the room is unpowered, there is enough stock, the module does not power the room itself,
		// and it is not the crystal. If TogglePower then fails, the build is cancelled before any
		// industry is spent.
		ModuleConfig moduleConfig = Databases.GetDatabase<ModuleConfig>().GetValue(bpConfig.ModuleName);
		float modulePrice = moduleConfig.GetIndustryCost();

		// Turn on power if not crystal
		if (checkRoomPower && moduleConfig.NeedRoomPower && !IsPowered && Player.LocalPlayer.IndustryStock >= modulePrice &&
			!moduleConfig.PowersRoom && bpConfig.ModuleName != SimulationProperties.SpecialModule_Crystal && !TogglePower())
		{
			return false;
		}

		// Spend industry
		if (consumeIndustryOnServer && !Player.LocalPlayer.ConsumeIndustry(modulePrice))
		{
			dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_MajorModuleBuildFailResources"));
			return false;
		}

		// Build module
		netSyncElement.SendRPCToAll(UniqueIDRPC.Room_DoBuildMajorModule, buyerPlayerID, bpConfig.Name, instantBuild, restoration, consumeIndustryOnBuyer, health);

		return true;
	}

	/// <summary>
	/// Runs on every peer after the server approved the build.
	/// </summary>
	void RPC_DoBuildMajorModule(ulong buyerPlayerID, StaticString bpConfigName, bool instantBuild, bool restoration, bool consumeIndustryOnBuyer, float health)
	{
		DoBuildMajorModule(buyerPlayerID, bpConfigName, instantBuild, restoration, consumeIndustryOnBuyer, health);
	}

	/// <summary>
	/// Per-peer build: every peer re-checks and instantiates the module, but only the buyer's
	/// machine pays (when SplitFIS is on), applies the saved health, fires the built event and
	/// sends analytics. The opened-state check is skipped here.
	/// </summary>
	public void DoBuildMajorModule(ulong buyerPlayerID, StaticString bpConfigName, bool instantBuild, bool restoration, bool consumeIndustryOnBuyer, float health, bool checkOwnershipForBuildComplete = true)
	{
		BluePrintConfig bpConfig = Databases.GetDatabase<BluePrintConfig>().GetValue(bpConfigName);
		ModuleConfig moduleConfig = Databases.GetDatabase<ModuleConfig>().GetValue(bpConfig.ModuleName);

		// The industry check applies only on the buyer's own machine with buyer payment; the other
		// peers only check slot availability.
		if (!CanBuildMajorModule(bpConfig, consumeIndustryOnBuyer && buyerPlayerID == gameNetManager.GetLocalPlayerID(), true, false))
		{
			Diagnostics.LogError("Room.RPC_DoBuildMajorModule: cannot build major module!");
			return;
		}

		// Consume industry of buyer
		float modulePrice = moduleConfig.GetIndustryCost();
		if (consumeIndustryOnBuyer && buyerPlayerID == gameNetManager.GetLocalPlayerID() && !Player.LocalPlayer.ConsumeIndustry(modulePrice))
		{
			Diagnostics.LogError("Room.RPC_DoBuildMajorModule: not enough resources!");
			return;
		}

		// Get slot
		Vector3 pos = Vector3.zero;
		ModuleSlot slot = null;
		// A normal major or special module takes the major slot; the crystal takes the first free
		// crystal slot and moves the dungeon's crystal transform onto it.
		if (bpConfig.ModuleName != SimulationProperties.SpecialModule_Crystal)
		{
			slot = MajorModuleSlot;
		}
		else
		{
			slot = GetFreeCrystalModuleSlot();
			if (slot == null)
			{
				Diagnostics.LogError("Unable to find a free crystal module slot in " + name);
				return;
			}

			dungeon.UpdateCrystalTfm(slot.transform);
		}
		pos = slot.transform.position;
		// The slot is marked taken before instantiation, so a second request arriving in the same
		// frame fails the availability check.
		slot.IsAvailable = false;
		slot.UnHighlight();

		// Instantiate & init module
		GameObject modulePfb = majorModulePfb;

		// A prefix match, so every blueprint name that starts with the crystal name uses
		// crystalPfb. The other special modules are matched exactly, and anything else falls back
		// to majorModulePfb.
		if (bpConfig.Name.ToString().StartsWith("SpecialModule_Crystal"))
		{
			modulePfb = crystalPfb;
		}
		else if (bpConfig.Name == SimulationProperties.SpecialModule_Artifact)
		{
			modulePfb = artifactPfb;
		}
		else if (bpConfig.Name == SimulationProperties.SpecialModule_Stele)
		{
			modulePfb = stelePfb;
		}
		else if (bpConfig.Name == SimulationProperties.SpecialModule_DustFactory)
		{
			modulePfb = dustFactoryPfb;
		}
		else if (bpConfig.Name == SimulationProperties.SpecialModule_CryoCapsule)
		{
			modulePfb = cryoCapsulePfb;
		}

		// Registered with the dungeon so the new object follows the dungeon's dynamic scaling.
		GameObject obj = (GameObject)Instantiate(modulePfb, pos, Quaternion.identity);
		dungeon.AddDynamicElementForScaling(obj.transform);

		MajorModule = obj.GetComponent<MajorModule>();

		// The seventh argument is !instantBuild, so the module plays its build phase unless the
		// build is instant.
		MajorModule.Init(buyerPlayerID, bpConfig, this, slot, moduleConfig.BuildDuration, !instantBuild, instantBuild, restoration, checkOwnershipForBuildComplete);

		UpdateTacticalMapElementDefenses();

		// Notify UI so modules icon are updated
		if (OnRoomContentChanged != null)
		{
			OnRoomContentChanged();
		}

		// Everything below runs on the buyer's machine only, so health restoration, the built
		// event and analytics happen once per build rather than once per peer.
		if (gameNetManager.GetLocalPlayerID() == buyerPlayerID)
		{
			// Set actual module health if necessary
			if (health >= 0f)
			{
				// Health is set only for values of 0 or more; the default -1 leaves the module's
				// initial health.
				MajorModule.HealthCpnt.SetHealth(health);
			}

			// Trigger event
			gameEventManager.TriggerModuleBuiltEvent(bpConfig);

			// GA
			GoogleAnalyticsManager googleAnalyticsManager = SingletonManager.Get<GoogleAnalyticsManager>(true);
			if (googleAnalyticsManager != null)
			{
				googleAnalyticsManager.SendBuiltModuleAnalytics(bpConfig);
			}
		}
	}

	/// <summary>
	/// Same order as CanBuildMajorModule, but the opened-state check cannot be skipped, and the
	/// slot test needs at least one MinorModuleSlot with IsAvailable set.
	/// </summary>
	bool CanBuildMinorModule(BluePrintConfig bpConfig, bool checkIndustryStock = true, bool displayErrors = true)
	{
		// Check opened state
		if (!IsFullyOpened)
		{
			Diagnostics.Log("{0} > Room.CanBuildMinorModule: room not fully opened!", name);
			return false;
		}

		// Check slot availability
		MinorModuleSlot[] availableMinorSlots = MinorModuleSlots.FindAll(s => s.IsAvailable).ToArray();
		// Example: three slots with two already taken still pass with one available; zero
		// available fails.
		if (availableMinorSlots.Length < 1)
		{
			Diagnostics.Log("{0} > Room.CanBuildMinorModule: no available minor module slot! ({1})", name, availableMinorSlots.Length);
			if (displayErrors)
			{
				dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_MinorModuleBuildFailNoSlot"));
			}
			return false;
		}

		// Check industry stock
		ModuleConfig moduleConfig = Databases.GetDatabase<ModuleConfig>().GetValue(bpConfig.ModuleName);
		float modulePrice = moduleConfig.GetIndustryCost();
		if (checkIndustryStock && modulePrice > Player.LocalPlayer.IndustryStock)
		{
			Diagnostics.Log("{0} > Room.CanBuildMinorModule: not enough industry! ({1} > {2})", name, modulePrice, Player.LocalPlayer.IndustryStock);
			if (displayErrors)
			{
				dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_MinorModuleBuildFailResources"));
			}
			return false;
		}

		return true;
	}

	/// <summary>
	/// Server-only step. Unlike the major path, it powers the room whenever checkRoomPower is set
	/// and the room is unpowered, whatever the module's config says.
	/// </summary>
	bool RequestBuildMinorModule(BluePrintConfig bpConfig, Vector3 clickWorldPos, bool checkRoomPower, bool consumeIndustryOnServer, bool consumeIndustryOnBuyer, bool instantBuild, bool restoration,
		ulong buyerPlayerID, float health = -1)
	{
		if (!CanBuildMinorModule(bpConfig, consumeIndustryOnServer, false))
		{
			Diagnostics.Log("Room.RequestBuildMinorModule: cannot build minor module!");
			return false;
		}

		// Get available minor slots
		MinorModuleSlot[] availableMinorSlots = MinorModuleSlots.FindAll(s => s.IsAvailable).ToArray();
		if (availableMinorSlots.Length < 1)
		{
			dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_MinorModuleBuildFailNoSlot"));
			return false;
		}

		// Industry stock
		ModuleConfig moduleConfig = Databases.GetDatabase<ModuleConfig>().GetValue(bpConfig.ModuleName);
		float modulePrice = moduleConfig.GetIndustryCost();

		// Turn on power
		if (checkRoomPower && !IsPowered && !TogglePower())
		{
			return false;
		}

		// Spend industry
		if (consumeIndustryOnServer && !Player.LocalPlayer.ConsumeIndustry(modulePrice))
		{
			dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_MinorModuleBuildFailResources"));
			return false;
		}

		// Build module
		netSyncElement.SendRPCToAll(UniqueIDRPC.Room_DoBuildMinorModule, buyerPlayerID, bpConfig.Name, (Int2Position)clickWorldPos, instantBuild, restoration, consumeIndustryOnBuyer, health, 0);
		// The broadcast passes a kill count of 0, so a freshly requested module starts with no
		// recorded kills.
		return true;
	}

	/// <summary>
	/// Each peer picks its own slot: the available slot nearest to the click position, by squared
	/// distance. Example: with slots at distances 2 and 5 from the click, the squared values 4 and
	/// 25 sort the first slot first.
	/// </summary>
	void RPC_DoBuildMinorModule(ulong buyerPlayerID, StaticString bpConfigName, Int2Position clickWorldPos, bool instantBuild, bool restoration, bool consumeIndustryOnBuyer, float health, int killCount)
	{
		// Get the closest, available slot
		MinorModuleSlot[] availableMinorSlots = MinorModuleSlots.FindAll(s => s.IsAvailable).ToArray();
		MinorModuleSlot slot = availableMinorSlots.OrderBy(s => ((Vector3)clickWorldPos - s.transform.position).sqrMagnitude).ToArray()[0];

		DoBuildMinorModule(buyerPlayerID, bpConfigName, slot, instantBuild, restoration, consumeIndustryOnBuyer, health, killCount);
	}
	
	/// <summary>
	/// Per-peer minor build; health, the built event and analytics are limited to the buyer as in
	/// DoBuildMajorModule. killCount restores a saved module's kill tally.
	/// </summary>
	public void DoBuildMinorModule(ulong buyerPlayerID, StaticString bpConfigName, MinorModuleSlot slot, bool instantBuild, bool restoration, bool consumeIndustryOnBuyer, float health, int killCount, bool checkOwnershipForBuildComplete = true)
	{
		BluePrintConfig bpConfig = Databases.GetDatabase<BluePrintConfig>().GetValue(bpConfigName);
		ModuleConfig moduleConfig = Databases.GetDatabase<ModuleConfig>().GetValue(bpConfig.ModuleName);

		if (!CanBuildMinorModule(bpConfig, consumeIndustryOnBuyer && buyerPlayerID == gameNetManager.GetLocalPlayerID()))
		{
			Diagnostics.LogError("Room.RPC_DoBuildMinorModule: cannot build minor module!");
			return;
		}

		// Consume industry of buyer
		float modulePrice = moduleConfig.GetIndustryCost();
		if (consumeIndustryOnBuyer && buyerPlayerID == gameNetManager.GetLocalPlayerID() && !Player.LocalPlayer.ConsumeIndustry(modulePrice))
		{
			Diagnostics.LogError("Room.RPC_DoBuildMinorModule: not enough resources!");
			return;
		}
		
		// Pseudo build module
		slot.IsAvailable = false;
		// The slot is marked unavailable before the module exists, so the nearest-slot choice in
		// RPC_DoBuildMinorModule skips it from now on.
		slot.UnHighlight();

		// Instantiate & init module
		GameObject obj = (GameObject)Instantiate(minorModulePfb, slot.transform.position, Quaternion.identity);
		dungeon.AddDynamicElementForScaling(obj.transform);
		
		MinorModule mm = obj.GetComponent<MinorModule>();
		mm.Init(buyerPlayerID, bpConfig, this, slot, moduleConfig.BuildDuration, !instantBuild, instantBuild, restoration, checkOwnershipForBuildComplete);
		mm.MobKillCount = killCount;
		// Tracked here so power, EMP, defense counting and per-turn damage reach this module;
		// RemoveMinorModule takes it out again.
		MinorModules.Add(mm);

		UpdateTacticalMapElementDefenses();

		// Set health after building
		if (gameNetManager.GetLocalPlayerID() == buyerPlayerID)
		{
			if (health >= 0f)
			{
				mm.HealthCpnt.SetHealth(health);
			}

			// Trigger event
			gameEventManager.TriggerModuleBuiltEvent(bpConfig);

			// GA
			GoogleAnalyticsManager googleAnalyticsManager = SingletonManager.Get<GoogleAnalyticsManager>(true);
			if (googleAnalyticsManager != null)
			{
				googleAnalyticsManager.SendBuiltModuleAnalytics(bpConfig);
			}
		}
	}

	/// <summary>
	/// Counts defenses for the tactical map: the major module counts only when its runtime type is
	/// exactly MajorModule (derived module types are not counted), plus every minor module.
	/// Example: a crystal room with two minor modules gives 2, so presence is shown.
	/// </summary>
	void UpdateTacticalMapElementDefenses()
	{
		int defenses = 0;
		if (MajorModule != null && MajorModule.GetType() == typeof(MajorModule))
		{
			defenses++;
		}
		defenses = defenses + MinorModules.Count;
		tacticalMapElement.SetModulePresence(defenses > 0);
	}
	/// <summary>
	/// Called when a minor module goes away; refreshes the map marker and the heroes' support
	/// effects, because the module count changed.
	/// </summary>
	public void RemoveMinorModule(MinorModule minorModule)
	{
		MinorModules.Remove(minorModule);

		UpdateTacticalMapElementDefenses();

		UpdateSupportEffectVFXs();
	}

	/// <summary>
	/// Clears the major module reference only; the slot's availability is not touched here.
	/// </summary>
	public void RemoveMajorModule()
	{
		MajorModule = null;

		UpdateTacticalMapElementDefenses();

		UpdateSupportEffectVFXs();
	}
	#endregion
	#region Power

	#region Room power related stuffs
	/// <summary>
	/// Power state of the room. Modules, lights, simulation descriptors and the tactical map follow
	/// it through DoPower and DoUnpower.
	/// </summary>
	public bool IsPowered { get; private set; }
	/// <summary>
	/// True while a delayed unpower is scheduled through Invoke and has not yet fired or been
	/// cancelled.
	/// </summary>
	public bool IsUnpoweringWithDelay { get; private set; }
	/// <summary>
	/// A forced power state: it bypasses the can-be-powered checks and blocks manual unpowering.
	/// </summary>
	public bool IsAutoPowered { get; private set; }
	/// <summary>
	/// Set when the forced power came from a room event; a later non-event DoAutoPower call is then
	/// ignored.
	/// </summary>
	public bool IsAutoPoweredByEvent { get; private set; }
	/// <summary>
	/// While set, DoPower and DoUnpower leave module power untouched, and support effect VFX are
	/// shown as unpowered.
	/// </summary>
	public bool SuffersEMP { get; private set; }

	// Dedicated power switch MP
	public ulong LastPowerChangePlayerID { get; private set; }
	/// <summary>
	/// Time.time of the last power or unpower; paired with LastPowerChangePlayerID for the
	/// multiplayer cooldown in CanBeUnpowered.
	/// </summary>
	public float LastPowerChangeTime { get; private set; }

	[SerializeField] private GameObject powerVFXPfb;
	[SerializeField] private GameObject powerAlternativeVFXPfb;
	[SerializeField] GameObject autoPowerVFXPfb;

	/// <summary>
	/// One particle system per VFX zone, created in Init only when autoPowerVFXPfb is set.
	/// </summary>
	ParticleSystem[] autoPowerVFXs;

	/// <summary>
	/// Range in seconds for the random delay of a delayed unpower.
	/// </summary>
	[SerializeField] float unpowerMinDelay;
	[SerializeField] float unpowerMaxDelay;

	/// <summary>
	/// Player ID stored by Unpower for the delayed call, because Invoke cannot pass arguments.
	/// </summary>
	private ulong delayedUnpowerPlayerID;

	/// <summary>
	/// Power-link VFX currently flying into this room's slots; DoPower spawns them only while this
	/// list is empty, and DoUnpower clears it.
	/// </summary>
	List<RoomPowerVFX> powerVFXs = new List<RoomPowerVFX>();

	/// <summary>
	/// Counts down once per dungeon turn through DecreaseEMPDuration; reaching 0 lifts the EMP.
	/// </summary>
	public int EmpTurnsRemaining { get; private set; }

	// Power
	public Room GetPoweringRoom(bool ignoreOpeningDoors = false, System.Collections.Generic.List<Room> alreadyCheckedRooms = null)
	{
		// Depth-first search through adjacent rooms for a powered neighbour whose own search
		// succeeds, with alreadyCheckedRooms preventing loops. The start room answers itself and
		// ends the recursion, and the result is null if no branch succeeds.
		if (IsStartRoom)
		{
			return this;
		}

		if (alreadyCheckedRooms == null)
		{
			alreadyCheckedRooms = new List<Room>();
		}
		alreadyCheckedRooms.Add(this);

		foreach (Room adjacentRoom in AdjacentRooms)
		{
			// Find door linking the 2 rooms
			bool doorBtwnThisAndAdjRoomFound = false;
			// Scans this room's doors for one that links the two rooms in either direction; null
			// entries (destroyed doors) are skipped.
			foreach (Door door in doors)
			{
				if (door == null)
				{
					continue;
				}

				if (ignoreOpeningDoors && door.IsOpening)
				{
					Diagnostics.LogWarning("Ignoring {0}", door.name);
					continue;
				}

				if ((door.Room1 == this && door.Room2 == adjacentRoom) || (door.Room2 == this && door.Room1 == adjacentRoom))
				{
					doorBtwnThisAndAdjRoomFound = true;
				}
			}

			// A neighbour joined by a door is not followed, so power only flows between rooms that
			// share no door in this room's list.
			if (doorBtwnThisAndAdjRoomFound)
			{
				continue;
			}

			if (alreadyCheckedRooms.Contains(adjacentRoom))
			{
				continue;
			}

			if (!adjacentRoom.IsPowered)
			{
				continue;
			}

			// The recursion reuses the same visited list, so each room is entered at most once per
			// top-level call.
			Room poweringRoom = adjacentRoom.GetPoweringRoom(ignoreOpeningDoors, alreadyCheckedRooms);
			if (poweringRoom != null)
			{
				return adjacentRoom;
			}
		}
		return null;
	}

	/// <summary>
	/// Validates a power request step by step, returning at the first failure; errorNotif is filled
	/// only for the power chain and dust failures. Auto-powered rooms pass once the crystal check
	/// is done, even if they are invisible, unopened or already powered.
	/// </summary>
	private bool CanBePowered(out string errorNotif, bool displayErrorNotif = false, bool checkCrystalState = true, bool checkInitialization = true,
		bool ignoreOpeningDoorsForPowerChainCheck = false, bool checkPowerChain = true)
	{
		errorNotif = null;

		if (checkCrystalState && dungeon.CurrentCrystalState != CrystalState.Plugged)
		{
			Diagnostics.Log(name + " > Cannot power room: Crystal is unplugged");
			return false;
		}

		if (IsAutoPowered)
		{
			// Always mark as poweable if forced to be powered
			return true;
		}

		if (!IsVisible)
		{
			Diagnostics.Log(name + " > Cannot power room: Invisible room");
			return false;
		}

		if (checkInitialization && !IsFullyOpened)
		{
			Diagnostics.Log(name + " > Cannot power room: Room uninitialized");
			return false;
		}

		if (IsPowered)
		{
			Diagnostics.Log(name + " > Cannot power room: Room already powered!");
			return false;
		}

		// Needs a powering room that is itself connected back to the start room through powered
		// rooms.
		if (checkPowerChain)
		{
			Room poweringRoom = GetPoweringRoom(ignoreOpeningDoorsForPowerChainCheck);
			if (poweringRoom == null || !poweringRoom.IsInPowerChain())
			{
				Diagnostics.LogError(name + " > Cannot power room: No power chain to room");
				errorNotif = AgeLocalizer.Instance.LocalizeString("%Error_PowerRoomFailPowerChain");
				if (displayErrorNotif)
				{
					dungeon.EnqueueErrorNotification(errorNotif);
				}
				return false;
			}
		}

		// The final check defers to the dungeon, which decides whether there is enough dust to
		// power one more room.
		if (!dungeon.CanPowerRoom(this))
		{
			Diagnostics.LogError(name + " > Cannot power room: Not enough dust");
			errorNotif = AgeLocalizer.Instance.LocalizeString("%Error_PowerRoomFailResources");
			if (displayErrorNotif)
			{
				dungeon.EnqueueErrorNotification(errorNotif);
			}
			return false;
		}

		return true;
	}

	/// <summary>
	/// Overload for callers that do not need the error text.
	/// </summary>
	private bool CanBePowered(bool displayErrorNotif = false, bool checkCrystalState = true, bool checkInitialization = true, bool ignoreOpeningDoorsForPowerChainCheck = false, bool checkPowerChain = true)
	{
		string dummy;
		return CanBePowered(out dummy, displayErrorNotif, checkCrystalState, checkInitialization, ignoreOpeningDoorsForPowerChainCheck, checkPowerChain);
	}

	/// <summary>
	/// Powers on behalf of the local player; the parameters are passed through unchanged to Power.
	/// </summary>
	public bool PowerByLocalPlayer(bool displayErrorNotif = true, bool checkCrystalState = true, bool consumeDust = true, bool playPowerVFX = true,
		bool syncPowerOverNetwork = true, bool checkIfCanBePowered = true, bool checkPowerChain = true)
	{
		return Power(gameNetManager.GetLocalPlayerID(), displayErrorNotif, checkCrystalState, consumeDust, playPowerVFX, syncPowerOverNetwork, checkIfCanBePowered, checkPowerChain);
	}

	/// <summary>
	/// Front door for powering: an optional local check, then either a server request (netSync) or
	/// a direct local DoPower. It returns true once the request is issued, not when the room is
	/// actually powered.
	/// </summary>
	public bool Power(ulong powerPlayerID, bool displayErrorNotif = true, bool checkCrystalState = true, bool consumeDust = true, bool playPowerVFX = true,
		bool netSync = true, bool checkIfCanBePowered = true, bool checkPowerChain = true)
	{
		// Auto-powered rooms skip the check entirely. The opening-door flag is passed as false
		// here, while DoPower passes true.
		if (checkIfCanBePowered && !IsAutoPowered && !CanBePowered(displayErrorNotif, checkCrystalState, true, false, checkPowerChain))
		{
			return false;
		}

		if (netSync)
		{
			netSyncElement.SendRPCToServer(UniqueIDRPC.Room_RequestPower, powerPlayerID, playPowerVFX, checkCrystalState, consumeDust, checkIfCanBePowered);
		}
		else
		{
			DoPower(powerPlayerID, playPowerVFX, checkCrystalState, consumeDust, checkIfCanBePowered);
		}

		return true;
	}

	/// <summary>
	/// Server re-validation; rejected requests are dropped silently, and accepted ones are
	/// broadcast to every peer.
	/// </summary>
	void RPC_RequestPower(ulong powerPlayerID, bool playPowerVFX, bool checkCrystalState, bool consumeDust, bool checkIfCanBePowered)
	{
		// !!! on server side only !!!
		if (!gameNetManager.IsServer())
		{
			Diagnostics.LogError("Room.RPC_RequestPower should only be called on server side!");
			return;
		}

		// We can receive some old power request in case of splash spammer, we need to recheck
		if (checkIfCanBePowered && !CanBePowered(false, checkCrystalState))
		{
			Diagnostics.Log("Room.RPC_RequestPower: NOPE");
			return;
		}

		// Send power to all players
		netSyncElement.SendRPCToAll(UniqueIDRPC.Room_DoPower, powerPlayerID, playPowerVFX, checkCrystalState, consumeDust, checkIfCanBePowered);
	}

	/// <summary>
	/// Runs on every peer after the server accepted the power request.
	/// </summary>
	void RPC_DoPower(ulong powerPlayerID, bool playPowerVFX, bool checkCrystalState, bool consumeDust, bool checkIfCanBePowered)
	{
		DoPower(powerPlayerID, playPowerVFX, checkCrystalState, consumeDust, checkIfCanBePowered);
	}

	/// <summary>
	/// Applies power on this peer: lights, module power, simulation tags, link VFX, state fields,
	/// dust use, events and the tutorial hook. It re-checks without the opened-state check and
	/// ignores opening doors for the chain, since the state can have changed between request and
	/// broadcast.
	/// </summary>
	public void DoPower(ulong powerPlayerID, bool playPowerVFX, bool checkCrystalState, bool consumeDust, bool checkIfCanBePowered)
	{
		if (checkIfCanBePowered && !CanBePowered(false, checkCrystalState, false, true))
		{
			Diagnostics.LogError("Room.RPC_DoPower: CANNOT BE POWERED!");
			return;
		}

		// Turn each light on
		TurnCleanLights(true);
		TurnDirtyLights(false);

		// Modules that are still being built or are dead stay unpowered and are skipped here.
		if (!SuffersEMP)
		{
			if (MajorModule != null && MajorModule.GetComponent<Health>().IsAlive() && !MajorModule.IsBuilding)
			{
				MajorModule.Power(true);
			}

			foreach (MinorModule mModule in MinorModules)
			{
				if (mModule.GetComponent<Health>().IsAlive() && !mModule.IsBuilding)
				{
					mModule.Power(true);
				}
			}
		}

		// Simulation
		if (!GetSimObj().Tags.Contains(SimulationProperties.SimDescRoomIsPowered))
		{
			// The powered descriptor is added only once; the tag check keeps repeated DoPower
			// calls from stacking it.
			AddSimDescriptor(SimulationProperties.SimDescRoomIsPowered);
		}

		// The extra descriptor marks, on this peer, a room that another player powered; it is only
		// used when split room powering is enabled in multiplayer.
		if (!IsStartRoom && powerPlayerID != gameNetManager.GetLocalPlayerID() && gameNetManager.IsMultiplayerSession()
			&& MultiplayerConfig.SplitRoomPowering && !GetSimObj().Tags.Contains(SimulationProperties.SimDescRoomIsPoweredByAnotherPlayer))
		{
			AddSimDescriptor(SimulationProperties.SimDescRoomIsPoweredByAnotherPlayer);
		}
		dungeon.RefreshSim();

		// Play powering animation & sound
		if (!IsStartRoom && playPowerVFX)
		{
			audioEmitter.PlayEvent("Master/Environment/LinkRoom");

			// The link VFX start at the powering neighbour's major slot (or its center) and fly to
			// each slot of this room, one effect per slot.
			Room poweringRoom = GetPoweringRoom();
			if (poweringRoom != null && powerVFXs.Count == 0)
			{
				Vector3 poweringRoomPos = poweringRoom.MajorModuleSlot != null ? poweringRoom.MajorModuleSlot.transform.position : poweringRoom.CenterPosition;
				GameObjectPoolManager gameObjectPoolManager = SingletonManager.Get<GameObjectPoolManager>(true);
				GameObject powerVFXObj;	
                
                // Define power VFX Pfb
                GameObject vfxPrefab = dungeon.ShipConfig.UseAlternativePulseFX ? powerAlternativeVFXPfb : powerVFXPfb;
                
				if (MajorModuleSlot != null)
				{
					powerVFXObj = gameObjectPoolManager.Instantiate(vfxPrefab, poweringRoomPos, Quaternion.identity);
					dungeon.AddDynamicElementForScaling(powerVFXObj.transform);

					RoomPowerVFX vfx = powerVFXObj.GetComponent<RoomPowerVFX>();
					vfx.Init(MajorModuleSlot);

					powerVFXs.Add(vfx);
				}

				foreach (MinorModuleSlot mSlot in MinorModuleSlots)
				{
					powerVFXObj = gameObjectPoolManager.Instantiate(vfxPrefab, poweringRoomPos, Quaternion.identity);
					dungeon.AddDynamicElementForScaling(powerVFXObj.transform);

					RoomPowerVFX vfx = powerVFXObj.GetComponent<RoomPowerVFX>();
					vfx.Init(mSlot);
					powerVFXs.Add(vfx);
				}
			}
		}

		// The state fields are set only after the VFX code, so GetPoweringRoom above ran while
		// this room still counted as unpowered.
		IsPowered = true;
		LastPowerChangePlayerID = powerPlayerID;
		LastPowerChangeTime = Time.time;

		tacticalMapElement.SetPower(true);

		UpdateSupportEffectVFXs();

		// Consume dust
		if (consumeDust)
		{
			// With consumeDust false, as in auto power, the dungeon is not notified, so the dust
			// bookkeeping for this room is not touched here.
			dungeon.NotifyRoomPowered(this, true);
		}

		gameEventManager.TriggerDungeonFIDSChangedEvent();

		// Notify UI so modules icon are updated
		if (OnRoomContentChanged != null)
		{
			OnRoomContentChanged();
		}
		if (OnRoomPowerChanged != null)
		{
			OnRoomPowerChanged(true);
		}

		if (TutorialManager.IsEnable)
		{
			IGameEventService gameEventService = Services.GetService<IGameEventService>();
			if (gameEventService != null)
			{
				gameEventService.TriggerRoomPoweredTutorialEvent();
			}
		}

	}

	/// <summary>
	/// Broadcast to every peer, so each one sets IsAutoPowered itself.
	/// </summary>
	public void AutoPower(bool power, bool isFromEvent, ulong instigatorId)
	{
		netSyncElement.SendRPCToAll(UniqueIDRPC.Room_DoAutoPower, power, isFromEvent, instigatorId);
	}

	// Sync IsAutoPowered amongst client if necessary
	void RPC_DoAutoPower(bool power, bool isFromEvent, ulong instigatorId)
	{
		DoAutoPower(power, isFromEvent, instigatorId);
	}

	/// <summary>
	/// Forces power on or off. An event-sourced auto power wins over a later non-event call, while
	/// a new event call always replaces the previous state.
	/// </summary>
	public void DoAutoPower(bool power, bool isFromEvent, ulong instigatorId, bool playPowerVFX = true)
	{
		if (!isFromEvent && (IsAutoPowered && IsAutoPoweredByEvent))
		{
			// older auto power won, do nothing
			return;
		}

		// Set before Unpower below, because CanBeUnpowered refuses while IsAutoPowered is true.
		IsAutoPowered = power;
		IsAutoPoweredByEvent = isFromEvent;

		if (power)
		{
			// An already powered room is not powered again; the dungeon is notified with false and
			// the FIDS change event is fired.
			if (IsPowered)
			{
				dungeon.NotifyRoomPowered(this, false);
				gameEventManager.TriggerDungeonFIDSChangedEvent();
			}
			else
			{
				// Powered with no notifications, no crystal check and no dust cost; the remaining
				// defaults keep network sync on.
				Power(instigatorId, false, false, false, playPowerVFX);
			}
		}
		else
		{
			// Unpowers immediately with every check off except the ship config (ignoreShipConfig
			// is false), so a ship that forbids unpowering keeps the room powered.
			Unpower(false, false, false, false, false);
		}

		// PowerVFX
		if (autoPowerVFXPfb != null)
		{
			// One particle system per VFX zone, matching the autoPowerVFXs array built in Init
			// from the same prefab test.
			foreach (ParticleSystem autoPowerVFX in autoPowerVFXs)
			{
				if (power)
				{
					autoPowerVFX.Play();
				}
				else
				{
					autoPowerVFX.Stop();
				}
			}
		}

		if (isFromEvent)
		{
			dungeon.EnqueueEventNotification(RoomEvent.AutoPower);
		}
	}

	/// <summary>
	/// Broadcast non-silently, so every peer also queues the EMP notification.
	/// </summary>
	public void ApplyEMP(bool emp, int remainingTurns)
	{
		netSyncElement.SendRPCToAll(UniqueIDRPC.Room_DoApplyEMP, emp, remainingTurns, false);
	}

	void RPC_DoApplyEMP(bool emp, int remainingTurns, bool silent)
	{
		DoApplyEMP(emp, remainingTurns, silent);
	}

	/// <summary>
	/// Changes the EMP state only on a real transition. A repeated EMP just resets the turn count,
	/// and an EMP with 0 turns changes nothing but still refreshes the VFX and may queue the
	/// notification.
	/// </summary>
	public void DoApplyEMP(bool emp, int remainingTurns, bool silent = false)
	{
		if (!emp || remainingTurns > 0)
		{
			Diagnostics.Log("EMP applied to room to: " + name);
			// Subscribing only on the off-to-on transition keeps DecreaseEMPDuration attached at
			// most once, so turns are never counted twice.
			if (SuffersEMP != emp)
			{
				SuffersEMP = emp;
				EmpTurnsRemaining = remainingTurns;

				// Add or remove the event
				if (emp)
				{
					gameEventManager.OnDungeonTurnChanged += DecreaseEMPDuration;
				}
				else
				{
					gameEventManager.OnDungeonTurnChanged -= DecreaseEMPDuration;
				}

				// apply emp on minor modules
				foreach (var module in MinorModules)
				{
					module.ApplyEMP(emp);
				}

				// apply emp on major module
				if (HasNormalMajorModule)
				{
					MajorModule.ApplyEMP(emp);
				}
			}
			// Room was already hit with EMP, just update remaining turns
			else if (emp)
			{
				EmpTurnsRemaining = remainingTurns;
			}
		}

		UpdateSupportEffectVFXs();

		// Trigger event 
		if (emp && !silent)
		{
			dungeon.EnqueueEventNotification(RoomEvent.EMP);
		}
	}

	/// <summary>
	/// Example: EmpTurnsRemaining 2 becomes 1 on the next turn and 0 on the one after, which
	/// broadcasts ApplyEMP(false, 0) and unsubscribes this handler on every peer.
	/// </summary>
	private void DecreaseEMPDuration()
	{
		EmpTurnsRemaining--;
		if (EmpTurnsRemaining == 0)
		{
			ApplyEMP(false, 0); // remove from all
		}
	}

	/// <summary>
	/// Checks run in order: visibility, opened state, the ship config, current power, crystal
	/// state, the cooldown against other players, ownership of the last change, and finally forced
	/// power. The defaults used by RequestUnpower and DoUnpower check none of the optional rules.
	/// </summary>
	private bool CanBeUnpowered(bool checkCrystalState = false, bool checkPoweringPlayer = false, bool checkPowerChangeCooldown = false, bool ignoreShipConfig = true, bool displayError = true)
	{
		if (!IsVisible)
		{
			Diagnostics.Log(name + " > Cannot unpower room: Invisible room");
			return false;
		}

		if (!IsFullyOpened)
		{
			Diagnostics.Log(name + " > Cannot unpower room: Room uninitialized");
			return false;
		}

		if (!ignoreShipConfig && dungeon.ShipConfig.ForbidUnpower)
		{
			if (displayError)
			{
				dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_UnPowerRoomFailShipConfig"));
			}
			return false;
		}

		if (!IsPowered)
		{
			Diagnostics.Log(name + " > Cannot unpower room: Room already unpowered!");
			return false;
		}

		if (checkCrystalState && dungeon.CurrentCrystalState != CrystalState.Plugged)
		{
			Diagnostics.Log(name + " > Cannot unpower room: Crystal is unplugged");
			return false;
		}

		// The cooldown only applies when the last change came from another player. Example: with a
		// 2 s cooldown and their change at Time.time 10, unpowering stays blocked up to and
		// including 12.
		if (checkPowerChangeCooldown && LastPowerChangePlayerID != gameNetManager.GetLocalPlayerID() && (Time.time <= LastPowerChangeTime + MultiplayerConfig.RoomPowerChangeCooldown))
		{
			if (displayError)
			{
				dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_UnPowerRoomFailCooldown"));
			}
			return false;
		}

		// Player doesn't owns power change
		if (checkPoweringPlayer && LastPowerChangePlayerID != gameNetManager.GetLocalPlayerID())
		{
			// In split powering, only the player who made the last power change may unpower the
			// room.
			if (displayError)
			{
				dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_UnPowerRoomFailNotPowerer"));
			}
			return false;
		}

		if (IsAutoPowered)
		{
			if (displayError)
			{
				dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_UnPowerRoomFailForcedPower"));
			}
			return false;
		}

		return true;
	}

	/// <summary>
	/// Player-driven unpower: the crystal and ship config are always checked, and the ownership and
	/// cooldown rules are added only in multiplayer when they are configured (cooldown greater than
	/// 0).
	/// </summary>
	public bool UnpowerByPlayer()
	{
		bool checkPoweringPlayer = false;
		bool checkPowerChangeCooldown = false;
		if (gameNetManager.IsMultiplayerSession())
		{
			checkPoweringPlayer = MultiplayerConfig.SplitRoomPowering;
			checkPowerChangeCooldown = MultiplayerConfig.RoomPowerChangeCooldown > 0;
		}

		// The local player's ID is recorded as the unpowering player, for later cooldown and
		// ownership checks.
		return Unpower(false, true, checkPoweringPlayer, checkPowerChangeCooldown, false, true, gameNetManager.GetLocalPlayerID());
	}

	/// <summary>
	/// Validates, then either schedules a random-delay unpower or requests one at once. It returns
	/// true when the unpower is scheduled or requested, not when it is done.
	/// </summary>
	public bool Unpower(bool delay = false, bool checkCrystalState = false, bool checkPoweringPlayer = false, bool checkPowerChangeCooldown = false,
		bool ignoreShipConfig = true, bool displayError = true, ulong unpowerPlayerID = 0)
	{
		if (!CanBeUnpowered(checkCrystalState, checkPoweringPlayer, checkPowerChangeCooldown, ignoreShipConfig, displayError))
		{
			return false;
		}

		IsUnpoweringWithDelay = delay;

		if (delay)
		{
			delayedUnpowerPlayerID = unpowerPlayerID;
			// A pending delayed unpower is not restarted, but delayedUnpowerPlayerID above is
			// overwritten with the newest caller's ID.
			if (!IsInvoking("DelayedUnpower"))
			{
				Invoke("DelayedUnpower", RandomGenerator.RangeFloat(unpowerMinDelay, unpowerMaxDelay));
			}
		}
		else
		{
			RequestUnpower(unpowerPlayerID);
		}

		return true;
	}

	/// <summary>
	/// Called when power returns through a neighbour, so a pending delayed unpower never fires.
	/// </summary>
	void CancelDelayedUnpower()
	{
		if (IsInvoking("DelayedUnpower"))
		{
			CancelInvoke("DelayedUnpower");
		}

		IsUnpoweringWithDelay = false;
	}

	/// <summary>
	/// The Invoke target scheduled by Unpower; it clears the flag before the request.
	/// </summary>
	void DelayedUnpower()
	{
		IsUnpoweringWithDelay = false;
		RequestUnpower(delayedUnpowerPlayerID);
	}

	/// <summary>
	/// Re-checks with the defaults before sending, because the state may have changed during a
	/// delay.
	/// </summary>
	void RequestUnpower(ulong unpowerPlayerID)
	{
		if (!CanBeUnpowered())
		{
			Diagnostics.LogWarning("Room.DoUnpower: NOPE!");
			return;
		}

		netSyncElement.SendRPCToServer(UniqueIDRPC.Room_RequestUnpower, unpowerPlayerID);
	}

	/// <summary>
	/// Server re-validation, then a broadcast to every peer.
	/// </summary>
	void RPC_RequestUnpower(ulong unpowerPlayerID)
	{
		// !!! on server side only !!!
		if (!gameNetManager.IsServer())
		{
			Diagnostics.LogError("Room.RPC_RequestUnpower should only be called on server side!");
			return;
		}

		if (!CanBeUnpowered())
		{
			Diagnostics.LogWarning("Room.RPC_RequestUnpower: NOPE!");
			return;
		}

		netSyncElement.SendRPCToAll(UniqueIDRPC.Room_DoUnpower, unpowerPlayerID);
	}

	void RPC_DoUnpower(ulong unpowerPlayerID)
	{
		DoUnpower(unpowerPlayerID);
	}

	/// <summary>
	/// Applies the unpower on this peer. Dirty lights are used while the crystal is plugged, low
	/// lights otherwise, with their intensity following occupancy. Modules are switched off unless
	/// an EMP holds them, both power descriptors are removed, link VFX are removed, and events
	/// fire.
	/// </summary>
	public void DoUnpower(ulong unpowerPlayerID)
	{
		// Double check, maybe another player already unpowered the room
		if (!CanBeUnpowered())
		{
			Diagnostics.LogError("Room.RPC_DoUnpower: CANNOT BE UNPOWERED! (shouldn't happen)");
			return;
		}

		// Turn dirty lights on
		if (dungeon.CurrentCrystalState == CrystalState.Plugged)
		{
			TurnCleanLights(false);
			TurnDirtyLights(true);
			ToggleDirtyLightsIntensity(IsOccupied());
		}
		else
		{
			// Crystal is unplugged, use "low" lights
			TurnCleanLights(false);
			TurnLowLights(true);
			ToggleLowLightsIntensity(IsOccupied());
		}

		// Unlike DoPower, modules that are still building are also switched off here; only dead
		// ones are skipped.
		if (!SuffersEMP)
		{
			if (MajorModule != null && MajorModule.GetComponent<Health>().IsAlive())
			{
				MajorModule.Power(false);
			}

			foreach (MinorModule mModule in MinorModules)
			{
				if (mModule.GetComponent<Health>().IsAlive())
				{
					mModule.Power(false);
				}
			}
		}

		// Simulation
		RemoveSimDescriptor(SimulationProperties.SimDescRoomIsPowered);
		RemoveSimDescriptor(SimulationProperties.SimDescRoomIsPoweredByAnotherPlayer);
		dungeon.RefreshSim();

		// Remove power VFXs
		if(powerVFXs != null) 
		{
			foreach (RoomPowerVFX vfx in powerVFXs)
			{
				if (vfx != null && vfx.gameObject != null && vfx.gameObject.activeSelf)
				{
					vfx.SelfDestruct();
				}
			}
			// Cleared after destroying, so the next DoPower spawns a fresh set of link VFX.
			powerVFXs.Clear();
		}
		if (MajorModuleSlot != null)
		{
			MajorModuleSlot.StopPowerVFX();
		}
		foreach (MinorModuleSlot slot in MinorModuleSlots)
		{
			slot.StopPowerVFX();
		}

		// Play unpower sound
		if (audioEmitter != null)
		{
			audioEmitter.PlayEvent("Master/Environment/UnLinkRoom");
		}

		IsPowered = false;
		LastPowerChangePlayerID = unpowerPlayerID;
		LastPowerChangeTime = Time.time;

		// Always notified here, whereas DoPower notifies only when dust is consumed.
		dungeon.NotifyRoomPowered(this, false);

		tacticalMapElement.SetPower(false);

		UpdateSupportEffectVFXs();

		gameEventManager.TriggerDungeonFIDSChangedEvent();

		// Notify UI so modules icon are updated
		if (OnRoomContentChanged != null)
		{
			OnRoomContentChanged();
		}
		if (OnRoomPowerChanged != null)
		{
			OnRoomPowerChanged(false);
		}
	}

	/// <summary>
	/// Reacts to a neighbour's power change. Regaining power through the chain cancels a pending
	/// delayed unpower. On the server, losing the last powering neighbour schedules a delayed
	/// unpower of this room and of any powered neighbour that is cut off from the start room.
	/// </summary>
	public void OnAdjacentRoomPowerChanged(bool isAdjacentRoomPowered)
	{
		if (isAdjacentRoomPowered && IsInPowerChain())
		{
			CancelDelayedUnpower();
		}

		// Comparing with this room's own state: a neighbour powering a room that is already
		// powered, or unpowering one that is already off, needs no further work.
		if (IsPowered == isAdjacentRoomPowered)
		{
			// Same power state, nothing to do
			return;
		}

		if (gameNetManager.IsServerOrSinglePlayer())
		{
			// Still powered by another room?
			if (!isAdjacentRoomPowered)
			{
				// Still have default power from another room?
				if (GetPoweringRoom() == null)
				{
					// Delayed, no checks, ship config not ignored and no error display, so the
					// cascade unpowers rooms one by one after random delays.
					Unpower(true, false, false, false, false, false);
				}
				if (dungeon.CurrentCrystalState == CrystalState.Plugged)
				{
					// Try to unpower other non powering rooms?
					foreach (Room adjRoom in AdjacentRooms)
					{
						// Auto-powered neighbours are left alone, as are neighbours still linked
						// to the start room.
						if (adjRoom.IsPowered && !adjRoom.IsAutoPowered && !adjRoom.IsInPowerChain())
						{
							adjRoom.Unpower(true);
						}
					}
				}
			}
			else
			{
				CancelDelayedUnpower();
			}
		}
	}

	/// <summary>
	/// True if this room is the start room, or is powered and reaches the start room through
	/// powered adjacent rooms. It is a depth-first search sharing one visited list and, unlike
	/// GetPoweringRoom, it ignores doors.
	/// </summary>
	public bool IsInPowerChain(System.Collections.Generic.List<Room> checkedRoom = null)
	{
		if (checkedRoom == null)
		{
			checkedRoom = new System.Collections.Generic.List<Room>();
		}
		// Added before the start-room test, so every room the search touches counts as visited.
		checkedRoom.Add(this);

		if (IsStartRoom)
		{
			return true;
		}

		if (!IsPowered)
		{
			return false;
		}

		foreach (Room n in AdjacentRooms)
		{
			if (!checkedRoom.Contains(n) && n.IsInPowerChain(checkedRoom))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Toggles power from a player action. A powered room is unpowered; an unpowered one is powered
	/// together with every unpowered room on the shortest path to an already powered room. The
	/// start room cannot change and always reports success.
	/// </summary>
	public bool TogglePower()
	{
		if (IsStartRoom)
		{
			// can't unpower start rooms
			return true;
		}

		if (IsPowered)
		{
			UnpowerByPlayer();
		}
		else
		{
			List<Room> currentPowerPath = new List<Room>();
			List<List<Room>> foundPowerPaths = new List<List<Room>>();

			Dungeon dgn = SingletonManager.Get<Dungeon>(true);

			// Remaining capacity is the dungeon's powered-room limit minus the rooms already
			// powered. Example: a limit of 10 with 8 powered allows a path of 2 new rooms.
			int providerCapability = dgn.GetMaxPoweredRoomCount() - dgn.PoweredRooms.Count;
			string errorMessage;

			// Find power chain
			if (FindPowerPath(ref foundPowerPaths, ref currentPowerPath, providerCapability, true, out errorMessage))
			{
				// Choose best power path
				List<Room>[] sortedPowerPaths = foundPowerPaths.OrderBy(p => p.Count).ToArray();
				// Paths are sorted by length, so the fewest new rooms are powered; for equal
				// lengths the first found is kept.
				List<Room> powerPath = sortedPowerPaths[0];

				// Power rooms from near to this one
				for (int i = powerPath.Count - 1; i >= 0; i--)
				{
					// Paths list this room first and the room next to the powered end last, so
					// iterating backwards powers each room after the neighbour it connects to.
					Room powerRoom = (Room)powerPath[i];
					if (!powerRoom.IsPowered)
					{
						// The power chain check is off (last argument false), since FindPowerPath
						// already proved the path; dust is still consumed and the request still
						// goes through the server.
						powerRoom.PowerByLocalPlayer(false, true, true, true, true, true, false);
					}
				}
			}
			else if (errorMessage != null)
			{
				// Reached only when no path was found and a message exists; with no message the
				// method falls through and returns true.
				dungeon.EnqueueErrorNotification(errorMessage);
				return false;
			}
		}
		return true;
	}

	// Find a power chain to this room, store result in powerPath
	bool FindPowerPath(ref List<List<Room>> powerPaths, ref List<Room> currentPowerPath, int poweringCapability, bool isFirstRoom, out string errorMessage)
	{
		// Recursive depth-first search. It reaches powered, non-auto rooms through doorless
		// neighbours, spending one unit of capacity per room that needs power, and adds every
		// complete path to powerPaths. Example: capacity 1, this room unpowered (1 becomes 0),
		// neighbour powered, gives the path [this].
		errorMessage = null;

		// this room is powered, path found
		if (IsPowered && !IsAutoPowered)
		{
			// The powered room itself is not in the stored path, so only rooms that still need
			// power are listed.
			powerPaths.Add(currentPowerPath);
			return true;
		}

		// Running out of power without finding path to powered room
		if ((poweringCapability == 0) && !IsAutoPowered)
		{
			// Auto-powered rooms cost nothing, so they are allowed at 0 capacity.
			errorMessage = AgeLocalizer.Instance.LocalizeString("%Error_PowerRoomFailResources");
			return false;
		}

		// The chain check is off here because the search itself builds the chain; the checks
		// skipped for auto-powered rooms stay skipped.
		if (!CanBePowered(out errorMessage, false, true, true, false, false))
		{
			return false;
		}

		currentPowerPath.Add(this);

		// Each unpowered room in the path uses one unit of capacity; auto-powered rooms pass it on
		// unchanged.
		int newPoweringCapability = IsAutoPowered ? poweringCapability : poweringCapability - 1;

		for (int i = 0; i < AdjacentRooms.Count; i++)
		{
			Room adjacentRoom = AdjacentRooms[i];

			if (adjacentRoom.IsVisible && !currentPowerPath.Contains(adjacentRoom) && IsConnectedTo(adjacentRoom))
			{
				// Each branch gets its own copy of the path, so sibling branches never see each
				// other's rooms; errorMessage ends up holding the result of the last branch tried.
				List<Room> newCurrentPowerPath = new List<Room>(currentPowerPath);
				adjacentRoom.FindPowerPath(ref powerPaths, ref newCurrentPowerPath, newPoweringCapability, false, out errorMessage);
			}
		}

		// A sub-room found a valid path - the PowerPath parameter contains the full path so we don't need to add anything
		if (!isFirstRoom)
		{
			return false;
		}

		// Only the top-level call reports success, which is true when any branch stored a path.
		return powerPaths.Count != 0;
	}

	// Returns false if locked by door
	bool IsConnectedTo(Room otherRoom)
	{
		// Connected means adjacent with no door between the two rooms, checked in the other room's
		// door list. A room that is not adjacent returns false too.
		for (int i = 0; i < AdjacentRooms.Count; i++)
		{
			if (AdjacentRooms[i] == otherRoom)
			{
				for (int j = 0; j < otherRoom.doors.Count; j++)
				{
					Door door = otherRoom.doors[j];
					if (door != null)
					{
						if ((door.Room1 == this && door.Room2 == otherRoom) || (door.Room2 == this && door.Room1 == otherRoom))
						{
							return false;
						}
					}
				}
				return true;
			}
		}
		return false;
	}

	#endregion
	#endregion

	#region Building
	public Vector3 Size { get; private set; }
	/// <summary>
	/// Neighbour graph used by every power search and by depth propagation.
	/// </summary>
	public List<Room> AdjacentRooms { get; set; }
	public List<CleanLight> CleanLights { get { return cleanLights; } }
	public bool IsVisible { get; private set; }
	public bool IsFullyOpened { get; private set; }
	public bool WasAlreadyOpen { get; private set; }

	/// <summary>
	/// Position of the door this room was opened through; TurnCleanLights passes it to the dungeon
	/// with the powerable props.
	/// </summary>
	private Vector3 openDoorPosition;
	/// <summary>
	/// Distance from the origin room in rooms; -1 means not yet assigned (set in Awake).
	/// </summary>
	public int Depth { get; set; }
	public bool IsStartRoom { get; set; }
	public List<Mob> Mobs { get; private set; }
	public List<Hero> Heroes { get; private set; }
	public List<NPC> NPCs { get; private set; }

	[SerializeField]
	private bool needLights = true;
	public bool NeedLights { get { return needLights; } }

	/// <summary>
	/// -1 means not yet chosen; GetWallsTileSetVariance picks and caches it on first use.
	/// </summary>
	private int wallsTileSetVariance = -1;
	/// <summary>
	/// Set in Open from the dungeon's open-room count just before this room is added to it.
	/// </summary>
	public int OpeningIndex { get; set; }

	#endregion

	#region Components
	[SerializeField] private GameObject majorModulePfb;
	[SerializeField] private GameObject crystalPfb;
	[SerializeField] private GameObject artifactPfb;
	[SerializeField] private GameObject stelePfb;
	[SerializeField] private GameObject dustFactoryPfb;
	[SerializeField] private GameObject cryoCapsulePfb;
	[SerializeField] private GameObject minorModulePfb;
	[SerializeField] private GameObject crystalModuleSlotPfb;
	[SerializeField] private Transform[] testProps;

	/// <summary>
	/// Door chosen by SelectDoorFromRoomAngle or by the fallback in GetSelectedDoor.
	/// </summary>
	private Door selectedDoor;

	private Dungeon dungeon;
	private AudioEmitter audioEmitter;
	private IGameEventService gameEventManager;

	/// <summary>
	/// The three light sets: clean lights show a powered room, dirty lights an unpowered room while
	/// the crystal is plugged, low lights an unpowered room while it is unplugged.
	/// </summary>
	private DirtyLight[] dirtyLights;
	private List<CleanLight> cleanLights;
	private LowLight[] lowLights;
	/// <summary>
	/// Can hold null entries for doors destroyed later; loops skip them, and RemoveOpenedDoors
	/// purges them.
	/// </summary>
	private List<Door> doors;
	private FloorTile[] floorTiles;
	private VFXZone[] vfxZones;

	/// <summary>
	/// Child sprite animations with this tag are collected in Init as the room's powerable props.
	/// </summary>
	private readonly StaticString poweredPropsTag = "PropsPoweredRoom";

	private GameNetworkManager gameNetManager;
	ParticleSystem[] fogOfWarVFXs;
	ParticleSystem[] toxicCloudVFXs;
	[SerializeField] GameObject vfxZonePfb;
	[SerializeField] GameObject fogOfWarVFXPfb;
	[SerializeField] GameObject toxicCloudVFXPfb;
	/// <summary>
	/// Cached in Init and passed to the dungeon each time clean lights are turned on in a non-start
	/// room.
	/// </summary>
	SpriteAnimationRuntime2[] powerableProps;
	#endregion

	#region Targetable
	public AITarget AITarget { get { return aiTarget; } }
	AITarget aiTarget;
	#endregion

	#region Loot
	public int DustLootAmount { get; private set; }
	#endregion

	#region Events
	public RoomEvent StaticRoomEvent { get; set; }
	public bool ForbidDungeonEvent { get; set; }
	#endregion

	#region Markers
	private struct RoomMarker
	{
		public OffscreenMarker Marker;
		public int Priority;
		public AnimationClip Anim;
		public bool AlwaysVisible;
	}

	[SerializeField] private OffscreenMarker.OffscreenMarkerData waveIconData;

	/// <summary>
	/// Kept sorted by descending priority in AddNewMarker, so index 0 is the marker shown when the
	/// room is safe.
	/// </summary>
	private List<RoomMarker> notificationMarkersPriorities;
	#endregion

	#region Net sync
	private UniqueIDNetSyncElement netSyncElement;
	#endregion

	#region Tactical map
	[SerializeField] private RoomTacticalMapElement tacticalMapElement;
	#endregion

	#region Selection
	/// <summary>
	/// Set by AddNewMarker, consumed once in the next Update, so several markers added in one frame
	/// cause a single visibility pass.
	/// </summary>
	bool updateMarkersVisibility;

	private RoomForMoveSelectable selectableForMove;
	public RoomForMoveSelectable SelectableForMove { get { return selectableForMove; } }

	private RoomForBuildSelectable selectableForBuild;
	public RoomForBuildSelectable SelectableForBuild { get { return selectableForBuild; } }
	#endregion

	#region Modules
	/// <summary>
	/// The crystal, artifact and stele do not count as a major module here.
	/// </summary>
	public int ModulesCount { get { return MinorModules.Count + (HasNormalMajorModule ? 1 : 0); } }
	/// <summary>
	/// True for a major module that is not the crystal, an Artifact or a Stele; EMP and
	/// ModulesCount use it.
	/// </summary>
	public bool HasNormalMajorModule { get { return MajorModule != null && !MajorModule.IsCrystal && !(MajorModule is Artifact) && !(MajorModule is Stele); } }
	#endregion

	#region Center position
	public Vector3 CenterPosition { get; private set; }
	#endregion

	#region Surface
	public float FloorSurface { get; private set; }
	#endregion

	#region Utils
	/// <summary>
	/// Size also drives the camera zone and the selectable areas set in Open, so it must be set
	/// before Open.
	/// </summary>
	public void SetSize(Vector3 size)
	{
		Size = size;

		tacticalMapElement.Init(this);
	}

	/// <summary>
	/// Only recruited heroes count, so a room holding only unrecruited heroes is treated as empty
	/// for lights and marker visibility.
	/// </summary>
	public bool IsOccupied()
	{
		// Check hero presence.
		for (int i = 0 ; i < Heroes.Count ; i++)
		{
			if (Heroes[i].IsRecruited)
			{
				return true;
			}
		}

		// Room is not occupied by recruited hero.
		return false;
	}

	public bool ShouldDisplayMobs()
	{
		return IsPowered || IsOccupied();
	}

	#endregion

	#region Unity event functions
	/// <summary>
	/// Set by mob and NPC entry and exit so the dungeon simulation is refreshed at most once per
	/// frame, in LateUpdate.
	/// </summary>
	bool needSimRefreshOnLateUpdate;

	/// <summary>
	/// Caches components and singletons, and creates the door list early so doors can be added
	/// before Init runs.
	/// </summary>
	protected override void Awake() 
	{
		base.Awake();

		audioEmitter = GetComponent<AudioEmitter>();
		netSyncElement = GetComponent<UniqueIDNetSyncElement>();
		selectableForMove = GetComponent<RoomForMoveSelectable>();
		selectableForBuild = GetComponent<RoomForBuildSelectable>();
		gameEventManager = Services.GetService<IGameEventService>();

		dungeon = SingletonManager.Get<Dungeon>(true);
		gameNetManager = SingletonManager.Get<GameNetworkManager>(true);

		doors = new List<Door>();
		Depth = -1;
	}

	/// <summary>
	/// One-time setup after the dungeon has placed the room: it creates the occupant and module
	/// lists, measures the floor, keeps a random subset of the module slots and destroys the rest,
	/// caches lights and props, builds VFX zones and subscribes to dungeon events.
	/// </summary>
	public void Init()
	{
		GameConfig gameConfig = GameConfig.GetGameConfig();

		MinorModules = new List<MinorModule>();
		Mobs = new List<Mob>();
		Heroes = new List<Hero>();
		NPCs = new List<NPC>();

		notificationMarkersPriorities = new List<RoomMarker>();

		floorTiles = GetComponentsInChildren<FloorTile>();
		foreach (FloorTile floorTile in floorTiles)
		{
			floorTile.Init(this);
		}

		// Compute surface FloorSurface
		FloorSurface = 0f;
		foreach (FloorTile floorTile in floorTiles)
		{
			// FloorSurface is the sum of tile areas. Example: two tiles of 2 by 3 and 4 by 1 give
			// 6 + 4 = 10.
			FloorSurface += (floorTile.Width * floorTile.Height);
		}

		// Cache interactable elements of the room
		SpriteAnimationRuntime2[] rawPropsList = GetComponentsInChildren<SpriteAnimationRuntime2>();
		List<SpriteAnimationRuntime2> powerableProps = new List<SpriteAnimationRuntime2>();
		for (int i = 0; i < rawPropsList.Length; ++i)
		{
			if (rawPropsList[i].CompareTag(poweredPropsTag))
			{
				powerableProps.Add(rawPropsList[i]);
			}
		}
		this.powerableProps = powerableProps.ToArray();

		// Major module slot
		List<MajorModuleSlot> majorModuleSlots = new List<MajorModuleSlot>(GetComponentsInChildren<MajorModuleSlot>());

		if (majorModuleSlots.Count > 0)
		{
			// The start room always keeps a major slot; other rooms keep one with the configured
			// probability, tested against a random value.
			if (IsStartRoom || RandomGenerator.Value() <= gameConfig.RoomMajorModuleSlotProbability.GetValue(this))
			{
				// One candidate is picked at random; the destroy loop below runs over what is left
				// in the candidate list.
				MajorModuleSlot = majorModuleSlots.PullRandom();
				MajorModuleSlot.Init(this);
				
				dungeon.MajorModuleSlotCount++;
			}
		}
		// Logged when a start room had no major slot candidate.
		if (IsStartRoom && MajorModuleSlot == null)
		{
			Diagnostics.LogError("No major module slot in start room!");
		}

		// Destroy unused slots
		foreach (MajorModuleSlot ms in majorModuleSlots)
		{
			DestroyImmediate(ms.gameObject);
		}

		// Minor module slot
		MinorModuleSlots = new List<MinorModuleSlot>();
		List<MinorModuleSlot> minorModuleSlots = new List<MinorModuleSlot>(GetComponentsInChildren<MinorModuleSlot>());
		if (minorModuleSlots.Count > 0)
		{
			if (RandomGenerator.Value() <= gameConfig.RoomMinorModuleSlotProbability.GetValue(this))
			{
				MinorModuleSlot minorModuleSlot;
				// The slot count is a random float between the configured bounds, rounded half
				// away from zero. Example: a draw of 2.5 gives 3, then the cap below limits it to
				// the candidates found (3 becomes 2 if only 2 exist).
				int nMinorModuleSlot = RandomGenerator.RangeFloat(gameConfig.RoomMinorModuleSlotCountMin.GetValue(this), gameConfig.RoomMinorModuleSlotCountMax.GetValue(this)).RoundHalfAwayFromZeroToInt();
				nMinorModuleSlot = Mathf.Min(nMinorModuleSlot, minorModuleSlots.Count);
				for (int iMinorModule = 0; iMinorModule < nMinorModuleSlot; iMinorModule++)
				{
					minorModuleSlot = minorModuleSlots.PullRandom();
					minorModuleSlot.Init(this);
					MinorModuleSlots.Add(minorModuleSlot);

					dungeon.MinorModuleSlotCount++;
				}
			}
		}

		// Destroy unused slots
		foreach (MinorModuleSlot mms in minorModuleSlots)
		{
			DestroyImmediate(mms.gameObject);
		}

		// Crystal module slot
		CrystalModuleSlots = new List<CrystalModuleSlot>();
		
		// Light sets are read after the slots were destroyed, so lights under those slot objects
		// are not collected.
		dirtyLights = GetComponentsInChildren<DirtyLight>();
		cleanLights = new List<CleanLight>(GetComponentsInChildren<CleanLight>());
		lowLights = GetComponentsInChildren<LowLight>();

		// Cache ai target ref
		aiTarget = GetComponent<AITarget>();

		foreach (CleanLight lgt in cleanLights)
		{
			lgt.Init();
		}

		// Parent
		RoomElement roomElt = GetComponent<RoomElement>();
		if (roomElt != null)
		{
			roomElt.SetParentRoom(this);
		}

		// Center position
		RoomCenter roomCenter = GetComponentInChildren<RoomCenter>();
		// A RoomCenter child sets the center used for builds, markers and VFX; without one the
		// room's own position is used.
		if (roomCenter != null)
		{
			CenterPosition = roomCenter.transform.position;
		}
		else
		{
			CenterPosition = transform.position;
		}

		// The crystal subscription keeps lights and doors in step with the crystal phase; the
		// content subscription refreshes marker visibility.
		dungeon.OnCrystalStateChanged += Dungeon_OnCrystalStateChanged;
		OnRoomContentChanged += UpdateMarkersVisibility;

		vfxZones = GetComponentsInChildren<VFXZone>();
		// Without authored zones, one default zone is built to the size of the room's box
		// collider, so the arrays below always have at least one entry.
		if(vfxZones.Length == 0)
		{
			GameObject vfxZoneObj = GameObject.Instantiate(vfxZonePfb, transform.position, Quaternion.identity) as GameObject;
			(vfxZoneObj.GetComponent<Collider>() as BoxCollider).size = (GetComponent<Collider>() as BoxCollider).size;
			vfxZoneObj.transform.localScale = Vector3.one;
			VFXZone vfx = vfxZoneObj.GetComponent<VFXZone>();
			vfx.DefaultSize = true;

			vfxZones = new VFXZone[] { vfx };
		}
		foreach (VFXZone vfx in vfxZones)
		{
			vfx.transform.parent = transform;
		}

		// One fog and one toxic-cloud particle system per zone, in zone order; Update reads index
		// 0 as the state of the whole set.
		fogOfWarVFXs = new ParticleSystem[vfxZones.Length];
		for (int i = 0; i < vfxZones.Length; i++)
		{
			fogOfWarVFXs[i] = vfxZones[i].AdaptVFXToRoom(fogOfWarVFXPfb);
		}

		toxicCloudVFXs = new ParticleSystem[vfxZones.Length];
		for (int i = 0; i < vfxZones.Length; i++)
		{
			toxicCloudVFXs[i] = vfxZones[i].AdaptVFXToRoom(toxicCloudVFXPfb);
		}

		if (autoPowerVFXPfb != null)
		{
			autoPowerVFXs = new ParticleSystem[vfxZones.Length];
			for (int i = 0; i < vfxZones.Length; i++)
			{
				autoPowerVFXs[i] = vfxZones[i].AdaptVFXToRoom(autoPowerVFXPfb, true);
			}
		}

		// Per-turn module damage is wired up only when the dungeon property is non-zero at init
		// time.
		if (dungeon.GetSimPropertyValue(SimulationProperties.ModuleDamagePerTurn) != 0f)
		{
			gameEventManager.OnDungeonTurnChanged += GameEventManager_OnDungeonTurnChanged;
		}
	}

	/// <summary>
	/// Each turn in a powered non-start room, modules owned by the local player get health changed
	/// by the negated ModuleDamagePerTurn, reduced by defense: value × (1 − d/(d+100)). Example:
	/// property −10 and defense 100 give 10 × 0.5 = 5; defense 0 gives the full 10.
	/// </summary>
	void GameEventManager_OnDungeonTurnChanged()
	{
		if (IsPowered && !IsStartRoom)
		{
			float shipWeaponsStrength = -dungeon.GetSimPropertyValue(SimulationProperties.ModuleDamagePerTurn);

			for (int i = 0; i < MinorModules.Count; i++)
			{
				if (MinorModules[i].HealthCpnt != null && MinorModules[i].NetSyncElement.IsOwnedByLocalPlayer())
				{
					float defense = MinorModules[i].GetSimPropertyValue(SimulationProperties.Defense);
					MinorModules[i].HealthCpnt.AddHealth(shipWeaponsStrength * (1 - defense / (defense + 100)));
				}
			}

			// Hit major module if any
			if (MajorModule != null && MajorModule.HealthCpnt != null && MajorModule.NetSyncElement.IsOwnedByLocalPlayer())
			{
				float defense = MajorModule.GetSimPropertyValue(SimulationProperties.Defense);
				MajorModule.HealthCpnt.AddHealth(shipWeaponsStrength * (1 - defense / (defense + 100)));
			}
		}
	}

	#endregion

	#region Visual initializers
	/// <summary>
	/// Loot is a rounded random amount capped by what the dungeon has left. Example: 5 remaining
	/// and a draw of 7.5 (rounded to 8) give 5.
	/// </summary>
	public void SetDustLootAmount(int remainingDungeonDustLootAmount)
	{
		GameConfig gameConfig = GameConfig.GetGameConfig();
		DustLootAmount = Mathf.Min(remainingDungeonDustLootAmount,
			RandomGenerator.RangeFloat(gameConfig.RoomDustLootMin.GetValue(this), gameConfig.RoomDustLootMax.GetValue(this)).RoundHalfAwayFromZeroToInt());

	}
	#endregion

	#region Doors
	/// <summary>
	/// Re-creates the list if needed, because doors can be added before Awake.
	/// </summary>
	public void AddDoor(Door door)
	{
		if (doors == null)
		{
			doors = new List<Door>();
		}
		doors.Add(door);
	}
	#endregion

	#region Depth
	/// <summary>
	/// Relaxes depths outward: a neighbour whose depth is unset or larger gets Depth + 1 and
	/// propagates further. A neighbour already at the same or a smaller depth stops that branch,
	/// which ends the recursion on loops.
	/// </summary>
	public void PropagateDepth(bool checkMaxDepth = true)
	{
		int nextDepth = Depth + 1;
		foreach (Room n in AdjacentRooms)
		{
			if (n == null)
			{
				continue;
			}

			if (n.Depth >= 0 && n.Depth <= nextDepth)
			{
				// continue, already has a smaller depth
				continue;
			}

			n.Depth = nextDepth;

			// Tracks the deepest depth seen on the dungeon when asked.
			if (checkMaxDepth && nextDepth > dungeon.MaxDepth)
			{
				dungeon.MaxDepth = nextDepth;
			}

			n.PropagateDepth(checkMaxDepth);
		}
	}
	#endregion

	#region Heroes
	/// <summary>
	/// Registers a hero. A duplicate entry is ignored, and the hero is first removed from its
	/// previous room, so it is listed in at most one room through this path. Lights, map,
	/// simulation, AI, events and the exit-room hook are then updated.
	/// </summary>
	public void OnHeroEnter(Hero hero)
	{
		if (Heroes.Contains(hero))
		{
			return;
		}
			
		// verify that the hero already didn't exited another room		
		_previousRoom = hero.RoomElement.ParentRoom;
		// Scratch field shared by the three enter methods; it only holds a value during the call.
		if (_previousRoom != null)
		{
			_previousRoom.OnHeroExit(hero);
		}

		Heroes.Add(hero);

		tacticalMapElement.SetHeroPresence(true);

		// Only recruited heroes light an unpowered room.
		if (hero.IsRecruited)
		{
			UpdateLightsOnHeroEnter();
		}

		if (OnRoomContentChanged != null)
		{
			OnRoomContentChanged();
		}

		AddSimChild(hero);

		if (!hero.IsUsable)
		{
			hero.IsUsable = true;
		}

		// The AI is switched on only on the owning peer, and not while the hero carries the
		// crystal.
		if (hero.NetSyncElement.IsOwnedByLocalPlayer() && !hero.AICpnt.IsActive && !hero.HasCrystal)
		{
			hero.AICpnt.IsActive = true;
		}

		if (OnEntityEntered != null)
		{
			OnEntityEntered(hero);
		}

		dungeon.RefreshSim();

		// Called last, after the room lists and simulation already include the hero.
		hero.ChangeCurrentRoom(this);

		if (IsExitRoom && OnHeroEnteredOrExitedExitRoom != null)
		{
			OnHeroEnteredOrExitedExitRoom(hero, true);
		}

	}

	/// <summary>
	/// Scratch reference reused by OnHeroEnter, OnMobEnter and OnNPCEnter.
	/// </summary>
	private Room _previousRoom;

	/// <summary>
	/// Unregisters a hero. Removing one that never entered only logs an error, so a stray exit has
	/// no effect.
	/// </summary>
	public void OnHeroExit(Hero hero)
	{
		if (!Heroes.Contains(hero))
		{
			Diagnostics.LogError(name + " > OnHeroExit: hero=" + hero.name + " never entered!");
			return;
		}

		Heroes.Remove(hero);

		tacticalMapElement.SetHeroPresence(Heroes.Count > 0);
		
		// The last recruited hero leaving an unpowered room dims its lights, which also shows the
		// fog again.
		if (!IsOccupied() && !IsPowered)
		{
			if (dungeon.CurrentCrystalState == CrystalState.Plugged)
			{
				ToggleDirtyLightsIntensity(false);
			}
			else
			{
				ToggleLowLightsIntensity(false);
			}
		}

		if (OnRoomContentChanged != null)
		{
			OnRoomContentChanged();
		}

		RemoveSimChild(hero);

		if (OnEntityExited != null)
		{
			OnEntityExited(hero);
		}

		if (IsExitRoom && OnHeroEnteredOrExitedExitRoom != null)
		{
			OnHeroEnteredOrExitedExitRoom(hero, false);
		}
	}

	/// <summary>
	/// Brightens an unpowered room for a recruited hero, using dirty lights while the crystal is
	/// plugged and low lights otherwise; powered rooms keep their clean lights.
	/// </summary>
	public void UpdateLightsOnHeroEnter()
	{
		if (!IsPowered)
		{
			if (dungeon.CurrentCrystalState == CrystalState.Plugged)
			{
				TurnDirtyLights(true);
				ToggleDirtyLightsIntensity(true);
			}
			else
			{
				TurnLowLights(true);
				ToggleLowLightsIntensity(true);
			}
		}
	}
	#endregion
	#region Mobs
	/// <summary>
	/// Registers a mob and hooks its death event. The simulation refresh is deferred to LateUpdate
	/// through the flag, so many mobs entering in one frame cost one refresh.
	/// </summary>
	public void OnMobEnter(Mob mob, bool randomDelay = true)
	{
		if (Mobs.Contains(mob))
		{
			return;
		}

		// check if the mob already left another room
		_previousRoom = mob.RoomElement.ParentRoom;
		if (_previousRoom != null)
		{
			// Passing false stops the previous room from flagging its own refresh; the flag set
			// below on this room covers it, since RefreshSim acts on the whole dungeon.
			_previousRoom.OnMobExit(mob, false);
		}

		Mobs.Add(mob);

		AddSimChild(mob);

		if (OnRoomContentChanged != null)
		{
			OnRoomContentChanged();
		}

		if (OnEntityEntered != null)
		{
			OnEntityEntered(mob);
		}

		// Paired with the unsubscribe in OnMobExit, so a mob that moves on does not keep reporting
		// deaths to this room.
		mob.OnMobDeath += Mob_OnMobDeath;

        needSimRefreshOnLateUpdate = true;

		mob.ChangeCurrentRoom(this);
	}

	/// <summary>
	/// Forwards a registered mob's death to listeners of OnMobDied.
	/// </summary>
	private void Mob_OnMobDeath(Mob mob)
	{
		if (OnMobDied != null)
		{
			OnMobDied(mob);
		}
	}

	/// <summary>
	/// Unregisters a mob. When the room becomes empty, every marker with AutoStopWhenSafe is hidden
	/// one second later through Invoke.
	/// </summary>
	public void OnMobExit(Mob mob, bool refreshSim = true)
	{
		if (!Mobs.Contains(mob))
		{
			Diagnostics.LogError(name + " > OnMobExit: mob=" + mob.name + " never entered!");
			return;
		}

		Mobs.Remove(mob);

		if (OnRoomContentChanged != null)
		{
			OnRoomContentChanged();
		}

		RemoveSimChild(mob);

        needSimRefreshOnLateUpdate |= refreshSim;

		if (OnEntityExited != null)
		{
			OnEntityExited(mob);
		}

		mob.OnMobDeath -= Mob_OnMobDeath;
		if (Mobs.Count == 0)
		{
			// Mobs count is 0, hide all notifications
			for (int i = 0; i < notificationMarkersPriorities.Count; i++)
			{
				if (notificationMarkersPriorities[i].Marker.AutoStopWhenSafe)
				{
					notificationMarkersPriorities[i].Marker.Invoke("Hide", 1f);
				}
			}
		}
	}
	#endregion

	#region NPCs
	/// <summary>
	/// Same flow as OnMobEnter without the death hook; the refresh is deferred to LateUpdate.
	/// </summary>
	public void OnNPCEnter(NPC npc)
	{
		if (NPCs.Contains(npc))
		{
			return;
		}

		// check if the npc already left another room
		_previousRoom = npc.RoomElement.ParentRoom;
		if (_previousRoom != null)
		{
			_previousRoom.OnNPCExit(npc);
		}
		
		NPCs.Add(npc);

		if (OnRoomContentChanged != null)
		{
			OnRoomContentChanged();
		}

		AddSimChild(npc);

		if (OnEntityEntered != null)
		{
			OnEntityEntered(npc);
		}

		needSimRefreshOnLateUpdate = true;

		npc.ChangeCurrentRoom(this);
	}

	/// <summary>
	/// Unregisters an NPC. Unlike OnMobExit, it does not flag a simulation refresh.
	/// </summary>
	public void OnNPCExit(NPC npc)
	{
		if (!NPCs.Contains(npc))
		{
			Diagnostics.LogError(name + " > OnNPCExit: npc=" + npc.name + " never entered!");
			return;
		}

		NPCs.Remove(npc);

		if (OnRoomContentChanged != null)
		{
			OnRoomContentChanged();
		}
		RemoveSimChild(npc);

		if (OnEntityExited != null)
		{
			OnEntityExited(npc);
		}
	}
	#endregion

	#region Lights
	/// <summary>
	/// Turning clean lights on in a non-start room also hands its powerable props to the dungeon
	/// and hides the fog; turning them off leaves the fog and props alone.
	/// </summary>
	public void TurnCleanLights(bool on)
	{
		foreach (CleanLight lgt in cleanLights)
		{
			lgt.gameObject.SetActive(on);
		}

		if (on && !IsStartRoom)
		{
			dungeon.AddPowerableProps(powerableProps, openDoorPosition);
		}

		if (!IsStartRoom && on)
		{
			ShowFog(false);
		}
	}

	public void TurnDirtyLights(bool on)
	{
		foreach (DirtyLight lgt in dirtyLights)
		{
			lgt.gameObject.SetActive(on);
		}
	}

	public void TurnLowLights(bool on)
	{
		foreach (LowLight lgt in lowLights)
		{
			lgt.gameObject.SetActive(on);
		}
	}

	/// <summary>
	/// Fog is the inverse of intensity: dimmed lights show fog in non-start rooms.
	/// </summary>
	public void ToggleDirtyLightsIntensity(bool on)
	{
		foreach (DirtyLight lgt in dirtyLights)
		{
			lgt.ToggleLightIntensity(on);
		}

		if (!IsStartRoom)
		{
			ShowFog(!on);
		}
	}

	/// <summary>
	/// Same rule as ToggleDirtyLightsIntensity, for low lights.
	/// </summary>
	public void ToggleLowLightsIntensity(bool on)
	{
		foreach (LowLight lgt in lowLights)
		{
			lgt.ToggleLightIntensity(on);
		}
		
		if (!IsStartRoom)
		{
			ShowFog(!on);
		}
	}

	/// <summary>
	/// Plays or stops every fog particle system, one per VFX zone.
	/// </summary>
	public void ShowFog(bool show)
	{
		foreach (ParticleSystem vfx in fogOfWarVFXs)
		{
			if (show)
			{
				vfx.Play();
			}
			else
			{
				vfx.Stop();
			}
		}
	}
	#endregion

	#region Opening/Closing
	/// <summary>
	/// Reveals the room once: it shows its doors, activates its slots, registers it as opened,
	/// picks a default door, turns on dim lights, and registers the camera zone and selectables. A
	/// second call returns early unless ignoreVisibility is set.
	/// </summary>
	public void Open(Door openingDoor, bool ignoreVisibility = false)
	{
		Diagnostics.Log("{0} > Room.Open", name);

		if (IsVisible && !ignoreVisibility)
		{
			return;
		}

		// for power chain propagation vfx
		if (openingDoor != null)
		{
			openDoorPosition = openingDoor.transform.position;
		}

		// Open all doors
		foreach (Door door in doors)
		{
			if (door == null)
			{
				continue;
			}

			door.Show(this);
			// RoomAngle is the world yaw from the room's position towards the door, which
			// SelectDoorFromRoomAngle compares against.
			door.RoomAngle = Quaternion.LookRotation(door.transform.position - transform.position).eulerAngles.y;
		}

		// Open all slots
		if (MajorModuleSlot != null)
		{
			MajorModuleSlot.Activate();
		}
		foreach (MinorModuleSlot mms in MinorModuleSlots)
		{
			mms.Activate();
		}

		// Read before AddOpenedRoom below, so the index is based on the count as it stood before
		// this room was added.
		OpeningIndex = dungeon.OpenRoomsCount - 1;
		dungeon.AddOpenedRoom(this);

		SelectDoorFromRoomAngle(0f);

		// Lights start dimmed, with fog shown, until a hero enters or the room is powered.
		if (dungeon.CurrentCrystalState == CrystalState.Plugged)
		{
			ToggleDirtyLightsIntensity(false);
			TurnDirtyLights(true);
		}
		else
		{
			ToggleLowLightsIntensity(false);
			TurnLowLights(true);
		}

		gameObject.SetActive(true);
		IsVisible = true;
		
		// Camera rectangle on the XZ plane centered on the room. Example: Size (10, _, 6) at
		// position (20, _, 30) gives x 15, y 27, width 10, height 6.
		Services.GetService<IGameCameraService>().AddVisibleZone(new Rect(transform.position.x - (Size.x / 2), transform.position.z - (Size.z / 2), Size.x, Size.z));

		selectableForMove.SetSize(Size);
		selectableForMove.Register();

		selectableForBuild.SetSize(Size);
		selectableForBuild.Register();
	}

	/// <summary>
	/// Second opening stage: it sets up defense spots and sets IsFullyOpened, which unlocks
	/// building and powering. On the server, during the unplugged crystal phase, it also opens the
	/// doors.
	/// </summary>
	public void InitAgents()
	{
		// if the room is not visible, we don't need to go further
		if (!IsVisible)
		{
			return;
		}

		if (IsFullyOpened)
		{
			Diagnostics.LogError("{0} > Room.InitAgents: Room already initialized!", name);
			return;
		}

		RoomDefenseSpot[] defenses = GetComponentsInChildren<RoomDefenseSpot>();
		foreach (RoomDefenseSpot d in defenses)
		{
			d.Init(this);
		}

		if (IsFullyOpened)
		{
			WasAlreadyOpen = true;
		}

		IsFullyOpened = true;

		if (OnRoomContentChanged != null)
		{
			OnRoomContentChanged();
		}

		if (dungeon.CurrentCrystalState == CrystalState.Unplugged && gameNetManager.IsServerOrSinglePlayer())
		{
			OpenDoorsForCrystalPhase();
		}
	}

	public bool Hide()
	{
		foreach (Door door in doors)
		{
			if (door != null)
			{
				door.Hide();
			}
		}

		gameObject.SetActive(false);
		IsVisible = false;
		return true;
	}

	/// <summary>
	/// Picks the door whose RoomAngle is closest to the target, with wrap-around. Example: target 0
	/// with doors at 350 and 20 gives deltas 10 and 20, so the door at 350 wins. If no door exists,
	/// the previous selection is kept.
	/// </summary>
	public void SelectDoorFromRoomAngle(float targetRoomAngle)
	{
		RemoveOpenedDoors();

		float minAngle = float.PositiveInfinity;
		Door selectedDoor = null;

		foreach (Door door in doors)
		{
			if (door == null)
			{
				continue;
			}

			float deltaAngle = Mathf.Abs(Mathf.DeltaAngle(targetRoomAngle, door.RoomAngle));
			if (deltaAngle < minAngle)
			{
				selectedDoor = door;
				minAngle = deltaAngle;
			}
		}

		if (selectedDoor != null)
		{
			this.selectedDoor = selectedDoor;
		}
	}

	/// <summary>
	/// Falls back to the first remaining door when nothing was selected; returns null only if the
	/// room has no doors.
	/// </summary>
	public Door GetSelectedDoor()
	{
		RemoveOpenedDoors();
		if (selectedDoor == null && doors.Count > 0)
		{
			selectedDoor = doors[0];
		}

		return selectedDoor;
	}

	public Door GetOpeningDoor()
	{
		foreach (Door door in doors)
		{
			if (door != null && door.IsOpening)
			{
				return door;
			}
		}

		Diagnostics.LogWarning("No opening door found!");
		return null;
	}

	/// <summary>
	/// Despite the name, it removes only null entries (destroyed doors), stepping the index back
	/// after each removal so the next entry is not skipped.
	/// </summary>
	public void RemoveOpenedDoors()
	{
		for (int i = 0; i < doors.Count; i++)
		{
			Door door = doors[i];

			if (door == null)
			{
				doors.Remove(door);
				i--;
			}
		}
	}

	/// <summary>
	/// The variance is drawn once and cached, so later calls return the same value whatever
	/// tileSetCount they pass.
	/// </summary>
	public int GetWallsTileSetVariance(int tileSetCount)
	{
		if (wallsTileSetVariance < 0)
		{
			wallsTileSetVariance = RandomGenerator.RangeInt(0, tileSetCount);
		}

		return wallsTileSetVariance;
	}

	/// <summary>
	/// Every floor tile plays the loot effect with the same amount and the room's position.
	/// </summary>
	public void PlayDustLootVFX(int dustLootAmount)
	{
		foreach (FloorTile floorTile in floorTiles)
		{
			floorTile.PlayDustLootVFX(dustLootAmount, transform.position);
		}
	}

	public void MoveSelectedHeroesToRoom()
	{
		foreach (Hero hero in Hero.SelectedHeroes)
		{
			hero.MoveToRoom(this);
		}
	}

	/// <summary>
	/// Interaction priority: the first NPC (treated as a merchant), else the first unrecruited
	/// hero's recruitment dialog, else a special major module. Only the first match is handled.
	/// </summary>
	public void InteractWithRoomInteractible()
	{
		if (NPCs.Count > 0)
		{
			(NPCs[0] as NPCMerchant).BeginInteraction(null);
			return;
		}

		if (Heroes.Count > 0)
		{
			// recruit hero
			for (int i = 0; i < Heroes.Count; i++)
			{
				Hero hero = Heroes[i];
				if (!hero.IsRecruited)
				{
					hero.DisplayRecruitmentDialog();
					return;
				}
			}
		}

		if (MajorModule != null && MajorModule is SpecialMajorModule)
		{
			(MajorModule as SpecialMajorModule).Interact(null);
		}
	}
	#endregion

	#region Markers
	/// <summary>
	/// Broadcast so every peer shows the wave marker.
	/// </summary>
	public void DisplayWaveOffscreenMarker()
	{
		netSyncElement.SendRPCToAll(UniqueIDRPC.Room_DoDisplayWaveOffscreenMarker);
	}

	void RPC_DoDisplayWaveOffscreenMarker()
	{
		DisplayOffscreenMarker(waveIconData);
	}

	/// <summary>
	/// Reuses a marker with the same animation and priority by extending its duration; otherwise it
	/// asks the dungeon for a new marker at the room center, hooks its hide event and files it by
	/// priority.
	/// </summary>
	public OffscreenMarker DisplayOffscreenMarker(OffscreenMarker.OffscreenMarkerData markerData)
	{
		RoomMarker rm = new RoomMarker();

		bool alreadyHasSameMarker = false;
		for (int i = 0; i < notificationMarkersPriorities.Count; i++)
		{
			RoomMarker tMarker = notificationMarkersPriorities[i];
			if (tMarker.Anim == markerData.IconAnim && tMarker.Priority == markerData.Priority)
			{
				rm = tMarker;
				alreadyHasSameMarker = true;
				break;
			}
		}

		if (alreadyHasSameMarker == true)
		{
			OffscreenMarker marker = rm.Marker;
			marker.UpdateDisplayDuration(markerData.Duration);
			return marker;
		}

		OffscreenMarker newMarker = dungeon.DisplayOffscreenMarker(CenterPosition, markerData);
		newMarker.AutoStopWhenSafe = markerData.AutoStopWhenSafe;
		newMarker.OnHide += OnMarkerHide;

		AddNewMarker(newMarker, markerData.Priority, markerData.IconAnim, markerData.AlwaysVisible);


		return newMarker;
	}
	#endregion

	/// <summary>
	/// Heroes in the room show support effects only while the room is powered and free of EMP.
	/// </summary>
	public void UpdateSupportEffectVFXs()
	{
		for (int i = 0; i < Heroes.Count; i++)
		{
			Heroes[i].UpdateSupportEffectVFXs(IsPowered && !SuffersEMP);
		}
	}

	#region Event Handlers
	/// <summary>
	/// Invisible rooms ignore crystal changes; they get the right lights when Open runs.
	/// </summary>
	void Dungeon_OnCrystalStateChanged(CrystalState state)
	{
		if (!IsVisible)
		{
			return;
		}

		switch (state)
		{
			// Plugged: clean lights if powered, dirty lights if not; low lights are always
			// switched off.
			case CrystalState.Plugged:
				TurnCleanLights(IsPowered);
				TurnDirtyLights(!IsPowered);
				TurnLowLights(false);

				break;
			case CrystalState.Unplugged:
				// Unplugged: powered rooms keep their clean lights, and unpowered rooms switch to
				// low lights dimmed or bright by occupancy.
				if (!IsPowered)
				{
					TurnDirtyLights(false);
					TurnLowLights(true);
					ToggleLowLightsIntensity(IsOccupied());

				}

				if (gameNetManager.IsServerOrSinglePlayer())
				{
					OpenDoorsForCrystalPhase();
				}
				break;
		}
	}

	/// <summary>
	/// Only valid while the crystal is unplugged; it asks every door to open for the crystal phase,
	/// with this room as the opener.
	/// </summary>
	void OpenDoorsForCrystalPhase()
	{
		if (dungeon.CurrentCrystalState != CrystalState.Unplugged)
		{
			Diagnostics.LogError("{0} > Room.OpenDoorsForCrystalPhase: shouldn't be called when crystal is not unplugged ({1})!", name, dungeon.CurrentCrystalState);
			return;
		}
		
		// The count is read once before the loop and the list is indexed directly, so null entries
		// are not skipped here.
		for (int i = doors.Count, j = 0; j < i; j++)
		{
			doors[j].OpenForCrystalPhase(this);
		}
	}
	#endregion

	#region Selection
	private RoomDetector _roomDetector;

	/// <summary>
	/// Routes trigger entries by the detector's type to the hero, mob or NPC entry method;
	/// colliders without a RoomDetector are ignored.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		_roomDetector = other.GetComponent<RoomDetector>();
		if (_roomDetector != null)
		{
			switch (_roomDetector.Type)
			{
				case RoomDetectorType.Hero:
					OnHeroEnter(_roomDetector.Hero);
					break;
				case RoomDetectorType.Mob:
					OnMobEnter(_roomDetector.Mob);
					break;
				case RoomDetectorType.NPC:
					OnNPCEnter(_roomDetector.NPC);
					break;
			}
		}
	}


	/// <summary>
	/// Marker visibility is applied here first, even in rooms that are not yet fully opened. The
	/// toxic cloud VFX then follow the ToxicCloud simulation property, with index 0 standing for
	/// the whole set.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		if (updateMarkersVisibility)
		{
			updateMarkersVisibility = false;
			UpdateMarkersVisibility();
		}

		if (!IsFullyOpened)
		{
			return;
		}

		if (!toxicCloudVFXs[0].isPlaying && GetSimPropertyValue(SimulationProperties.ToxicCloud) > 0)
		{
			foreach (ParticleSystem pfx in toxicCloudVFXs)
			{
				pfx.Play();
			}
		}
		else if (toxicCloudVFXs[0].isPlaying && GetSimPropertyValue(SimulationProperties.ToxicCloud) == 0)
		{
			foreach (ParticleSystem pfx in toxicCloudVFXs)
			{
				pfx.Stop();
			}
		}
	}

	/// <summary>
	/// Re-sorting after each add keeps the highest priority first; equal priorities keep their
	/// insertion order, since OrderByDescending is a stable sort.
	/// </summary>
	void AddNewMarker(OffscreenMarker newMarker, int priority, AnimationClip anim, bool alwaysVisible)
	{
		notificationMarkersPriorities.Add(new RoomMarker()
		{
			Marker = newMarker,
			Priority = priority,
			Anim = anim,
			AlwaysVisible = alwaysVisible
		});

		notificationMarkersPriorities = notificationMarkersPriorities.OrderByDescending(m => m.Priority).ToList();

		updateMarkersVisibility = true;
	}

	/// <summary>
	/// A room is safe when it is unpowered (or is the start room) and has no recruited hero.
	/// Always-visible markers show regardless; otherwise only the top-priority marker shows, and
	/// only in a safe room.
	/// </summary>
	void UpdateMarkersVisibility()
	{
		bool roomSafe = (!IsPowered || IsStartRoom) && !IsOccupied();
		for (int i = 0; i < notificationMarkersPriorities.Count; i++)
		{
			notificationMarkersPriorities[i].Marker.Show(notificationMarkersPriorities[i].AlwaysVisible || (roomSafe && i == 0));
		}
	}

	/// <summary>
	/// A left click that was not a drag toggles power only while room power mode is on.
	/// </summary>
	void OnLeftClickUp(ClickUpInfo clickInfo)
	{
		if (clickInfo.Dragged)
		{
			return;
		}

		IGameControlService gameControl = Services.GetService<IGameControlService>();
		if(gameControl.RoomPowerMode)
		{
			TogglePower();
			return;
		}
	}

	/// <summary>
	/// Moves the selected heroes here unless the right click also hit a collider that is not this
	/// room, a floor tile, camera drag support, a marker or a module slot; any such other collider
	/// handles the click instead.
	/// </summary>
	void OnRightClickDown(ClickDownInfo clickInfo)
	{
		foreach (ClickDownInfo info in Services.GetService<IInputService>().RightClickInfos)
		{
			if (info.HitCollider.gameObject == gameObject)
			{
				continue;
			}
			if (info.HitCollider.GetComponent<FloorTile>() != null)
			{
				continue;
			}
			if (info.HitCollider.GetComponent<CameraDragSupport>() != null)
			{
				continue;
			}
			if (info.HitCollider.GetComponent<OffscreenMarker>() != null)
			{
				continue;
			}
			if (info.HitCollider.GetComponent<ModuleSlot>() != null)
			{
				continue;
			}

			// We found another, higher priority collider that
			// takes priority in handling the click.
			return;
		}

		// The click propagation is stopped only after a move, so with no heroes selected the click
		// passes on.
		if (Hero.SelectedHeroes.Count > 0)
		{
			MoveSelectedHeroesToRoom();
			Services.GetService<IInputService>().StopClickEventPropagation();
		}
	}

	/// <summary>
	/// Middle click toggles power on any room except the start room.
	/// </summary>
	void OnMiddleClickDown(ClickDownInfo clickInfo)
	{
		if (!IsStartRoom)
		{
			TogglePower();
			Services.GetService<IInputService>().StopClickEventPropagation();
		}
	}

	/// <summary>
	/// Drops the hidden marker from the list. If that changes which marker is on top, the new top
	/// marker is shown at once, without waiting for UpdateMarkersVisibility.
	/// </summary>
	void OnMarkerHide(OffscreenMarker marker)
	{
		if (notificationMarkersPriorities.Count > 0)
		{
			OffscreenMarker prevPriorityMarker = notificationMarkersPriorities[0].Marker;
			int removeCount = notificationMarkersPriorities.RemoveAll(m => m.Marker == marker);
			if (removeCount > 0)
			{
				if (notificationMarkersPriorities.Count > 0)
				{
					OffscreenMarker curPriorityMarker = notificationMarkersPriorities[0].Marker;
					if (prevPriorityMarker != curPriorityMarker)
					{
						curPriorityMarker.Show(true);
					}
				}
			}
		}
	}
	#endregion

	#region LateUpdate
	/// <summary>
	/// Runs the deferred simulation refresh at most once per frame, after every enter and exit of
	/// the frame.
	/// </summary>
	void LateUpdate()
	{
		if (needSimRefreshOnLateUpdate)
		{
			dungeon.RefreshSim();
			needSimRefreshOnLateUpdate = false;
		}
	}
	#endregion

	/// <summary>
	/// True if any module present, major or minor, is not marked Unremovable in its config.
	/// </summary>
	public bool HasDestructibleModules()
	{
		if (MajorModule != null && !MajorModule.Config.Unremovable)
		{
			return true;
		}
		for (int i = 0; i < MinorModules.Count; i++)
		{
			if (!MinorModules[i].Config.Unremovable)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Fetches the network manager again when the field is null, then clears any AI targets it
	/// cached for this room.
	/// </summary>
	private void OnDestroy()
	{
		if (gameNetManager == null)
		{
			gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
		}

		if (gameNetManager != null)
		{
			gameNetManager.ClearCachedAITargets(this);
		}
	}
}
