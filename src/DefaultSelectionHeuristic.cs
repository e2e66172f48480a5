/// <summary>
/// Default selection order: top then left, left then top, or none.
/// </summary>
public enum DefaultSelectionHeuristic
{
	TopLeft,
	LeftTop,
	None
}
