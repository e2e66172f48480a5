/*
 * Hides this stele timer element while the tactical map camera is active. Both the begin and end
 * toggle events call UpdateVisibility, which reads the camera service rather than the event's
 * flag. On touch control, Awake also sets a vertical screen offset of 20.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class SteleTimerPanel : MonoBehaviour
{
	protected void Awake()
	{
		this.ageTransform = base.GetComponent<AgeTransform>();
		this.gameCameraService = Services.GetService<IGameCameraService>();
		this.gameCameraService.OnBeginTacticalMapCameraToggle += this.UpdateVisibility;
		this.gameCameraService.OnEndTacticalMapCameraToggle += this.UpdateVisibility;
		if (Services.GetService<IInputService>().CurrentControlScheme == ControlScheme.Tactile)
		{
			base.GetComponent<GameToScreenPositionSync>().ScreenOffset = new Vector2(0f, 20f);
		}
	}

	private void UpdateVisibility(bool obj)
	{
		this.ageTransform.Visible = !this.gameCameraService.IsTacticalMapActive();
	}

	private IGameCameraService gameCameraService;

	private AgeTransform ageTransform;
}
