using Pathfinding.RVO;

namespace Pathfinding {
	//! Collider type used for collision checks
	public enum ColliderType {
		/// <summary>
		/// Values are explicit, so renumbering changes what stored integer settings mean.
		/// </summary>
		Sphere = 0,
		Capsule = 1,
		Ray = 2,
	}
}
