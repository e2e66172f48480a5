/*
 * Serializable search entry pairing a path with a pattern, which Disabled can switch off.
 */
using System;

[Serializable]
public struct AssetSearch
{
	public string Path;

	public string Pattern;

	public bool Disabled;
}
