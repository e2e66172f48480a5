using Pathfinding.RVO;

namespace Pathfinding {
	//! Number of neighbours for each cell of the grid
	public enum NumNeighbours {
		/// <summary>
		/// Values are explicit, so renumbering changes what stored integer settings mean.
		/// </summary>
		Four = 0,
		Eight = 1,
	}
}
