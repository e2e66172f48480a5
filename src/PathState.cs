/// <summary>Current state of a path</summary>
public enum PathState {
	/// <summary>
	/// Values 0 to 4 are fixed explicitly, so they stay the same if members are reordered.
	/// </summary>
	Created = 0,
	PathQueue = 1,
	Processing = 2,
	ReturnQueue = 3,
	Returned = 4
}
