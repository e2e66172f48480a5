/*
 * Text bubble anchored to a scene transform plus a screen offset, optionally hidden after a delay.
 * Display hides any current bubble at once and gives up while the tactical map is active or the
 * camera is switching. It then stores the anchor and offset, which OnShow applies to
 * GameToScreenPositionSync and OnHide clears. With a gamepad, OnShow also focuses the camera on
 * worldPosition. Only the five-argument overload sets that field; the shorter one leaves the last
 * stored position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;

public class DialogPanel : AutoCloseGuiPanel
{
	[SerializeField]
	private AgePrimitiveLabel textLabel;

	private Transform anchor;
	private Vector2 offset;
	private Vector3 worldPosition;
	private IGameCameraService gameCameraService;
	private IInputService inputService;

	protected override void Awake()
	{
		base.Awake();

		gameCameraService = Services.GetService<IGameCameraService>();
		inputService = Services.GetService<IInputService>();
	}

	public void Display(string text, Transform tfm, Vector2 offset, float duration = -1f)
	{
		// The instant hide clears the previous anchor before the new text and anchor are stored.
		this.Hide(true);

		if (gameCameraService.IsTacticalMapActive() || gameCameraService.IsSwitchingCamera)
			return;

		this.textLabel.Text = text;
		this.anchor = tfm;
		this.offset = offset;

		this.ShowWhenFinishedHiding();

		// The default of -1 leaves the bubble up until something hides it; 3f, for example, calls
		// HideDialog by name after three seconds.
		if (duration >= 0)
			this.Invoke("HideDialog", duration);
	}

	public void Display(string text, Transform tfm, Vector2 offset, Vector3 worldPosition, float duration = -1f)
	{
		this.worldPosition = worldPosition;
		this.Display(text, tfm, offset, duration);
	}

	private void HideDialog()
	{
		this.Hide();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		GetComponent<GameToScreenPositionSync>().GameEntityTfm = anchor;
		GetComponent<GameToScreenPositionSync>().ScreenOffset = offset;

		// Focus on the dialog when displayed (only with a gamepad)
		if (this.inputService.CurrentControlScheme == ControlScheme.Gamepad)
			this.gameCameraService.Focus(this.worldPosition, LerpType.Linear);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		GetComponent<GameToScreenPositionSync>().GameEntityTfm = null;
		GetComponent<GameToScreenPositionSync>().ScreenOffset = Vector2.zero;
		anchor = null;

		yield return base.OnHide(instant);
	}
}
