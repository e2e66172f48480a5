/// <summary>
/// Names the six kinds of action an AI unit can take toward a target.
/// </summary>
public enum AIInteraction
{
	Attack,
	Operate,
	Repair,
	Loot,
	Defend,
	Follow
}
