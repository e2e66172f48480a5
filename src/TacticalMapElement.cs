/*
 * Base for tactical map sprites: the sprite animation plays while the tactical map is active or
 * the camera is switching, and stops otherwise. Start is a coroutine that waits for the camera
 * service, subscribes to both toggle events, and applies the current state once.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class TacticalMapElement : MonoBehaviour
{
	protected virtual bool ShouldBeDisplayed ()
	{
		// Returns false until the camera service has been found.
		return this.gameCamManager != null && (this.gameCamManager.IsTacticalMapActive () || this.gameCamManager.IsSwitchingCamera);
	}

	protected virtual void Awake ()
	{
		this.anim = base.GetComponent<SpriteAnimationRuntime2> ();
	}

	private IEnumerator Start ()
	{
		this.gameCamManager = Services.GetService<IGameCameraService> ();
		while (this.gameCamManager == null) {
			yield return null;
			this.gameCamManager = Services.GetService<IGameCameraService> ();
		}
		this.gameCamManager.OnBeginTacticalMapCameraToggle += this.OnBeginOrEndTacticalMapCameraToggle;
		this.gameCamManager.OnEndTacticalMapCameraToggle += this.OnBeginOrEndTacticalMapCameraToggle;
		// Applies the current state at once rather than waiting for the next toggle.
		this.OnBeginOrEndTacticalMapCameraToggle (this.ShouldBeDisplayed ());
		yield break;
	}

	private void OnDestroy ()
	{
		if (this.gameCamManager != null) {
			this.gameCamManager.OnEndTacticalMapCameraToggle -= this.OnBeginOrEndTacticalMapCameraToggle;
			this.gameCamManager.OnBeginTacticalMapCameraToggle -= this.OnBeginOrEndTacticalMapCameraToggle;
		}
	}

	/// <summary>
	/// The flag is ignored; ShouldBeDisplayed reads the state again, so begin and end toggles share
	/// one handler.
	/// </summary>
	private void OnBeginOrEndTacticalMapCameraToggle (bool on)
	{
		if (this.ShouldBeDisplayed ()) {
			this.anim.Play (true);
		} else {
			this.anim.Stop (true);
		}
	}

	protected IGameCameraService gameCamManager;

	protected SpriteAnimationRuntime2 anim;
}
