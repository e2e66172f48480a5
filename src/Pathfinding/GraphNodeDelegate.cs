using UnityEngine;
using Pathfinding;

/** \addtogroup relevant 
 * \page delegates
 * This page lists delegates which are used as callbacks.
 */

namespace Pathfinding {
	/** General callback delegate with graph-node as parameter */
	public delegate void GraphNodeDelegate (GraphNode node);

	/** Callback delegate with graph-node as parameter, returning whether to continue */
	public delegate bool GraphNodeDelegateCancelable (GraphNode node);
}
