// Stand-in for the A* Pathfinding Project: what a nearest node query accepts
namespace Pathfinding
{
	public class NNConstraint
	{
		public bool constrainWalkability = true;

		public bool constrainDistance = true;
	}
}
