// Stand-in for the A* Pathfinding Project: the graphs of the pathfinder (a single grid graph)
namespace Pathfinding
{
	public class AstarData
	{
		public GridGraph gridGraph { get; } = new GridGraph();
	}
}
