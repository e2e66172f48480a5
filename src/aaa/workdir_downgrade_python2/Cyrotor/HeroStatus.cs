public enum HeroStatus
{
	Unknown,
	Discovered,
	Unlocked
}
