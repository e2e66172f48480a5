/// <summary>
/// Distance heuristics: Manhattan, diagonal Manhattan, Euclidean, or none.
/// </summary>
public enum Heuristic
{
	Manhattan,
	DiagonalManhattan,
	Euclidean,
	None
}
