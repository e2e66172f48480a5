/*
 * Shows the blueprints the dungeon can research for a bound artifact, together with the cost of
 * resetting researches. Bind must run before the panel is shown, because OnShow, RefreshContent
 * and the reset handler all read the artifact's room and health component. RefreshContent rebuilds
 * the item table from the dungeon's list and binds each ResearchableBPItem back to this panel.
 * While the panel is shown, the dungeon's FIDS-changed event runs RefreshContent again. A
 * per-frame coroutine started in OnShow polls the controller reset input until OnHide clears
 * doUpdate, and the artifact's death hides the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;


public class ResearchPanel : PopupMenuPanelRoom
{
	
	
	[UnityEngine.SerializeField]
	private AgeTransform researchableBPTable;
	
	
	[UnityEngine.SerializeField]
	private UnityEngine.Transform researchableBPPfb;
	
	
	[UnityEngine.SerializeField]
	private AgePrimitiveLabel turnCountLabel;
	
	
	[UnityEngine.SerializeField]
	private AgePrimitiveLabel resetCostLabel;
	
	
	[UnityEngine.SerializeField]
	private AgeTransform resetButton;
	
	
	/// <summary>
	/// Set by Bind and cleared by Unbind. Every room lookup and health subscription goes through
	/// it, so it must be non-null while the panel is shown.
	/// </summary>
	private Artifact artifact;
	
	
	private Dungeon dungeon;
	
	
	private GameConfig gameconfig;
	
	
	private IInputService inputService;
	
	
	[UnityEngine.SerializeField]
	private AgeTransform tooltipDock;
	
	
	/// <summary>
	/// Loop flag for UpdateLoop; when OnHide sets it false, the coroutine ends on its next pass.
	/// </summary>
	private bool doUpdate;
	
	
	protected override void Awake()
	{
		base.Awake();
		this.inputService = Services.GetService<IInputService>();
	}
	
	
	/// <summary>
	/// The room comes from the bound artifact, so GetRoom needs Bind to have run first.
	/// </summary>
	protected override Room GetRoom()
	{
		return this.artifact.RoomElement.ParentRoom;
	}
	
	
	public void Bind(Artifact artifact)
	{
		this.artifact = artifact;
	}
	
	
	public void Unbind()
	{
		this.UnbindResearchableBPItems();
		this.artifact = null;
	}
	
	
	public override void RefreshContent()
	{
		base.RefreshContent();
		// dungeon and gameconfig are fetched on the first refresh and then kept.
		// OnResetButtonClick reads both, so it relies on a refresh having already happened.
		if (this.dungeon == null)
		{
			this.dungeon = SingletonManager.Get<Dungeon>(true);
		}
		if (this.gameconfig == null)
		{
			this.gameconfig = GameConfig.GetGameConfig();
		}
		// Existing items are unbound before the table is reserved and refilled, so reused or
		// leftover rows drop their artifact and panel references.
		this.UnbindResearchableBPItems();
		BluePrintConfig[] researchableBPs = SingletonManager.Get<Dungeon>(true).GetResearchableBPs();
		this.researchableBPTable.ReserveChildren(researchableBPs.Length, this.researchableBPPfb, "ResearchableBPItem");
		this.researchableBPTable.RefreshChildrenArray<BluePrintConfig>(researchableBPs, new AgeTransform.RefreshTableItem<BluePrintConfig>(this.RefreshResearchableBPItem), true, false);
		float value = this.gameconfig.ResetResearchesCost.GetValue(this.artifact.RoomElement.ParentRoom);
		// The label format depends on whether the local player's science stock covers the cost,
		// and an equal stock counts as affordable: stock 50 against cost 50 picks the OK format.
		string stringKey = (Player.LocalPlayer.ScienceStock >= value) ? "%ResearchCostOKFormat" : "%ResearchCostKOFormat";
		this.resetCostLabel.Text = AgeLocalizer.Instance.LocalizeString(stringKey).Replace("$Value", value.ToString());
		// The reset button is visible only while at least one blueprint is researchable.
		this.resetButton.Visible = (researchableBPs != null && researchableBPs.Length > 0);
	}
	
	
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// OnHide removes both subscriptions made here, so every show needs a matching hide or the
		// handlers stack up.
		base.gameEventManager.OnDungeonFIDSChanged += this.OnDungeonFIDSChanged;
		this.artifact.HealthCpnt.OnDeath += this.OnArtifactDeath;
		IGameControlService gameControlManager = Services.GetService<IGameControlService>();
		Diagnostics.Assert(!(gameControlManager == null));
		gameControlManager.SetHeroStatsPanelDisplay(false, false, true);
		// Started only after the base show has finished; it runs until OnHide clears doUpdate.
		base.StartCoroutine(this.UpdateLoop());
		yield break;
	}
	
	
	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		this.doUpdate = false;
		base.gameEventManager.OnDungeonFIDSChanged -= this.OnDungeonFIDSChanged;
		this.artifact.HealthCpnt.OnDeath -= this.OnArtifactDeath;
		// Under the controller scheme, the TopPanel selection category is unset as the panel
		// hides.
		if (this.inputService.CurrentControlScheme == ControlScheme.Controller)
		{
			if (this.selectableManager == null)
			{
				this.selectableManager = SingletonManager.Get<SelectableManager>(true);
			}
			this.selectableManager.UnsetCategory(SelectionCategory.TopPanel, -1);
		}
		yield break;
	}
	
	
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// The label's current text is used as the localization key, and $TurnCount in the result
		// is replaced with the configured blueprint research turn count.
		this.turnCountLabel.Text = AgeLocalizer.Instance.LocalizeString(this.turnCountLabel.Text).Replace("$TurnCount", GameConfig.GetGameConfig().BluePrintResearchTurnCount.ToString());
		yield break;
	}
	
	
	private void UnbindResearchableBPItems()
	{
		List<ResearchableBPItem> children = this.researchableBPTable.GetChildren<ResearchableBPItem>(true);
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Unbind();
		}
	}
	
	
	private void RefreshResearchableBPItem(AgeTransform tableItem, BluePrintConfig bpConfig, int index)
	{
		ResearchableBPItem component = tableItem.GetComponent<ResearchableBPItem>();
		component.Bind(this.artifact, bpConfig, this, this.tooltipDock);
		component.RefreshContent();
	}
	
	
	private void OnCloseButtonClick()
	{
		this.Hide(false);
	}
	
	
	private void OnArtifactDeath(ulong attackerOwnerPlayerID = 0UL)
	{
		this.Hide(false);
	}
	
	
	private void OnDungeonFIDSChanged()
	{
		this.RefreshContent();
	}
	
	
	private void OnResetButtonClick()
	{
		// The cost is evaluated again for the artifact's room at click time. Researches are reset
		// only when ConsumeScience succeeds, and the button modifiers then play as feedback.
		// Otherwise a localized error notification is queued.
		float value = this.gameconfig.ResetResearchesCost.GetValue(this.artifact.RoomElement.ParentRoom);
		if (Player.LocalPlayer.ConsumeScience(value))
		{
			this.dungeon.ResetResearches();
			this.resetButton.StartAllModifiers(true, false);
			return;
		}
		this.dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_ResetResearchesFailResources"));
	}
	
	
	private IEnumerator UpdateLoop()
	{
		this.doUpdate = true;
		while (this.doUpdate)
		{
			// The reset shortcut is read only under the controller scheme, once per frame, and it
			// goes through the same path as a button click.
			if (this.inputService.CurrentControlScheme == ControlScheme.Controller && this.inputService.GetControlDown(Control.ResetResearches))
			{
				this.OnResetButtonClick();
			}
			yield return null;
		}
		yield break;
	}
}
