// Stand-in for the A* Pathfinding Project: the types that the game's copies of A* interfaces and delegates name, with nothing in them
namespace Pathfinding
{
	public class NavGraph
	{
	}

	public class GraphHitInfo
	{
	}

	public class GraphUpdateObject
	{
	}

	public class Progress
	{
	}
}
