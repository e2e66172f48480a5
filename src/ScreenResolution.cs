/*
 * Serializable pixel size; the ratio is width over height, for example 1920x1080 gives about
 * 1.778.
 */
using System;

[Serializable]
public struct ScreenResolution
{
	public float GetRatio()
	{
		return (float)this.Width / (float)this.Height;
	}

	public int Width;

	public int Height;
}
