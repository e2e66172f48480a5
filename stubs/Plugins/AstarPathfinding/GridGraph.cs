// Stand-in for the A* Pathfinding Project: a grid graph, walkable over the floors less the obstacles, searched with A* (eight neighbours, no corner cutting)
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class GridGraph : NavGraph
	{
		private const float MaxNearestNodeDistance = 100f;

		public int width;

		public int depth;

		public Vector3 center;

		public float nodeSize = 1f;

		public float aspectRatio = 1f;

		private GraphNode[] nodes = new GraphNode[0];

		public void UpdateSizeFromWidthDepth()
		{
			this.nodes = new GraphNode[this.width * this.depth];
			for (int z = 0; z < this.depth; z++)
			{
				for (int x = 0; x < this.width; x++)
				{
					Vector3 offset = new Vector3((x + 0.5f - this.width / 2f) * this.nodeSize * this.aspectRatio, 0f, (z + 0.5f - this.depth / 2f) * this.nodeSize);
					this.nodes[z * this.width + x] = new GraphNode(z * this.width + x, this.center + offset);
				}
			}
		}

		// An update checks again the nodes within the updated areas grown by one node, as the real graph's collision margin does.
		internal void Scan(List<Bounds> floors, List<Bounds> obstacles, List<Bounds> updatedAreas)
		{
			foreach (GraphNode node in this.nodes)
			{
				if (updatedAreas == null || GridGraph.Contains(updatedAreas, node.position, this.nodeSize))
				{
					node.Walkable = GridGraph.Contains(floors, node.position, 0f) && !GridGraph.Contains(obstacles, node.position, 0f);
				}
			}
			uint area = 0u;
			Stack<GraphNode> stack = new Stack<GraphNode>();
			foreach (GraphNode node in this.nodes)
			{
				node.Area = 0u;
			}
			foreach (GraphNode seed in this.nodes)
			{
				if (!seed.Walkable || seed.Area != 0u)
				{
					continue;
				}
				seed.Area = ++area;
				stack.Push(seed);
				while (stack.Count > 0)
				{
					foreach (GraphNode neighbour in this.GetNeighbours(stack.Pop()))
					{
						if (neighbour.Area == 0u)
						{
							neighbour.Area = area;
							stack.Push(neighbour);
						}
					}
				}
			}
		}

		// Area 0 accepts any area; a path's end node is the nearest one in its start node's area, as the real path's constraint does.
		internal GraphNode GetNearest(Vector3 position, NNConstraint constraint, uint area)
		{
			int x = Mathf.FloorToInt((position.x - this.center.x) / (this.nodeSize * this.aspectRatio) + this.width / 2f);
			int z = Mathf.FloorToInt((position.z - this.center.z) / this.nodeSize + this.depth / 2f);
			if (x >= 0 && x < this.width && z >= 0 && z < this.depth && this.Accepts(this.nodes[z * this.width + x], constraint, area))
			{
				return this.nodes[z * this.width + x];
			}
			GraphNode nearest = null;
			float nearestSqrDistance = constraint.constrainDistance ? MaxNearestNodeDistance * MaxNearestNodeDistance : float.PositiveInfinity;
			foreach (GraphNode node in this.nodes)
			{
				float sqrDistance = (node.position - position).sqrMagnitude;
				if (sqrDistance < nearestSqrDistance && this.Accepts(node, constraint, area))
				{
					nearest = node;
					nearestSqrDistance = sqrDistance;
				}
			}
			return nearest;
		}

		internal void FindPath(Vector3 start, Vector3 end, List<Vector3> vectorPath)
		{
			NNConstraint walkable = new NNConstraint();
			GraphNode startNode = this.GetNearest(start, walkable, 0u);
			GraphNode endNode = startNode != null ? this.GetNearest(end, walkable, startNode.Area) : null;
			if (endNode == null)
			{
				return;
			}
			Dictionary<GraphNode, float> costs = new Dictionary<GraphNode, float>();
			Dictionary<GraphNode, GraphNode> previous = new Dictionary<GraphNode, GraphNode>();
			PriorityQueue<GraphNode, float> open = new PriorityQueue<GraphNode, float>();
			costs[startNode] = 0f;
			open.Enqueue(startNode, Vector3.Distance(startNode.position, endNode.position));
			GraphNode node;
			float priority;
			while (open.TryDequeue(out node, out priority) && node != endNode)
			{
				foreach (GraphNode neighbour in this.GetNeighbours(node))
				{
					float cost = costs[node] + Vector3.Distance(node.position, neighbour.position);
					float knownCost;
					if (!costs.TryGetValue(neighbour, out knownCost) || cost < knownCost)
					{
						costs[neighbour] = cost;
						previous[neighbour] = node;
						open.Enqueue(neighbour, cost + Vector3.Distance(neighbour.position, endNode.position));
					}
				}
			}
			for (node = endNode; node != startNode; node = previous[node])
			{
				vectorPath.Add(node.position);
			}
			vectorPath.Add(startNode.position);
			vectorPath.Reverse();
			vectorPath[0] = this.ClosestPointOnNode(startNode, start);
			vectorPath[vectorPath.Count - 1] = this.ClosestPointOnNode(endNode, end);
		}

		private Vector3 ClosestPointOnNode(GraphNode node, Vector3 point)
		{
			float halfWidth = this.nodeSize * this.aspectRatio / 2f;
			float halfDepth = this.nodeSize / 2f;
			return new Vector3(Mathf.Clamp(point.x, node.position.x - halfWidth, node.position.x + halfWidth), node.position.y, Mathf.Clamp(point.z, node.position.z - halfDepth, node.position.z + halfDepth));
		}

		private IEnumerable<GraphNode> GetNeighbours(GraphNode node)
		{
			int x = node.NodeIndex % this.width;
			int z = node.NodeIndex / this.width;
			for (int dz = -1; dz <= 1; dz++)
			{
				for (int dx = -1; dx <= 1; dx++)
				{
					if ((dx != 0 || dz != 0) && this.IsWalkable(x + dx, z + dz) && this.IsWalkable(x + dx, z) && this.IsWalkable(x, z + dz))
					{
						yield return this.nodes[(z + dz) * this.width + x + dx];
					}
				}
			}
		}

		private bool Accepts(GraphNode node, NNConstraint constraint, uint area)
		{
			return (node.Walkable || !constraint.constrainWalkability) && (area == 0u || node.Area == area);
		}

		private bool IsWalkable(int x, int z)
		{
			return x >= 0 && x < this.width && z >= 0 && z < this.depth && this.nodes[z * this.width + x].Walkable;
		}

		private static bool Contains(List<Bounds> areas, Vector3 point, float margin)
		{
			foreach (Bounds area in areas)
			{
				if (Mathf.Abs(point.x - area.center.x) <= area.extents.x + margin && Mathf.Abs(point.z - area.center.z) <= area.extents.z + margin)
				{
					return true;
				}
			}
			return false;
		}
	}
}
