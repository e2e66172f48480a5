// Stand-in for the A* Pathfinding Project: the component asking the active pathfinder for a path
using System;
using UnityEngine;
using Pathfinding;

public class Seeker : MonoBehaviour
{
	public void StartPath(Vector3 start, Vector3 end, Delegate callback)
	{
		Path path = new Path();
		AstarPath.active.astarData.gridGraph.FindPath(start, end, path.vectorPath);
		callback.DynamicInvoke(path);
	}
}
