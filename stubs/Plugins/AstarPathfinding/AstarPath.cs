// Stand-in for the A* Pathfinding Project: the scene's pathfinder, whose grid graph walks on the rooms' and door steps' floor colliders, closed doors' colliders blocking
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class AstarPath : MonoBehaviour
{
	private readonly List<Bounds> queuedGraphUpdates = new List<Bounds>();

	public static event Action<AstarPath> OnGraphsUpdated;

	public static event Action<AstarPath> OnLatePostScan;

	public static AstarPath active { get; private set; }

	public AstarData astarData { get; } = new AstarData();

	public bool IsAnyGraphUpdatesQueued
	{
		get { return this.queuedGraphUpdates.Count > 0; }
	}

	public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
	{
		return new NNInfo(this.astarData.gridGraph.GetNearest(position, constraint, 0u));
	}

	public void Scan()
	{
		this.queuedGraphUpdates.Clear();
		this.astarData.gridGraph.Scan(AstarPath.GetColliders("Room", "DoorStep"), AstarPath.GetColliders("Door"), null);
		if (AstarPath.OnLatePostScan != null)
		{
			AstarPath.OnLatePostScan(this);
		}
		if (AstarPath.OnGraphsUpdated != null)
		{
			AstarPath.OnGraphsUpdated(this);
		}
	}

	public void UpdateGraphs(Bounds bounds)
	{
		this.queuedGraphUpdates.Add(bounds);
	}

	// The bounds of the enabled colliders of the objects carrying one of these components.
	private static List<Bounds> GetColliders(params string[] components)
	{
		List<Bounds> areas = new List<Bounds>();
		foreach (Collider collider in UnityEngine.Object.FindObjectsOfType<Collider>())
		{
			if (collider.enabled && Array.Exists(components, (string component) => collider.GetComponent(component) != null))
			{
				areas.Add(collider.bounds);
			}
		}
		return areas;
	}

	private void Awake()
	{
		AstarPath.active = this;
	}

	private void Update()
	{
		if (this.queuedGraphUpdates.Count == 0)
		{
			return;
		}
		this.astarData.gridGraph.Scan(AstarPath.GetColliders("Room", "DoorStep"), AstarPath.GetColliders("Door"), this.queuedGraphUpdates);
		this.queuedGraphUpdates.Clear();
		if (AstarPath.OnGraphsUpdated != null)
		{
			AstarPath.OnGraphsUpdated(this);
		}
	}
}
