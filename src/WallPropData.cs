/*
 * Serializable pairing of a wall prop prefab with an integer length.
 */
using System;
using Cyrotor;
using UnityEngine;

[Serializable]
public struct WallPropData
{
	public int Length;

	public GameObject Prefab;

}
