/*
 * Serializable template type: its name, category, position snap unit, size and hot spot array.
 */
using System;
using Cyrotor;
using UnityEngine;

[Serializable]
public struct TemplateTypeData
{
	public string Name;

	public TemplateCategory Category;

	public float PositionSnapUnit;

	public Vector3 Size;

	public TemplateHotSpot[] HotSpots;

}
