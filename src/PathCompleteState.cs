/// <summary>Current state of a path</summary>
public enum PathCompleteState {
	NotCalculated,
	Error,
	Complete,
	/// <summary>
	/// Partial is distinct from Complete, so a success check must decide whether partial paths
	/// count.
	/// </summary>
	Partial
}
