/// <summary>
/// Enumerates the build platforms, with NoSteam as a separate entry.
/// </summary>
public enum BuildPlatform
{
	Windows,
	Mac,
	Linux,
	iPad,
	XBoxOne,
	NoSteam
}
