/// <summary>
/// Enumerates the six build environments a build can be tagged with.
/// </summary>
public enum BuildEnvironment
{
	PUBLIC,
	PRESS,
	QA,
	VIP,
	DEV,
	EXPO
}
