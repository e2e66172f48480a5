using UnityEngine;
using Pathfinding;

namespace Pathfinding.RVO {
	/** Defines a line in 2D space using a point and a direction */
	public struct Line {
		 /** A point through which the line goes, in world space */
		public Vector2 point;
		 /** The direction the line goes in, in world space */
		public Vector2 dir;
	}
}
