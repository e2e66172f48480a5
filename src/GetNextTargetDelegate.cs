/*
 * Delegate that takes a path and the current position and returns an array of next target points.
 */
using Pathfinding;
using UnityEngine;

public delegate Vector3[] GetNextTargetDelegate(Path p, Vector3 currentPosition);
