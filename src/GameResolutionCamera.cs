using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GameResolutionCamera : MonoBehaviour
{
	private void Awake()
	{
		this.cam = base.GetComponent<Camera>();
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
			float num = (float)currentDisplayResolution.Width / (float)screenResolution.Width;
			float num2 = (float)currentDisplayResolution.Height / (float)screenResolution.Height;
			this.cam.rect = new Rect((1f - num) / 2f, (1f - num2) / 2f, num, num2);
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
		float num = -this.cam.orthographicSize * ratio;
		float num2 = -num;
		float num3 = -this.cam.orthographicSize;
		float num4 = -num3;
		this.cam.projectionMatrix = Matrix4x4.Ortho(num, num2, num3, num4, this.cam.nearClipPlane, this.cam.farClipPlane);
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
