// Stand-in for the A* Pathfinding Project: the scene's pathfinder, whose grid graph walks on the rooms' and doors' floor colliders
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
		return new NNInfo(this.astarData.gridGraph.GetNearest(position, constraint));
	}

	public void Scan()
	{
		this.queuedGraphUpdates.Clear();
		this.astarData.gridGraph.Scan(AstarPath.GetFloors(), null);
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

	private static List<Bounds> GetFloors()
	{
		List<Bounds> floors = new List<Bounds>();
		foreach (Collider collider in UnityEngine.Object.FindObjectsOfType<Collider>())
		{
			if (collider.enabled && (collider.GetComponent("Room") != null || collider.GetComponent("Door") != null))
			{
				floors.Add(collider.bounds);
			}
		}
		return floors;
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
		this.astarData.gridGraph.Scan(AstarPath.GetFloors(), this.queuedGraphUpdates);
		this.queuedGraphUpdates.Clear();
		if (AstarPath.OnGraphsUpdated != null)
		{
			AstarPath.OnGraphsUpdated(this);
		}
	}
}
