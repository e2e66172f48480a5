/*
 * Serializable display setting: screen resolution, fullscreen flag and resolution mode.
 */
using System;

[Serializable]
public struct GameResolution
{
	public ScreenResolution ScreenResolution;

	public bool Fullscreen;

	public ResolutionMode Mode;
}
