/*
 * World pickup backed by a simulation object. Init names the object, sets its room, loads its
 * sprite material and applies the item descriptor. It then rolls any zero Food, Industry, Dust or
 * Science value within that resource's min/max range and spawns the gathering and acquired
 * particle effects. A hero drives StartGathering, StopGathering and Acquire. Acquire notifies the
 * local owner, plays the acquired effect and hides the sprite; for positive automatic resource
 * pickups it also adds the item to the Dungeon as a sim child. Update destroys the object once it
 * is acquired and both effects have stopped.
 */
using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class Item : SimMonoBehaviour
{
	protected bool isBeingGathered;

	[SerializeField]
	private Renderer spriteRnd;
	[SerializeField]
	private Vector3 gatheringSpotOffset;

	private ParticleSystem gatheringVfxParticle;
	private ParticleSystem acquiredVfxParticle;

	private AITarget lootTargetCpnt;
	private AudioEmitter audioEmitter;

	public bool IsAcquired { get; private set; }
	public StaticString ItemName { get; private set; }
	public ItemType Type { get; private set; }
	public bool CanBeGathered { get; private set; }

	public RoomElement RoomElement { get; private set; }

	/// <summary>
	/// Requires Awake to have run, since RoomElement and lootTargetCpnt are cached there.
	/// </summary>
	public virtual void Init(ulong ownerPlayerID, StaticString itemConfigName, StaticString rarityConfigName, Room spawnRoom, ItemType type)
	{
		UniqueID.RequestUniqueIDForPlayer(ownerPlayerID);

		ItemName = itemConfigName;
		Type = type;
		// A config "X" on an object named "Y" renames it to "X_Y".
		name = itemConfigName.ToString() + "_" + name;

		RoomElement.SetParentRoom(spawnRoom);


		if(spriteRnd != null)
		{
			string spritePath = "Materials/Items/" + ItemName;
			Material spriteMaterial = (Material)Resources.Load(spritePath, typeof(Material));
			if(spriteMaterial == null)
			{
				Diagnostics.LogError("Unable to find \"" + name + "\" item texture (path=" + spritePath + ")");
			}
			else
			{
				spriteRnd.material = spriteMaterial;
			}
			// The renderer is enabled even when the material is missing, so it keeps whatever
			// material it already had.
			spriteRnd.enabled = true;
		}


		AddSimDescriptor(SimMonoBehaviour.GetDBDescriptorByName(new StaticString("Item_" + (string)itemConfigName)));
		// The refresh makes the descriptor's Min/Max values readable before the rolls below.
		RefreshSim(false, false);

		// Init FIDS param values
		if(GetSimPropertyValue(SimulationProperties.Food) == 0.0f)
		{
			// A value is rolled only if the descriptor left it at zero. The draw is rounded half
			// away from zero: 2.5 becomes 3 and -2.5 becomes -3.
			SetSimPropertyBaseValue(SimulationProperties.Food, GenericUtilities.RoundHalfAwayFromZero(
				RandomGenerator.RangeFloat(GetSimPropertyValue(SimulationProperties.MinFood), GetSimPropertyValue(SimulationProperties.MaxFood))
				));
		}

		if(GetSimPropertyValue(SimulationProperties.Industry) == 0.0f)
		{
			SetSimPropertyBaseValue(SimulationProperties.Industry, GenericUtilities.RoundHalfAwayFromZero(
				RandomGenerator.RangeFloat(GetSimPropertyValue(SimulationProperties.MinIndustry), GetSimPropertyValue(SimulationProperties.MaxIndustry))
				));
		}

		if(GetSimPropertyValue(SimulationProperties.Dust) == 0.0f)
		{
			SetSimPropertyBaseValue(SimulationProperties.Dust, GenericUtilities.RoundHalfAwayFromZero(
				RandomGenerator.RangeFloat(GetSimPropertyValue(SimulationProperties.MinDust), GetSimPropertyValue(SimulationProperties.MaxDust))
				));
		}

		if(GetSimPropertyValue(SimulationProperties.Science) == 0.0f)
		{
			SetSimPropertyBaseValue(SimulationProperties.Science, GenericUtilities.RoundHalfAwayFromZero(
				RandomGenerator.RangeFloat(GetSimPropertyValue(SimulationProperties.MinScience), GetSimPropertyValue(SimulationProperties.MaxScience))
				));
		}
		// A second refresh makes the rolled base values show in the computed values.
		RefreshSim(false, false);


		// The gathering effect is optional; without one, the field stays null and
		// IsGatheringVfxFinished counts it as finished.
		GameObject itemGatheringVfxPfb = (GameObject)Resources.Load("VFX/Items/" + (string)itemConfigName + "/ItemGathering", typeof(GameObject));
		if(itemGatheringVfxPfb != null)
		{
			GameObject itemGatheringVfxGO = (GameObject)Instantiate(itemGatheringVfxPfb, transform.position, transform.rotation);
			itemGatheringVfxGO.transform.parent = transform;
			gatheringVfxParticle = itemGatheringVfxGO.GetComponent<ParticleSystem>();
		}

		GameObject itemAcquiredVfxPfb = (GameObject)Resources.Load("VFX/Items/" + (string)itemConfigName + "/ItemAcquired", typeof(GameObject));
		// If the item has no acquired effect of its own, the shared default is used.
		if(itemAcquiredVfxPfb == null)
		{
			itemAcquiredVfxPfb = (GameObject)Resources.Load("VFX/Items/ItemAcquiredDefault", typeof(GameObject));
		}
		if(itemAcquiredVfxPfb != null)
		{
			GameObject itemAcquiredVfxGO = (GameObject)Instantiate(itemAcquiredVfxPfb, transform.position, transform.rotation);
			itemAcquiredVfxGO.transform.parent = transform;
			acquiredVfxParticle = itemAcquiredVfxGO.GetComponent<ParticleSystem>();
		}


		// CanBeGathered becomes true only once Init has finished.
		CanBeGathered = true;

		lootTargetCpnt.Init(this);
	}

	public Vector3 GetGatheringPosition()
	{
		return (transform.position + this.gatheringSpotOffset);
	}

	
	/// <summary>
	/// A second call while gathering is already under way logs and returns without changing state.
	/// Only hero items and chests play an opening sound.
	/// </summary>
	public virtual void StartGathering(Hero gatherer)
	{
		if(this.isBeingGathered)
		{
			Diagnostics.LogError("Already gathered");
			 return;
		}

		this.isBeingGathered = true;
		this.CanBeGathered = false;

		// AUDIO
		switch(Type)
		{
			case ItemType.ItemHero:
			case ItemType.Chest:
				audioEmitter.PlayEvent("Master/Environment/OpenCrest");
				break;
			default: break;
		}
	}

	/// <summary>
	/// Resets both flags unconditionally, whatever the current state.
	/// </summary>
	public virtual void StopGathering()
	{
		this.isBeingGathered = false;
		this.CanBeGathered = true;
	}

	/// <summary>
	/// The notification and the resource hand-off run only on the machine owning the acquiring
	/// hero; the visual steps run on every client.
	/// </summary>
	public virtual void Acquire(Hero acquisitor)
	{
		if(acquisitor.NetSyncElement.IsOwnedByLocalPlayer())
		{
			SendAcquisitionNotification();
		}

		// Deactivates the item as an AI loot target.
		lootTargetCpnt.SetActive(false);

		if(acquiredVfxParticle != null) acquiredVfxParticle.Play(true);
		if(spriteRnd != null) spriteRnd.enabled = false;

		this.IsAcquired = true;


		// FIDS model
		if(acquisitor.NetSyncElement.IsOwnedByLocalPlayer())
		{
			switch (Type){
				case ItemType.AutomaticFIDS:
					StaticString fidsType;
					float fidsQuantity = GetFIDSAmount(out fidsType);
					// A pickup whose four resource values are all zero is not added to the
					// Dungeon.
					if(fidsQuantity > 0.0f) // FIDS pickup
					{
						Dungeon dungeon = SingletonManager.Get<Dungeon>();
						dungeon.AddSimChild(this);
					}
				break;
				default: break;
			}
			
		}
	}
	
	/// <summary>
	/// Returns an empty string for every type except AutomaticFIDS. For Dust 12, $FIDSType becomes
	/// the localized "%FIDS_Dust" and $FIDSAmount becomes "12".
	/// </summary>
	public virtual string GetSpawnNotificationDescription(ItemConfig itemConfig)
	{
		string eventDescription = string.Empty;

		switch(Type)
		{
			case ItemType.AutomaticFIDS:
				StaticString fidsType;
				float fidsAmount = GetFIDSAmount(out fidsType);
				eventDescription = AgeLocalizer.Instance.LocalizeString("%Event_ItemFIDS").Replace("$FIDSType", AgeLocalizer.Instance.LocalizeString("%FIDS_" + (string)fidsType)).Replace("$FIDSAmount",fidsAmount.ToString());
			break;
			default: break;
		}

		return eventDescription;
	}

	public virtual void SendAcquisitionNotification()
	{
		switch(Type)
		{
			case ItemType.AutomaticFIDS:
			StaticString fidsType;
			float fidsAmount = GetFIDSAmount(out fidsType);

			if(fidsAmount > 0)
			{
				MainGameScreen gameScreenCpnt = SingletonManager.Get<MainGameScreen>();
				gameScreenCpnt.DisplayFIDSGameFeedback(fidsAmount, fidsType, this.RoomElement.ParentRoom.transform);
			}
			break;
			default: break;
		}
	}

	/// <summary>
	/// Checks Food, Industry, Dust, then Science, and returns the first positive one. For Food 0,
	/// Industry 4, Dust 7 it returns Industry with 4. If none is positive, it returns an empty type
	/// and 0.
	/// </summary>
	public float GetFIDSAmount(out StaticString fidsType)
	{
		if(GetSimPropertyValue(SimulationProperties.Food) > 0)
		{
			fidsType = SimulationProperties.Food;
			return GetSimPropertyValue(SimulationProperties.Food);
		}
		else if(GetSimPropertyValue(SimulationProperties.Industry) > 0)
		{
			fidsType = SimulationProperties.Industry;
			return GetSimPropertyValue(SimulationProperties.Industry);
		}
		else if(GetSimPropertyValue(SimulationProperties.Dust) > 0)
		{
			fidsType = SimulationProperties.Dust;
			return GetSimPropertyValue(SimulationProperties.Dust);
		}
		else if(GetSimPropertyValue(SimulationProperties.Science) > 0)
		{
			fidsType = SimulationProperties.Science;
			return GetSimPropertyValue(SimulationProperties.Science);
		}

		fidsType = string.Empty;
		return 0.0f;
	}

	/// <summary>
	/// Returns Item even for subclasses.
	/// </summary>
	protected override System.Type GetSimClass ()
	{
		return typeof(Item);
	}

	protected virtual void UpdateRendering()
	{
		if(this.isBeingGathered && !this.IsAcquired)
		{
			UpdateGatheringVfx();
		}
	}

	/// <summary>
	/// True once each effect has either stopped or never existed.
	/// </summary>
	protected virtual bool CanBeDestroyed()
	{
		return IsGatheringVfxFinished() && IsAcquiredVfxFinished();
	}

	protected override void Awake()
	{
		base.Awake();
		lootTargetCpnt = GetComponent<AITarget>();
		audioEmitter = GetComponent<AudioEmitter>();
		RoomElement = GetComponent<RoomElement>();
	}

	private void UpdateGatheringVfx()
	{
		if(gatheringVfxParticle != null && !gatheringVfxParticle.isPlaying)
		{
			gatheringVfxParticle.Play(true);
		}
	}

	/// <summary>
	/// While the item is not acquired, or its effects are still playing, it keeps updating its
	/// rendering instead.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		
		if(this.IsAcquired && CanBeDestroyed())
		{
			Destroy(this.gameObject);
			this.IsAcquired = false;
		}
		else
		{
			UpdateRendering();
		}
	}

	private bool IsGatheringVfxFinished()
	{
		return (gatheringVfxParticle == null || !gatheringVfxParticle.isPlaying);
	}

	private bool IsAcquiredVfxFinished()
	{
		return (acquiredVfxParticle == null || !acquiredVfxParticle.isPlaying);
	}

	/// <summary>
	/// Removes this item from the network manager's cached AI targets, if a manager still exists.
	/// </summary>
	private void OnDestroy()
	{
		GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>();
		if(gameNetworkManager != null)
		{
			gameNetworkManager.ClearCachedAITargets(this);
		}
	}
}
