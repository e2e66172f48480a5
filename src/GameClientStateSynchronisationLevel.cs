/// <summary>
/// Client state synchronisation levels: Undefined, then A, B and c.
/// </summary>
public enum GameClientStateSynchronisationLevel
{
	Undefined,
	A,
	B,
	c
}
