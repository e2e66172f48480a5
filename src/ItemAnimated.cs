/*
 * Item variant whose sprite animation reacts to gathering. Init reads FlatSprite from the item
 * config, lays the sprite flat when it is set, and loads the item's clips. Gathering start,
 * gathering stop and acquisition fire animation triggers. IsPlayingTransitionAnimation stays true
 * after a start or stop trigger until UpdateRendering sees the animation stop.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;

public class ItemAnimated : Item
{
	public bool IsPlayingTransitionAnimation { get; private set; }

	[SerializeField]
	protected SpriteAnimationRuntime2 spriteAnim;

	// Specifics
	protected bool FlatSprite;

	public override void Init(ulong ownerPlayerID, StaticString itemConfigName, StaticString rarityConfigName, Room spawnRoom, ItemType type)
	{
		base.Init(ownerPlayerID, itemConfigName, rarityConfigName, spawnRoom, type);

		IDatabase<ItemConfig> itemCfgDB = Databases.GetDatabase<ItemConfig>();
		Diagnostics.Assert(itemCfgDB != null);

		ItemConfig cfg = null;
		// If the config is not found, FlatSprite keeps its current value.
		if(itemCfgDB.TryGetValue(itemConfigName, out cfg))
		{
			this.FlatSprite = cfg.FlatSprite;
		}

		// Flat sprite
		if(this.FlatSprite)
		{
			// Sets only X to 90 and keeps Y and Z, which lays the sprite in the horizontal plane.
			this.spriteAnim.transform.localEulerAngles = new Vector3(90.0f, this.spriteAnim.transform.localEulerAngles.y, this.spriteAnim.transform.localEulerAngles.z);
		}

		spriteAnim.OverrideClipsFromPath("SpriteAnimations/Items/" + (string)itemConfigName, false);

		this.IsPlayingTransitionAnimation = false;
	}

	public override void StartGathering(Hero gatherer)
	{
		base.StartGathering(gatherer);

		spriteAnim.Trigger(SpriteAnimationTrigger.OnGatheringStart);

		this.IsPlayingTransitionAnimation = true;
	}


	public override void StopGathering()
	{
		base.StopGathering();

		spriteAnim.Trigger(SpriteAnimationTrigger.OnGatheringStop);

		this.IsPlayingTransitionAnimation = true;
	}
	
	public override void Acquire(Hero acquisitor)
	{
		base.Acquire(acquisitor);

		spriteAnim.Trigger(SpriteAnimationTrigger.OnGathered);
	}

	protected override void UpdateRendering ()
	{
		base.UpdateRendering ();

		if(this.IsPlayingTransitionAnimation && !spriteAnim.IsPlaying)
		{
			this.IsPlayingTransitionAnimation = false;
		}
	}
}
