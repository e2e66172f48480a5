/// <summary>
/// Hero discovery states; Undiscovered and NotDiscovered both alias Unknown at value 0.
/// </summary>
public enum HeroStatus
{
	Unknown,
	Undiscovered = Unknown,
	NotDiscovered = Unknown,
	Discovered,
	Unlocked
}
