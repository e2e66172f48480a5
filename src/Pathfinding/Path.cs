using UnityEngine;
using System.Collections.Generic;
using System;

namespace Pathfinding {
	/** Interface for something that can be updated by a graph */
	public interface IUpdatableGraph {

		/// <summary>
		/// Applies one update object to this graph. Unlike UpdateAreaInit, which runs only once per
		/// graph update, this may be called once for each region the update covers. Implementations
		/// should therefore keep per-update setup out of this method and put it in UpdateAreaInit
		/// instead.
		/// </summary>
		void UpdateArea(GraphUpdateObject o);

		/** Called on the same time as UpdateArea, but only once per graph update and not once per region update */
		void UpdateAreaInit (GraphUpdateObject o);

		/// <summary>
		/// Takes the update object itself, so the graph can answer differently for different
		/// updates. Callers should ask for each update rather than cache one answer for the graph.
		/// The returned GraphUpdateThreading value states how that particular update may be
		/// scheduled relative to other threads.
		/// </summary>
		GraphUpdateThreading CanUpdateAsync (GraphUpdateObject o);
	}

	/** Represents a source which graphs can scan from. This can be either a mesh or a RecastGraph */
	public interface INavmesh {

		/// <summary>
		/// The delegate is the cancelable kind, which returns whether to continue. Implementations
		/// should stop visiting nodes as soon as del returns false. Callers that want every node
		/// must return true each time, or the walk may end early and skip the remaining nodes.
		/// </summary>
		void GetNodes (GraphNodeDelegateCancelable del);
	}

	/** Interface for supporting raycast calculations.
	 * This is used to make it possible to implement several graph types and simply swap out the Seeker.graphUpdatePath.
	 * For a detailed description of the raycast calculations, see XRaycast (where X is any type, e.g PathNode).
	 * There are two methods of raycasting:
	 * setting \a trace to null will cause the methods to use the method which does not yield a trace of the path
	 * it took through the graph while checking for obstructions. This is obviously a preferred
	 * method when it is not needed, due to quicker execution. However some graphs does not even support this method (they throw #NotSupportedException), but they do support
	 * the method with tracing. This one will return a path which resembles a possible path to get around an obstruction
	 * (if any) and can be used as a complement, especially in the case of it being impossible to use the first method.
	 * Both methods are capable of not taking a trace (depending on what the called function can handle), but only one method can return a trace.
	 *
	 * \see Pathfinding::PathNode.XRaycast(FPoint,FPoint,List<Int3>)
	 *
	 * \see Pathfinding::PathNode.XRaycast(FPoint,FPoint)
	 *
	 * Using these methods should be faster than calculating the trace since no trace has to be stored.
	 *
	 * \version Added in 3.0.8.3
	 *
	 * \astarpro */
	public interface IRaycastableGraph {

		/** Performs a linecast from start to end ignoring any obstructions.
		 *
		 * \see Pathfinding.PathNode.XLinecast(FPoint,FPoint) */
		bool Linecast (Vector3 start, Vector3 end);

		/** Performs a linecast from start to end ignoring any obstructions.
		 *
		 * \param hint This node will be used as the initial node when tracing the line. This can be useful to enable since no check for which node contains the 'start' point has to be done.
		 * \see Pathfinding.PathNode.XLinecast(FPoint,FPoint)
		 * \version Not available in versions below 3.0.8.3 */
		bool Linecast (Vector3 start, Vector3 end, GraphNode hint);

		/** Performs a linecast from start to end ignoring any obstructions.
		 * \param hint This node will be used as the initial node when tracing the line. This can be useful to enable since no check for which node contains the 'start' point has to be done.
		 * \returns hit Contains the info for the hit.
		 * \see Pathfinding.RaycastHit
		 * \see Pathfinding::PathNode.XLinecast(FPoint,FPoint) */
		bool Linecast (Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit);

		/** Performs a linecast from start to end ignoring any obstructions.
		 * \param start First point in the linecast
		 * \param end End point in the linecast
		 * \param hint This node will be used as the initial node when tracing the line. This can be useful to enable since no check for which node contains the 'start' point has to be done.
		 * \param hit Contains info on what was hit, see RaycastHit
		 * \param trace If a list is passed, then it will be filled with all nodes the linecast traversed
		 * \see Pathfinding.RaycastHit
		 * \see Pathfinding::PathNode.XLinecast(FPoint,FPoint)
		 *
		 * \version Not available in versions below 3.0.8.3
		 *
		 * \note When the method to not use a trace is called (either because by passing null or using the Linecast(Vector3,Vector3) overload) and an obstruction is found, the hit.point will be set to the position on that node's plane where the linecast intersected at.
		 */
		bool Linecast (Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace);
	}

	/** Holds funnel data for a graph which could be used for string pulling.
	 * \astarpro
	 * \see Pathfinding.FunnelModifier */
	public interface IFunnelGraph {

		/** Builds a funnel corridor from the node sequence given.
		 * Add new points to the left and right lists.
		 * \astarpro */
		void BuildFunnelCorridor (List<GraphNode> path, int sIndex, int eIndex, List<Vector3> left, List<Vector3> right);

		/** \deprecated Simply return n1.portal if n1 is a MeshNode and do nothing otherwise. */
		void AddPortal (GraphNode n1, GraphNode n2, List<Vector3> left, List<Vector3> right);
	}
}
