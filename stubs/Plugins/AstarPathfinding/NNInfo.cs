// Stand-in for the A* Pathfinding Project: the answer of a nearest node query
namespace Pathfinding
{
	public struct NNInfo
	{
		public readonly GraphNode node;

		public NNInfo(GraphNode node)
		{
			this.node = node;
		}
	}
}
