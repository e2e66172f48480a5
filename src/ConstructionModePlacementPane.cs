/*
 * Shows the blueprint chosen for construction while the player places it, and moves the selection
 * to another category on input or shortly after a module is built. OnShow binds the item to the
 * blueprint config named by the game-control service, subscribes to module-built events and starts
 * a per-frame coroutine. OnHide unsubscribes, unbinds and clears doUpdate, so the coroutine ends
 * at its next check. The built handler and the coroutine share firstModuleBuilt and
 * autoCloseRemainingTime, which drive the automatic switch.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ConstructionModePlacementPane : GuiPanel
{
	public override void RefreshContent()
	{
		base.RefreshContent();
		// The name is read again on every refresh, so the item follows whatever blueprint the
		// service currently holds.
		string constructionBPName = Services.GetService<IGameControlService>().ConstructionBPName;
		BluePrintConfig bpConfig = Databases.GetDatabase<BluePrintConfig>(false).GetValue(constructionBPName);
		this.currentModuleItem.Bind(bpConfig);
		this.currentModuleItem.RefreshContent(base.GuiService.GuiPanelHelper, false);
	}

	protected override void Awake()
	{
		base.Awake();
		this.inputService = Services.GetService<IInputService>();
		this.selectableManager = SingletonManager.Get<SelectableManager>(true);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		Services.GetService<IGameEventService>().OnModuleBuilt -= this.ConstructionModePlacementPane_OnModuleBuilt;
		this.currentModuleItem.Unbind();
		// UpdateLoop tests this flag once per frame, so it stops on the next frame; OnShow sets it
		// again before starting a new loop.
		this.doUpdate = false;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Reset so a new showing does not inherit a pending auto-close from an earlier one.
		this.firstModuleBuilt = false;
		string bpCfgName = Services.GetService<IGameControlService>().ConstructionBPName;
		BluePrintConfig bpConfig = Databases.GetDatabase<BluePrintConfig>(false).GetValue(bpCfgName);
		this.currentModuleItem.Bind(bpConfig);
		this.currentModuleItem.RefreshContent(base.GuiService.GuiPanelHelper, false);
		Services.GetService<IGameEventService>().OnModuleBuilt += this.ConstructionModePlacementPane_OnModuleBuilt;
		this.doUpdate = true;
		base.StartCoroutine(this.UpdateLoop());
		yield break;
	}

	private void ConstructionModePlacementPane_OnModuleBuilt(BluePrintConfig bpConfig)
	{
		this.firstModuleBuilt = true;
		// Each build restarts the countdown, so a second build within two seconds postpones the
		// switch.
		this.autoCloseRemainingTime = ConstructionModePlacementPane.AutoCloseDuration;
	}

	private IEnumerator UpdateLoop()
	{
		while (this.doUpdate)
		{
			// Input and the countdown are handled only while the selection category is
			// RoomForBuild; in any other category the countdown does not advance.
			if (this.selectableManager.CurrentCategory.Category == SelectionCategory.RoomForBuild)
			{
				// Button presses are ignored while the panel is still showing or hiding.
				if (this.inputService.GetControlDown(Control.LeftAnalogStick) && !base.IsShowing && !base.IsHiding)
				{
					this.selectableManager.SetCategory(SelectionCategory.RoomForMove, -1, false);
				}
				else if (this.inputService.GetControlDown(Control.Menu) && !base.IsShowing && !base.IsHiding)
				{
					this.selectableManager.SetCategory(SelectionCategory.BuildMenu, -1, false);
				}
				else if (this.firstModuleBuilt)
				{
					// At 60 frames per second, deltaTime is about 0.0167, so the 2-second
					// countdown lasts about 120 frames before the switch to RoomForMove.
					if (this.autoCloseRemainingTime > 0f)
					{
						this.autoCloseRemainingTime -= Time.deltaTime;
					}
					else
					{
						this.selectableManager.SetCategory(SelectionCategory.RoomForMove, -1, false);
					}
				}
			}
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Seconds from the last module built until the selection moves to RoomForMove.
	/// </summary>
	public const float AutoCloseDuration = 2f;

	[SerializeField]
	private ConstructibleModuleItem currentModuleItem;

	private bool doUpdate;

	private IInputService inputService;

	private SelectableManager selectableManager;

	private bool firstModuleBuilt;

	private float autoCloseRemainingTime;
}
