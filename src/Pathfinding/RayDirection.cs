using Pathfinding.RVO;

namespace Pathfinding {
	/** Direction in which rays are cast. */
	public enum RayDirection {
		/// <summary>
		/// Both is 2, not Up|Down (which is 1), so this is not a flags enum.
		/// </summary>
		Up = 0,
		Down = 1,
		Both = 2,
	}
}
