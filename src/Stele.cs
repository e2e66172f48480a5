/*
 * Implements a special major module whose health counts down turns. Init makes it invincible,
 * keeps its health bar visible, and adds a screen-space timer label that updates on health
 * changes. On the owning player's side, each dungeon turn removes one health point. On a fresh
 * build, the owner also picks a weighted random type and sends its name by RPC. DoSetType resolves
 * that name, swaps the simulation descriptor, and sets type-specific VFX. Clicks and hero
 * interaction open the stele panel.
 */
using UnityEngine;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;


public class Stele : SpecialMajorModule
{
	// ====================================================
	// serialized members
	// ====================================================
	[SerializeField]
	private GameObject steleTimerPrefab;

	// ====================================================
	// public properties
	// ====================================================
	public SteleTypeEventConfig TypeEventConfig { get; set; }
	public SimulationDescriptor SimDesc { get; private set; }

	// ====================================================
	// protected/private members
	// ====================================================
	private MainGameScreen mainGameScreen;
	private AgePrimitiveLabel steleTimerLabel;

	// ====================================================
	// public methods
	// ====================================================
	public override void Init(ulong ownerPlayerID, 
					   BluePrintConfig bpConfig, 
					   Room parentRoom, 
					   ModuleSlot slot, 
					   float buildDuration, 
					   bool playAppearanceAnimations= true, 
					   bool instantBuild= false, 
					   bool restoration= false,
					   bool checkOwnershipForBuildComplete= true)
	{
		// call base class implementation
		base.Init(ownerPlayerID, bpConfig, parentRoom, slot, buildDuration, playAppearanceAnimations, instantBuild, restoration, checkOwnershipForBuildComplete);

		this.mainGameScreen = SingletonManager.Get<MainGameScreen>();

		this.forceVFX = true;

		// setup invincibility and healthbar
		this.HealthCpnt.IsInvincible = true;
		// The bar stays visible even at full health and while its holder is hidden.
		this.HealthCpnt.HealthBar.ShowEvenWhenFullLife = true;
		this.HealthCpnt.HealthBar.ShowEvenWhenHolderIsHidden = true;

		// setup timer display
		GameObject timerObj = GameObject.Instantiate(this.steleTimerPrefab) as GameObject;
		timerObj.transform.parent = this.mainGameScreen.SteleTimersContainer;
		// The label follows the health bar container on screen, and its text refreshes through
		// OnHealthChanged.
		timerObj.GetComponent<GameToScreenPositionSync>().GameEntityTfm = this.GetComponent<HealthBarDisplayer>().BarContainer;
		this.steleTimerLabel = timerObj.GetComponent<AgePrimitiveLabel>();
		this.HealthCpnt.OnHealthChanged += this.UpdateTimerLabel;

		// only host handles the events
		if (this.NetSyncElement.IsOwnedByLocalPlayer() == true)
		{
			// Only the owner subscribes, so each turn is counted once. OnDeath and OnDestroy
			// unsubscribe under the same check.
			this.gameEventManager.OnDungeonTurnChanged += this.OnDungeonTurnChanged;


			// On restoration, no type is picked and health is not reset here.
			if (!restoration)
			{
				// pick a weighted random type for the stele
				GameConfig gameConfig = GameConfig.GetGameConfig();
				// Each configured type is weighted by GetProbWeightValue for the parent room, and
				// GetWeightedRandom picks one. If it returns null, the code logs an error and
				// returns, leaving the stele with no type and its health untouched.
				Dictionary<SteleTypeEventConfig, float> dictWeightedSteleTypeConfigs = new Dictionary<SteleTypeEventConfig, float>();
				int steleTypeConfigsCount = gameConfig.SteleTypeEventConfigs.Length;
				for (int i = 0; i < steleTypeConfigsCount; ++i)
				{
					SteleTypeEventConfig steleTypeCfg = gameConfig.SteleTypeEventConfigs[i];
					dictWeightedSteleTypeConfigs.Add(steleTypeCfg, steleTypeCfg.GetProbWeightValue(this.RoomElement.ParentRoom));
				}
				SteleTypeEventConfig chosenSteleTypeConfig = Extensions.GetWeightedRandom(dictWeightedSteleTypeConfigs);
				if (chosenSteleTypeConfig == null)
				{
					Diagnostics.LogError("Could not pick a stele type");
					return;
				}

				// add that type to it
				this.SetType(chosenSteleTypeConfig);

				// This sets health to its maximum, which is where the countdown starts.
				this.HealthCpnt.SetHealthRatio(1f);
			}
		}
	}

	public void SetType(SteleTypeEventConfig typeConfig, bool netSync = true)
	{
		// The RPC carries only the type name, which DoSetType resolves against the game config.
		// Without netSync, the type is applied locally only.
		if (netSync)
		{
			this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Stele_DoSetType, typeConfig.Name);
		}
		else
		{
			this.DoSetType(typeConfig.Name);
		}
	}

	private void RPC_DoSetType(StaticString typeCfgName)
	{
		this.DoSetType(typeCfgName);
	}

	private void DoSetType(StaticString typeCfgName)
	{
		GameConfig gameCfg = GameConfig.GetGameConfig();
		SteleTypeEventConfig foundTypCfg = null;

		// A linear search by name stops at the first match. An unknown name logs an error and
		// keeps the current type.
		for (int i = 0; (i < gameCfg.SteleTypeEventConfigs.Length) && (foundTypCfg == null); i++)
		{
			if (gameCfg.SteleTypeEventConfigs[i].Name == typeCfgName)
			{
				foundTypCfg = gameCfg.SteleTypeEventConfigs[i];
			}
		}

		if (foundTypCfg == null)
		{
			Diagnostics.LogError("Stele.DoSetType: unable to find \"" + typeCfgName + "\" stele type in game config!");
			return;
		}

		// The previous descriptor is removed first, so a type change does not stack the effects of
		// both types.
		if (this.SimDesc != null)
		{
			this.RemoveSimDescriptor(this.SimDesc, true);
		}

		this.TypeEventConfig = foundTypCfg;
		this.SimDesc = SimMonoBehaviour.GetDBDescriptorByName("SpecialModule_Stele_" + this.TypeEventConfig.Name);
		this.AddSimDescriptor(this.SimDesc);

		this.gameEventManager.TriggerDungeonFIDSChangedEvent();

		this.SetVFXAndLights(null);
	}

	protected override void SetVFXAndLights(string vfxNameSuffix = null)
	{
		// The type name is appended to the suffix. For example, a null suffix with a type named
		// Red becomes "_Red". Until a type is set, no VFX or lights are set.
		if (this.TypeEventConfig != null)
		{
			base.SetVFXAndLights(vfxNameSuffix + "_" + this.TypeEventConfig.Name);
		}
	}

	public override void Power(bool on)
	{
		// Power(false) is ignored, so only powering on reaches the base class.
		if (on == true)
		{
			// call base class implementation
			base.Power(on);
		}
	}

	protected override void OnDeath(ulong attackerOwnerPlayerID)
	{
		// This removes the subscription added in Init, under the same ownership check.
		if (this.NetSyncElement.IsOwnedByLocalPlayer() == true)
		{
			this.gameEventManager.OnDungeonTurnChanged -= this.OnDungeonTurnChanged;
		}

		// hide health bar
		if (this.HealthCpnt != null)
		{
			this.HealthCpnt.HealthBar.HideBar();
		}

		// play break sound
		this.audioEmitter.PlayEvent("Master/Events/Stele_Explosion");

		// After this, SpecialMajorModule.OnDeath disables the collider.
		base.OnDeath(attackerOwnerPlayerID);
	}

	private void OnDestroy()
	{
		if (this.NetSyncElement.IsOwnedByLocalPlayer() == true)
		{
			this.gameEventManager.OnDungeonTurnChanged -= this.OnDungeonTurnChanged;
		}

		if (this.steleTimerLabel != null)
		{
			// The timer label is parented to a screen container, so it has to be destroyed
			// explicitly.
			Destroy(this.steleTimerLabel.gameObject);
		}
	}

	private void OnDungeonTurnChanged()
	{
		// count down one turn
		this.HealthCpnt.AddHealth(-1f, attackerOwnerPlayerID:0, ignoreInvincibility:true);

		this.UpdateTimerLabel();
	}

    // ====================================================
    // messages
    // ====================================================
    private void DisplayStelePanel()
    {
        // check for tactical mode and camera switching
		IGameCameraService gameCameraService = Services.GetService<IGameCameraService>();
		// The panel does not open while the tactical map is active, while the camera is switching,
		// or when it is already visible.
		if (gameCameraService.IsTacticalMapActive() || gameCameraService.IsSwitchingCamera)
		{
			return;
		}

		// try to fetch panel if exists
		StelePanel stelePanel = SingletonManager.Get<StelePanel>();
		if (stelePanel != null && stelePanel.IsVisible)
		{
			return;
		}

		// close other panels first
		IGameControlService gameControlService = Services.GetService<IGameControlService>();
		// Other panels close first. The shared panel is then rebound to this stele and refreshed
		// before it is shown.
		gameControlService.ClosePanelsAtStartOfInteraction();

		// (re)bind it to this module, update its content and display it
		stelePanel.Bind(this);
		stelePanel.RefreshContent();
		stelePanel.Show();
    }
    // left mouse button
	private void OnLeftClickDown(ClickDownInfo clickInfo)
	{
		this.DisplayStelePanel();
	}
    // right mouse button
	private void OnRightClickDown(ClickDownInfo clickInfo)
	{
		this.DisplayStelePanel();
	}

	// ====================================================
    // SpecialMajorModule methods
    // ====================================================
	public override void Interact(Hero interactingHero)
	{
		this.DisplayStelePanel();
	}

	// ====================================================
    // timer display
    // ====================================================
	private void UpdateTimerLabel()
	{
		if (this.steleTimerLabel != null)
		{
			// The label shows the current health followed by a fixed suffix.
			this.steleTimerLabel.Text = this.HealthCpnt.GetHealth().ToString() + " \\7818\\";
		}
	}
}
