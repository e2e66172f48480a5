/// <summary>
/// Kinds of lobby: Private, Friends, Public and Invisible, numbered 0 to 3.
/// </summary>
public enum LobbyType
{
    Private,
    Friends,
    Public,
	Invisible
}
