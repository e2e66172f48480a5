/*
 * Runs a non-player character on the simulation framework. Awake caches sibling components and
 * hooks the health death and danger events. Init then sets the network owner, applies the config's
 * simulation descriptor, swaps sprite clips by config name, registers with the spawn room and
 * shows the character. Heroes currently interacting are tracked in InteractionInstigators, which
 * the begin, cancel and end methods maintain and which Room_OnEntityEntered reads to decide on a
 * salute. InteractionInstigators is only created in Init, so the interaction methods rely on Init
 * having run. On death the NPC leaves its room and plays its death animation, and the object is
 * destroyed only when that animation raises "OnDeathEnd".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Audio;

public class NPC : SimMonoBehaviour
{
	public Health HealthCpnt { get; private set; }
	public NPCConfig Config { get; private set; }
	public ModuleSlot SpawnModuleSlot { get; private set; }
	public List<Hero> InteractionInstigators { get; private set; }
	public RoomElement RoomElement { get; private set; }

	protected Dungeon dungeon;
	protected GameNetworkManager gameNetManager;

	protected bool forbidInteractionAnim = false;

	[SerializeField] protected OffscreenMarker.OffscreenMarkerData npcDangerIconData;
	[SerializeField] protected SpriteAnimationRuntime2 spriteAnim;

	private Attacker attackerCpnt;
	private AITarget attackTargetCpnt;

	public UniqueIDNetSyncElement NetSyncElement { get; private set; }

	public virtual void Init(ulong ownerPlayerID, NPCConfig config, Room spawnRoom)
	{
		NetSyncElement.SetOwner(ownerPlayerID);
		this.Config = config;
		Diagnostics.Assert(this.Config != null);
		// Replace strips every "NPC_" occurrence, e.g. config name "NPC_Smith" gives "Smith", so
		// the object becomes "Smith_" plus its previous name and clips load from
		// "SpriteAnimations/NPC/Smith".
		string cleanConfigName = this.Config.Name.ToString().Replace("NPC_", string.Empty);
		name = cleanConfigName + "_" + name;
		SimulationDescriptor simDesc = GetDBDescriptorByName(Config.Name);
		if (simDesc != null)
		{
			AddSimDescriptor(simDesc, false);
			RefreshSim(true, false);
		}

		spriteAnim.OverrideClipsFromPath("SpriteAnimations/NPC/" + cleanConfigName, false);

		HealthCpnt = GetComponent<Health>();
		transform.position = transform.position + 0.001f * Vector3.up;

		spawnRoom.OnNPCEnter(this);

		dungeon = SingletonManager.Get<Dungeon>();
		gameNetManager = SingletonManager.Get<GameNetworkManager>();

		HealthCpnt.InitHealth(false);

		// attackTargetCpnt is only initialised alongside an Attacker; the bool argument uses
		// Unity's object-to-bool conversion, true while this object has not been destroyed.
		if (this.attackerCpnt != null)
		{
			attackerCpnt.Init(config.AttackType);
			attackTargetCpnt.Init(this ? true : false);
		}

		InteractionInstigators = new List<Hero>();

		// Destruction of the game object is tied to this animation event, not to OnDeath itself.
		spriteAnim.MonitorAnimEvent("OnDeathEnd", OnDeathEndAnimEvent);

        Show();
	}

	public virtual void BeginInteraction(Hero instigator)
	{
		if (instigator != null)
		{
			// Duplicates are ignored in the list, but the interaction-start animation still fires
			// for a repeated instigator.
			if (!InteractionInstigators.Contains(instigator))
			{
				InteractionInstigators.Add(instigator);
			}

			if (!forbidInteractionAnim)
			{
				spriteAnim.Trigger(SpriteAnimationTrigger.OnInteractionStart, true, true);
			}
		}
	}
	public virtual void CancelInteraction(Hero instigator)
	{
		// Remove is a no-op for a hero not in the list.
		InteractionInstigators.Remove(instigator);
	}
	public virtual void EndInteraction(Hero instigator)
	{
		InteractionInstigators.Remove(instigator);

		if (!forbidInteractionAnim)
		{
			spriteAnim.Trigger(SpriteAnimationTrigger.OnInteractionEnd, true, true);
		}
	}

	public string GetDialogLocalizedTextByName(StaticString name)
	{
		DialogConfig dialog = this.Config.GetDialogByName(name);
		if (dialog != null)
		{
			return AgeLocalizer.Instance.LocalizeString(dialog.Text);
		}
		return string.Empty;
	}

	public void ChangeCurrentRoom(Room newRoom)
	{
		// Detaching from the old room first keeps Room_OnEntityEntered subscribed to only one room
		// at a time.
		if (this.RoomElement.ParentRoom != null)
		{
			this.RoomElement.ParentRoom.OnEntityEntered -= Room_OnEntityEntered;
		}

		this.RoomElement.SetParentRoom(newRoom);
		this.RoomElement.ParentRoom.OnEntityEntered += Room_OnEntityEntered;
	}

	protected override Type GetSimClass()
	{
		return typeof(NPC);
	}

	protected override void Awake()
	{
		base.Awake();

		// Fetched here as well as in Init so the death and danger hooks below have a component to
		// attach to.
		HealthCpnt = GetComponent<Health>();
        attackerCpnt = GetComponent<Attacker>();
        attackTargetCpnt = GetComponent<AITarget>();
        this.RoomElement = GetComponent<RoomElement>();
		this.NetSyncElement = GetComponent<UniqueIDNetSyncElement>();

		HealthCpnt.OnDeath += OnDeath;
		HealthCpnt.OnDanger += OnDanger;
	}

	private void Hide()
	{
		spriteAnim.Stop(true);
		HealthCpnt.HealthBar.HideBar();
	}

	private void Show()
	{
		spriteAnim.Play(true);
		if (HealthCpnt.HealthBar != null)
		{
			HealthCpnt.HealthBar.UpdateBarDisplay();
		}
	}

	protected virtual void OnDeath(ulong attackerOwnerPlayerID)
	{
		// Leaves the room and stops listening for room entries before starting the death
		// animation.
		this.RoomElement.ParentRoom.OnNPCExit(this);
		this.RoomElement.ParentRoom.OnEntityEntered -= Room_OnEntityEntered;

		spriteAnim.ResetAllTriggers();
		spriteAnim.Trigger(SpriteAnimationTrigger.OnDeath, true, true);

		// Frees the slot so another spawn can use it.
		if (this.SpawnModuleSlot != null)
		{
			this.SpawnModuleSlot.IsAvailable = true;
		}
	}

	private void OnDeathEndAnimEvent()
	{
		GameObject.Destroy(gameObject);
	}

	protected virtual void OnDanger()
	{
		this.RoomElement.ParentRoom.DisplayOffscreenMarker(npcDangerIconData);
	}

	protected virtual void Room_OnEntityEntered(SimMonoBehaviour entity)
	{
		if (!forbidInteractionAnim)
		{
			// Salutes only when a hero enters while nobody is interacting and no teleport or other
			// state has set forbidInteractionAnim.
			if ((entity is Hero) && InteractionInstigators.Count == 0)
			{
				spriteAnim.Trigger(SpriteAnimationTrigger.OnSalute, true, true);
			}
		}
	}

	private void OnDestroy()
	{
		// gameNetManager is only set in Init, so it is looked up again if destruction happens
		// before Init.
		if (gameNetManager == null)
		{
			gameNetManager = SingletonManager.Get<GameNetworkManager>();
		}
		if(gameNetManager != null)
		{
			gameNetManager.ClearCachedAITargets(this);
		}
	}

}
