// Stand-in for the A* Pathfinding Project: a computed path, as the points to walk through (empty when there is none)
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class Path
	{
		public readonly List<Vector3> vectorPath = new List<Vector3>();
	}
}
