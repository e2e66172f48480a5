/*
 * Fits a camera to the display resolution chosen by the resolution service. Start waits for the
 * service, applies the settings and subscribes to changes. Applying shrinks the viewport rect to
 * the display area centred in the window and, when the display aspect differs from the gameplay
 * aspect, replaces the projection with an orthographic one built from the gameplay aspect. Update
 * rebuilds that projection when the orthographic size changes, if enabled.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GameResolutionCamera : MonoBehaviour
{
	private void Awake()
	{
		this.cam = base.GetComponent<Camera>();
		// Seeds the change detection in Update so the starting size does not count as a change.
		this.previousCamOrthoSize = this.cam.orthographicSize;
	}

	private IEnumerator Start()
	{
		this.gameResolutionManager = Services.GetService<IGameResolutionService>();
		while (this.gameResolutionManager == null)
		{
			yield return null;
			this.gameResolutionManager = Services.GetService<IGameResolutionService>();
		}
		this.ApplyCurrentGameResolution();
		this.gameResolutionManager.OnGameResolutionChanged += this.OnGameResolutionChanged;
		yield break;
	}

	private void OnGameResolutionChanged()
	{
		this.ApplyCurrentGameResolution();
	}

	private void ApplyCurrentGameResolution()
	{
		ScreenResolution currentDisplayResolution = this.gameResolutionManager.GetCurrentDisplayResolution();
		ScreenResolution screenResolution = this.gameResolutionManager.CurrentGameResolution.ScreenResolution;
		this.currentRatio = currentDisplayResolution.GetRatio();
		if (currentDisplayResolution.Width != screenResolution.Width || currentDisplayResolution.Height != screenResolution.Height)
		{
			float widthScale = (float)currentDisplayResolution.Width / (float)screenResolution.Width;
			float heightScale = (float)currentDisplayResolution.Height / (float)screenResolution.Height;
			// Example: a 1280x720 display inside a 1920x1080 window gives scales of 0.667 on both
			// axes and a rect starting at 0.1667, centring the viewport with equal borders.
			this.cam.rect = new Rect((1f - widthScale) / 2f, (1f - heightScale) / 2f, widthScale, heightScale);
		}
		else
		{
			this.cam.rect = new Rect(0f, 0f, 1f, 1f);
		}
		float ratio = this.gameResolutionManager.GameplayResolution.GetRatio();
		this.differentRatio = (this.currentRatio != ratio);
		if (this.differentRatio)
		{
			this.UpdateCamProjectionMatrix();
		}
		else
		{
			this.cam.ResetProjectionMatrix();
		}
	}

	private void UpdateCamProjectionMatrix()
	{
		float ratio = this.gameResolutionManager.GameplayResolution.GetRatio();
		// Half-width is the orthographic size times the gameplay aspect, so the gameplay aspect is
		// kept even when the viewport aspect differs.
		float left = -this.cam.orthographicSize * ratio;
		float right = -left;
		float bottom = -this.cam.orthographicSize;
		float top = -bottom;
		this.cam.projectionMatrix = Matrix4x4.Ortho(left, right, bottom, top, this.cam.nearClipPlane, this.cam.farClipPlane);
	}

	private void Update()
	{
		if (this.previousCamOrthoSize != this.cam.orthographicSize)
		{
			if (this.monitorOrthoSizeChanges && this.differentRatio)
			{
				this.UpdateCamProjectionMatrix();
			}
			this.previousCamOrthoSize = this.cam.orthographicSize;
		}
	}

	[SerializeField]
	private bool monitorOrthoSizeChanges;

	private Camera cam;

	private bool differentRatio;

	private float currentRatio;

	private float previousCamOrthoSize;

	private IGameResolutionService gameResolutionManager;
}
