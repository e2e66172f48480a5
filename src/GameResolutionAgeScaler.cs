/*
 * Sizes the attached AgeTransform to the current display resolution and keeps it in step with
 * changes. Start polls once per frame until the resolution service is registered, applies the
 * size, then subscribes to its change event.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GameResolutionAgeScaler : MonoBehaviour
{
	private void Awake()
	{
		this.ageTfm = base.GetComponent<AgeTransform>();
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
		int width = currentDisplayResolution.Width;
		int height = currentDisplayResolution.Height;
		this.ageTfm.Width = (float)width;
		this.ageTfm.Height = (float)height;
		// The division is integer and happens before the float cast, so an odd width such as 1365
		// gives -682, shifting the transform left and up by about half its size.
		this.ageTfm.PixelOffsetLeft = (float)(-width / 2);
		this.ageTfm.PixelOffsetTop = (float)(-height / 2);
	}

	/// <summary>
	/// Reapplies the display size; the scale argument is ignored.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		this.ApplyCurrentGameResolution();
	}

	private AgeTransform ageTfm;

	private IGameResolutionService gameResolutionManager;
}
