/*
 * Callback that takes a single Pathfinding.GraphNode and returns nothing.
 */
using UnityEngine;

public delegate void NodeDelegate (Pathfinding.GraphNode node);
