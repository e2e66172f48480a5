/*
 * Heads-up panel showing the dungeon level and turn count, an action-phase animation, and a pause
 * toggle whose state follows Time.timeScale. Load subscribes to turn and phase change events and
 * Unload removes them; each event refreshes the panel, and a turn change also plays a glow. Update
 * hides the action-phase animation once it has finished after the phase ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class TurnPanel : GuiPanel
{
	[SerializeField]
	private AgePrimitiveLabel turnCountLabel;

	[SerializeField]
	private AgePrimitiveLabel levelNumberLabel;

	[SerializeField]
	private AgeModifier glowMod;

	[SerializeField]
	private AgeModifier actionModeMod;

	[SerializeField]
	private AgeModifier actionModeEndMod;

	[SerializeField]
	private AgeControlToggleRadial pauseToggle;

	[SerializeField]
	private AgeModifierColorSwitch pauseToggleColorSwitch;

	[SerializeField]
	private AgeTransform xboxIcon;

	public AgeTransform XboxIcon
	{
		get
		{
			return this.xboxIcon;
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
		this.levelNumberLabel.Text = dungeon.Level.ToString();
		// The label shows Turn minus one, so a dungeon on turn 5 displays 4.
		this.turnCountLabel.Text = AgeLocalizer.Instance.LocalizeString("%TurnCount").Replace("$Turn", (dungeon.Turn - 1).ToString());
		if (dungeon.CurrentGamePhase == GamePhase.Action)
		{
			// The animation restarts only if it is not already looping, so repeated refreshes
			// during the action phase do not reset it.
			if (!this.actionModeMod.IsStarted() || !this.actionModeMod.Repeating)
			{
				this.actionModeMod.AgeTransform.Visible = true;
				this.actionModeMod.StartAnimation();
			}
			this.actionModeMod.Repeating = true;
		}
		else if (this.actionModeMod.IsStarted())
		{
			// Outside the action phase the animation stops repeating and ends its current cycle;
			// Update hides it once complete.
			this.actionModeMod.Repeating = false;
		}
		IGameControlService service = Services.GetService<IGameControlService>();
		List<GuiError> errors = new List<GuiError>();
		// When pausing is allowed the toggle reflects whether time is stopped; otherwise it is
		// disabled, shown off, and its tooltip carries the first error message.
		if (service.CanPauseGame(errors, false))
		{
			this.pauseToggle.AgeTransform.Enable = true;
			this.pauseToggle.State = (Time.timeScale == 0f);
			this.pauseToggle.AgeTransform.AgeTooltip.Content = null;
		}
		else
		{
			this.pauseToggle.AgeTransform.Enable = false;
			this.pauseToggle.State = false;
			this.pauseToggle.AgeTransform.AgeTooltip.Content = GuiError.FirstLocalizedMessage(errors, "Tooltip");
		}
	}

	public override void Load()
	{
		base.Load();
		IGameEventService service = Services.GetService<IGameEventService>();
		service.OnDungeonTurnChanged += this.OnDungeonTurnChanged;
		service.OnGamePhaseChanged += this.OnGamePhaseChanged;
		// The color switch keeps animating while time is paused.
		this.pauseToggleColorSwitch.TimeScaleDependant = false;
	}

	public override void Unload()
	{
		base.Unload();
		IGameEventService service = Services.GetService<IGameEventService>();
		service.OnDungeonTurnChanged -= this.OnDungeonTurnChanged;
		service.OnGamePhaseChanged -= this.OnGamePhaseChanged;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	private void Update()
	{
		// Hides the action-phase animation once it has stopped repeating and completed its last
		// cycle.
		if (this.actionModeMod.AgeTransform.Visible && !this.actionModeMod.Repeating && this.actionModeMod.IsComplete())
		{
			this.actionModeMod.AgeTransform.Visible = false;
		}
	}

	/// <summary>
	/// A new turn refreshes the labels and plays the glow animation.
	/// </summary>
	private void OnDungeonTurnChanged()
	{
		this.RefreshContent();
		this.glowMod.StartAnimation();
	}

	private void OnGamePhaseChanged()
	{
		this.RefreshContent();
	}

	/// <summary>
	/// Toggles pause only when the game control service allows pausing, checked again at the moment
	/// of the toggle.
	/// </summary>
	private void OnTogglePause()
	{
		IGameControlService service = Services.GetService<IGameControlService>();
		if (service.CanPauseGame(null, false))
		{
			service.ToggleGamePause();
		}
	}
}
