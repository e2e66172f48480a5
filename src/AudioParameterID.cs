/// <summary>
/// Gives a named audio parameter its unsigned numeric identifier.
/// </summary>
public enum AudioParameterID : uint
{
	MUSICPARAM_ENDLESSDUNGEON_JINGLE = 1u
}
