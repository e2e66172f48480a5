
/// <summary>
/// Three change policies; Normal is 0, so an unset field means Normal.
/// </summary>
public enum UserChangePolicy
{
	Normal,
	Silent,
	Ignore
}
