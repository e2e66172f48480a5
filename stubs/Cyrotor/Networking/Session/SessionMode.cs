// Replacement for the framework's session modes: the four real modes once, the other spellings the game uses as aliases.
public enum SessionMode
{
	None = -1,
	Single = 0,
	Private = 1,
	Friends = 2,
	Public = 3,
	Local = Single,
	LAN = Single,
	OFFLINE_SINGLEPLAYER = Single,
	SinglePrivate = Private,
	MultiInSingle = Friends,
	SinglePublic = Public,
	WAN = Public,
	ONLINE_MULTIPLAYER = Public
}
