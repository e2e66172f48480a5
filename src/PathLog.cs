/// <summary>Controls how much logging is done</summary>
public enum PathLog {
	/// <summary>No logging. Use when going for maximum performance</summary>
	None,
	/// <summary>Normal logging. The most useful information will be logged.</summary>
	Normal,
	Heavy,
	InGame,
	/// <summary>
	/// OnlyErrors is 4, after Heavy and InGame, so compare levels by equality rather than with &lt;
	/// or &gt;.
	/// </summary>
	OnlyErrors
}
