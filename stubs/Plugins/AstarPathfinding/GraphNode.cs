// Stand-in for the A* Pathfinding Project: a node of the grid graph
using UnityEngine;

namespace Pathfinding
{
	public class GraphNode
	{
		internal GraphNode(int nodeIndex, Vector3 position)
		{
			this.NodeIndex = nodeIndex;
			this.position = position;
		}

		public int NodeIndex { get; private set; }

		public Vector3 position { get; private set; }

		public uint Area { get; internal set; }

		internal bool Walkable { get; set; }
	}
}
