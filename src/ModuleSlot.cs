/*
 * Manages one slot in a room that holds at most one module, along with the visuals around it.
 * Unity's Awake caches the UniqueID component before Init uses it. Init stores the parent room and
 * the Dungeon singleton, and Activate fetches the event and control services. PlugModule and
 * UnplugModule switch the slot's collider off and on as a module comes and goes. The remaining
 * methods drive the slot's visuals: a power particle effect, a screen-space highlight panel, and a
 * wreck animation loaded from Resources when a module is destroyed.
 */
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;



public class ModuleSlot : MonoBehaviour
{
	// 'serialized-protected' members
	[SerializeField]
	protected SpriteAnimationRuntime2 spriteAnim;
	/// <summary>
	/// PlugModule stops this animation and the next one, and DisplayDestroyedModule loads clips
	/// into them and plays them to show the wreck of a destroyed module.
	/// </summary>
	[SerializeField]
	protected SpriteAnimationRuntime2 destroyedFaceAnim;
	[SerializeField]
	protected SpriteAnimationRuntime2 destroyedBaseAnim;

	// ====================================================
	// public properties
	// ====================================================
	public ModuleCategory DestroyedModuleCategory { get; private set; }
	public string DestroyedModuleConfigName { get; private set; }
	public int DestroyedModuleLevel { get; private set; }
	public UniqueID UniqueID { get; private set; }
	public Room ParentRoom { get; private set; }
	public Module PluggedModule { get { return this.pluggedModule; } }
	public SpriteAnimationRuntime2 SpriteAnim { get { return this.spriteAnim; } }
	/// <summary>
	/// Awake sets this to true.
	/// </summary>
	public bool IsAvailable { get; set; }

	// ====================================================
	// protected/private members
	// ====================================================
	protected Module pluggedModule;

	// Services / Managers
	protected IGameEventService gameEventManager;
	protected IGameControlService gameControlManager;

	// other
	protected bool activated = false;

	// ====================================================
	// public methods
	// ====================================================
	public virtual void Init(Room parentRoom, bool requestUniqueID = true)
	{
		// This needs Awake to have run already, because UniqueID is only filled there. Passing
		// false skips the request.
		if (requestUniqueID == true)
		{
			this.UniqueID.RequestUniqueID();
		}
		this.ParentRoom = parentRoom;

		// GetPowerVFXPrefab reads dungeon, so PlayPowerVFX must not run before Init.
		this.dungeon = SingletonManager.Get<Dungeon>();
	}

	public void PlugModule(Module module)
	{
		this.pluggedModule = module;
		// With the collider disabled, the occupied slot drops out of physics hits. UnplugModule
		// turns it back on.
		this.GetComponent<Collider>().enabled = false;

		// Clearing the name and stopping both wreck animations removes whatever
		// DisplayDestroyedModule left showing.
		this.DestroyedModuleConfigName = null;
		this.destroyedFaceAnim.Stop(true);
		this.destroyedBaseAnim.Stop(true);
	}

	public void UnplugModule()
	{
		// On an empty slot this only logs an error, and the collider stays as it is.
		if (this.pluggedModule == null)
		{
			Diagnostics.LogError("Trying to unplug the module on a slot without plugged module!");
			return;
		}

		this.pluggedModule = null;
		this.GetComponent<Collider>().enabled = true;
	}

	public virtual void Activate()
	{
		this.gameEventManager = Services.GetService<IGameEventService>();
		this.gameControlManager = Services.GetService<IGameControlService>();

		this.activated = true;
	}

	public void PlayPowerVFX()
	{
		// The effect is instantiated once and parented to the slot so it follows it. Later calls
		// replay the cached instance.
		if (this.powerVFX == null)
		{
			GameObject vfxOnTheSlot = (GameObject)Instantiate(this.GetPowerVFXPrefab(), this.transform.position, Quaternion.identity);
			vfxOnTheSlot.transform.parent = this.transform;
			this.powerVFX = vfxOnTheSlot.GetComponent<ParticleSystem>();
		}

		// If the prefab has no ParticleSystem, powerVFX stays null, nothing plays, and the next
		// call instantiates again.
		if (this.powerVFX != null)
		{
			this.powerVFX.Play(true);
		}
	}

	protected virtual GameObject GetPowerVFXPrefab()
	{
		// The ship config decides between the dungeon's alternative prefab and this slot's own
		// prefab. Subclasses can override the choice.
		return (this.dungeon.ShipConfig.UseAlternativePulseFX)?
				this.dungeon.PowerPulseMajorModuleAlternativeVFXPfb:
				this.powerVFXPfb;
	}
	public void StopPowerVFX()
	{
		if (this.powerVFX != null)
		{
			this.powerVFX.Stop(true);
		}
	}

	public void Highlight()
	{
		// Only an empty slot in a powered room gets highlighted. Otherwise the current highlight
		// state is left as it is.
		if (this.PluggedModule != null)
		{
			return;
		}

		if (this.ParentRoom.IsPowered == false)
		{
			return;
		}

		// The panel is created once under the main screen's container and then reused. UnHighlight
		// hides it and unbinds it without destroying it.
		if (this.moduleSlotHighlightItem == null)
		{
			GameObject HighlightPanel = (GameObject)Instantiate(this.highlightPanelPfb, Vector3.zero, Quaternion.identity);
			HighlightPanel.transform.parent = SingletonManager.Get<MainGameScreen>().ModuleSlotHighlightsContainerTfm;
			this.moduleSlotHighlightItem = HighlightPanel.GetComponent<ModuleSlotHighlightItem>();
		}
		this.moduleSlotHighlightItem.AgeTransform.Visible = true;
		this.moduleSlotHighlightItem.GameToScreenPositionSync.GameEntityTfm = this.transform;
	}
	public void UnHighlight()
	{
		if (this.moduleSlotHighlightItem != null)
		{
			this.moduleSlotHighlightItem.AgeTransform.Visible = false;
			this.moduleSlotHighlightItem.GameToScreenPositionSync.GameEntityTfm = null;
		}
	}

	public void DisplayDestroyedModule(ModuleCategory moduleCategory, string moduleConfigName, int moduleLevel)
	{
		this.DestroyedModuleCategory = moduleCategory;
		this.DestroyedModuleConfigName = moduleConfigName;
		this.DestroyedModuleLevel = moduleLevel;

		AnimationClip clip;
		bool found = false;

		// The search walks down from moduleLevel to 1 and keeps the first clip it finds. For
		// example, at level 3 with art only under LVL1, it tries LVL3, then LVL2, then LVL1. If
		// the config folder has nothing, the same search runs in the category's Default_ folder.
		// If both searches fail, the face animation is not played.
		for (int i = moduleLevel; (i >= 1) && !found; i--)
		{
			clip = Resources.Load("SpriteAnimations/Modules/" + moduleConfigName + "/LVL" + i + "/ModuleBroken") as AnimationClip;
			if (clip != null)
			{
				this.destroyedFaceAnim.OverrideClip("ModuleBroken", clip);
				found = true;
				break;
			}
		}
		if (found == false)
		{
			for (int i = moduleLevel; (i >= 1) && !found; i--)
			{
				clip = Resources.Load("SpriteAnimations/Modules/Default_" + moduleCategory + "/LVL" + i + "/ModuleBroken") as AnimationClip;
				if (clip != null)
				{
					this.destroyedFaceAnim.OverrideClip("ModuleBroken", clip);
					found = true;
				}
			}
		}
		if (found)
		{
			this.destroyedFaceAnim.Play(true);
		}

		// The base clip is found by the same two-stage search, run independently, so face and base
		// can come from different levels or folders. A moduleLevel below 1 skips every loop, and
		// nothing plays.
		found = false;
		for (int i = moduleLevel; (i >= 1) && !found; i--)
		{
			clip = Resources.Load("SpriteAnimations/Modules/" + moduleConfigName + "/LVL" + i + "/BaseBroken") as AnimationClip;
			if (clip != null)
			{
				this.destroyedBaseAnim.OverrideClip("BaseBroken", clip);
				found = true;
			}
		}
		if (found == false)
		{
			for (int i = moduleLevel; (i >= 1) && !found; i--)
			{
				clip = Resources.Load("SpriteAnimations/Modules/Default_" + moduleCategory + "/LVL" + i + "/BaseBroken") as AnimationClip;
				if (clip != null)
				{
					this.destroyedBaseAnim.OverrideClip("BaseBroken", clip);
					found = true;
				}
			}
		}
		if (found)
		{
			this.destroyedBaseAnim.Play(true);
		}
	}

	// ====================================================
	// when members
	// ====================================================
	protected void Awake()
	{
		// Init calls RequestUniqueID on this component.
		this.UniqueID = this.GetComponent<UniqueID>();
		this.IsAvailable = true;
	}
	
	protected virtual void OnDestroy()
	{
		// The panel lives under a screen container rather than under the slot, so it has to be
		// destroyed explicitly.
		if (this.moduleSlotHighlightItem != null)
		{
			Destroy(this.moduleSlotHighlightItem.gameObject);
			this.moduleSlotHighlightItem = null;
		}
	}
	
	// ====================================================
	// serialized members
	// ====================================================
	[SerializeField]
	protected GameObject powerVFXPfb;
	[SerializeField]
	GameObject powerAlternativeVFXPfb;
	[SerializeField]
	GameObject highlightPanelPfb;

    // private
	private ModuleSlotHighlightItem moduleSlotHighlightItem;

	private ParticleSystem powerVFX;

	protected Dungeon dungeon;
}
