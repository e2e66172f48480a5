/*
 * Resolution and VSync service: it loads saved settings while binding, registers itself as
 * IGameResolutionService, and applies a GameResolution to the window. The resolution setters copy
 * CurrentGameResolution, change one field and go through SetGameResolution, which logs, calls
 * Screen.SetResolution and raises OnGameResolutionChanged. The display resolution is derived from
 * the window size and mode: pixel perfect takes the largest integer multiple of the gameplay
 * resolution that fits, same ratio scales the gameplay resolution to fit, and anything else uses
 * the window size. Borders are half the size difference.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GameResolutionManager : global::Cyrotor.Unity.Framework.Manager, IService, IGameResolutionService
{
	public event OnGameResolutionChangedEventHandler OnGameResolutionChanged;

	public event OnVSyncChangedEventHandler OnVSyncChanged;

	public GameResolution CurrentGameResolution { get; private set; }

	public ScreenResolution GameplayResolution
	{
		get
		{
			return this.gameplayResolution;
		}
	}

	public bool VSync
	{
		get
		{
			// Counts as on only when vSyncCount is exactly 1; a value of 2 reads as off.
			return QualitySettings.vSyncCount == 1;
		}
	}

	public override IEnumerator BindServices()
	{
		// Saved settings are applied before the service is registered, so components polling for
		// it only see an initialised resolution.
		yield return base.BindServices();
		this.RestoreSavedResolution();
		this.RestoreSavedVSync();
		Services.AddService<IGameResolutionService>(this);
		yield break;
	}

	public ScreenResolution[] GetAvailableScreenResolutions()
	{
		// Built once and cached; later calls return the same array.
		if (this.availableScreenResolutions == null)
		{
			Resolution[] resolutions = Screen.resolutions;
			this.availableScreenResolutions = new ScreenResolution[resolutions.Length];
			ScreenResolution screenResolution;
			screenResolution = default(ScreenResolution);
			List<ScreenResolution> highEnoughResolutions = new List<ScreenResolution>();
			// Walks Screen.resolutions from the end, so the list reverses the order Unity reports,
			// and drops sizes below minResolution. Only width and height are kept, so entries
			// differing only in refresh rate produce equal values.
			for (int i = resolutions.Length - 1; i >= 0; i--)
			{
				screenResolution.Width = resolutions[i].width;
				screenResolution.Height = resolutions[i].height;
				if (this.IsResolutionHighEnough(screenResolution))
				{
					highEnoughResolutions.Add(screenResolution);
				}
			}
			this.availableScreenResolutions = highEnoughResolutions.ToArray();
		}
		return this.availableScreenResolutions;
	}

	/// <summary>
	/// Mode is not passed to Screen.SetResolution; it only affects the display resolution that
	/// listeners compute afterwards.
	/// </summary>
	public void SetGameResolution(GameResolution resolution)
	{
		this.CurrentGameResolution = resolution;
		string format = "SetGameResolution {0}x{1} FS={2} M={3}";
		object[] logArgs = new object[4];
		int widthIndex = 0;
		GameResolution currentGameResolution = this.CurrentGameResolution;
		logArgs[widthIndex] = currentGameResolution.ScreenResolution.Width;
		int heightIndex = 1;
		GameResolution currentGameResolution2 = this.CurrentGameResolution;
		logArgs[heightIndex] = currentGameResolution2.ScreenResolution.Height;
		logArgs[2] = this.CurrentGameResolution.Fullscreen;
		logArgs[3] = this.CurrentGameResolution.Mode;
		Diagnostics.Log(format, logArgs);
		GameResolution currentGameResolution3 = this.CurrentGameResolution;
		int width = currentGameResolution3.ScreenResolution.Width;
		GameResolution currentGameResolution4 = this.CurrentGameResolution;
		Screen.SetResolution(width, currentGameResolution4.ScreenResolution.Height, this.CurrentGameResolution.Fullscreen);
		if (this.OnGameResolutionChanged != null)
		{
			this.OnGameResolutionChanged();
		}
	}

	public void SetScreenResolution(ScreenResolution screenResolution)
	{
		// Works on a copy of the current struct value, so the other fields keep their values; the
		// change event fires even when nothing changed.
		GameResolution currentGameResolution = this.CurrentGameResolution;
		currentGameResolution.ScreenResolution = screenResolution;
		this.SetGameResolution(currentGameResolution);
	}

	public void SetFullscreen(bool fullscreen)
	{
		GameResolution currentGameResolution = this.CurrentGameResolution;
		currentGameResolution.Fullscreen = fullscreen;
		this.SetGameResolution(currentGameResolution);
	}

	public void SetVSync(bool vSync)
	{
		QualitySettings.vSyncCount = ((!vSync) ? 0 : 1);
	}

	public void RestoreSavedVSync()
	{
		// Defaults to VSync on when nothing is saved; unlike SetVSync, restoring also raises
		// OnVSyncChanged.
		bool savedVSync = global::Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(this.registryVSyncValue, true);
		this.SetVSync(savedVSync);
		if (this.OnVSyncChanged != null)
		{
			this.OnVSyncChanged();
		}
	}

	public void SaveVSync()
	{
		// Saves the live QualitySettings value, that is, whatever is currently in effect.
		global::Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(this.registryVSyncValue, this.VSync);
	}

	public void SetResolutionMode(ResolutionMode mode)
	{
		GameResolution currentGameResolution = this.CurrentGameResolution;
		currentGameResolution.Mode = mode;
		this.SetGameResolution(currentGameResolution);
	}

	public void RestoreSavedResolution()
	{
		GameResolution resolution;
		resolution = default(GameResolution);
		// Missing keys fall back to the current window size and fullscreen state, and the mode
		// falls back to NoBorders.
		resolution.ScreenResolution.Width = global::Cyrotor.Unity.Framework.Application.Registry.GetValue<int>(this.registryWidthValue, Screen.width);
		resolution.ScreenResolution.Height = global::Cyrotor.Unity.Framework.Application.Registry.GetValue<int>(this.registryHeightValue, Screen.height);
		resolution.Fullscreen = global::Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(this.registryFullscreenValue, Screen.fullScreen);
		resolution.Mode = global::Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(this.registryResolutionModeValue, ResolutionMode.NoBorders.ToString()).ToEnum<ResolutionMode>();
		this.SetGameResolution(resolution);
	}

	public void SaveCurrentGameResolution()
	{
		// Writes the four keys read by RestoreSavedResolution; SetGameResolution does not call
		// this.
		Registry registry = global::Cyrotor.Unity.Framework.Application.Registry;
		StaticString widthKey = this.registryWidthValue;
		GameResolution currentGameResolution = this.CurrentGameResolution;
		registry.SetValue<int>(widthKey, currentGameResolution.ScreenResolution.Width);
		Registry registry2 = global::Cyrotor.Unity.Framework.Application.Registry;
		StaticString heightKey = this.registryHeightValue;
		GameResolution currentGameResolution2 = this.CurrentGameResolution;
		registry2.SetValue<int>(heightKey, currentGameResolution2.ScreenResolution.Height);
		global::Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(this.registryFullscreenValue, this.CurrentGameResolution.Fullscreen);
		global::Cyrotor.Unity.Framework.Application.Registry.SetValue<ResolutionMode>(this.registryResolutionModeValue, this.CurrentGameResolution.Mode);
	}

	public ScreenResolution GetCurrentDisplayResolution()
	{
		return this.GetDisplayResolution(this.CurrentGameResolution);
	}

	private ScreenResolution GetDisplayResolution(GameResolution gameResolution)
	{
		// Falls back to the window size when it is below minResolution, when no pixel-perfect
		// multiple fits (logged as an error), or for modes other than PixelPerfect and SameRatio.
		if (this.IsResolutionHighEnough(gameResolution.ScreenResolution))
		{
			switch (gameResolution.Mode)
			{
			case ResolutionMode.PixelPerfect:
			{
				ScreenResolution result;
				if (this.TryGetBestPixelPerfectResolution(gameResolution.ScreenResolution, out result))
				{
					return result;
				}
				Diagnostics.LogError("No pixel perfect resolution found for {0}x{1}", new object[]
				{
					gameResolution.ScreenResolution.Width,
					gameResolution.ScreenResolution.Height
				});
				break;
			}
			case ResolutionMode.SameRatio:
				return this.GetBestSameRatioResolution(gameResolution.ScreenResolution);
			}
			return gameResolution.ScreenResolution;
		}
		return gameResolution.ScreenResolution;
	}

	public Vector2 GetCurrentResolutionBorders()
	{
		return this.GetGameResolutionBorders(this.CurrentGameResolution);
	}

	private Vector2 GetGameResolutionBorders(GameResolution gameResolution)
	{
		// Example: a 1920x1080 window with a 1280x720 display gives borders of (320, 180) on each
		// side.
		return this.GetBordersBetweenResolutions(this.GetDisplayResolution(gameResolution), gameResolution.ScreenResolution);
	}

	private Vector2 GetBordersBetweenResolutions(ScreenResolution resolution1, ScreenResolution resolution2)
	{
		return new Vector2(((float)resolution2.Width - (float)resolution1.Width) / 2f, ((float)resolution2.Height - (float)resolution1.Height) / 2f);
	}

	public bool IsResolutionPixelPerfect(ScreenResolution screenResolution)
	{
		// Needs the gameplay aspect and a width that is a whole multiple of the gameplay width.
		// Example with gameplay 640x360: 1920x1080 gives 3 remainder 0, so it passes; 1600x900
		// leaves remainder 320, so it fails.
		return this.IsResolutionSameRatio(screenResolution) && screenResolution.Width / this.gameplayResolution.Width >= 1 && screenResolution.Width % this.gameplayResolution.Width == 0;
	}

	public bool IsResolutionSameRatio(ScreenResolution screenResolution)
	{
		float gameplayRatio = this.gameplayResolution.GetRatio();
		float screenRatio = screenResolution.GetRatio();
		// Exact float equality: 1920x1080 and 1280x720 both divide to the same 16/9 value, while
		// 1366x768 does not match them.
		return screenRatio == gameplayRatio;
	}

	public bool IsResolutionHighEnough(ScreenResolution screenResolution)
	{
		return screenResolution.Width >= this.minResolution.Width && screenResolution.Height >= this.minResolution.Height;
	}

	/// <summary>
	/// Returns the input if it is already pixel perfect; otherwise it tries scales 1, 2, 3 and so
	/// on of gameplayResolution and keeps the last one that fits both axes. Example with gameplay
	/// 640x360 and screen 1600x900: scale 2 gives 1280x720, scale 3 is too big. Returns false when
	/// even scale 1 does not fit.
	/// </summary>
	public bool TryGetBestPixelPerfectResolution(ScreenResolution screenResolution, out ScreenResolution pixelPerfectResolution)
	{
		if (this.IsResolutionPixelPerfect(screenResolution))
		{
			pixelPerfectResolution = screenResolution;
			return true;
		}
		pixelPerfectResolution = default(ScreenResolution);
		int scale = 1;
		bool result = false;
		ScreenResolution candidateResolution = default(ScreenResolution);
		for (;;)
		{
			candidateResolution.Width = scale * this.gameplayResolution.Width;
			candidateResolution.Height = scale * this.gameplayResolution.Height;
			if (candidateResolution.Width > screenResolution.Width || candidateResolution.Height > screenResolution.Height)
			{
				break;
			}
			pixelPerfectResolution = candidateResolution;
			result = true;
			scale++;
		}
		return result;
	}

	public ScreenResolution GetBestSameRatioResolution(ScreenResolution screenResolution)
	{
		// Takes the smaller axis scale so the result fits, rounds, and clamps to the screen size.
		// Example with gameplay 640x360 and screen 1600x1000: the scales are 2.5 and 2.78, giving
		// 1600x900.
		float widthScale = (float)screenResolution.Width / (float)this.gameplayResolution.Width;
		float heightScale = (float)screenResolution.Height / (float)this.gameplayResolution.Height;
		float scale = Mathf.Min(widthScale, heightScale);
		return new ScreenResolution
		{
			Width = Mathf.Min(GenericUtilities.RoundHalfAwayFromZeroToInt((float)this.gameplayResolution.Width * scale), screenResolution.Width),
			Height = Mathf.Min(GenericUtilities.RoundHalfAwayFromZeroToInt((float)this.gameplayResolution.Height * scale), screenResolution.Height)
		};
	}

	[SerializeField]
	private ScreenResolution gameplayResolution;

	[SerializeField]
	private ScreenResolution minResolution;

	private ScreenResolution[] availableScreenResolutions;

	private readonly StaticString registryWidthValue = "Settings/Video/Resolution/Width";

	private readonly StaticString registryHeightValue = "Settings/Video/Resolution/Height";

	private readonly StaticString registryFullscreenValue = "Settings/Video/Resolution/Fullscreen";

	private readonly StaticString registryResolutionModeValue = "Settings/Video/Resolution/Mode";

	private readonly StaticString registryVSyncValue = "Settings/Video/VSync";
}
