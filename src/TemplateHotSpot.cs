/*
 * Serializable point given by a relative position and an AutoTag string.
 */
using Cyrotor;
using UnityEngine;

[System.Serializable]
public struct TemplateHotSpot
{
	public Vector3 RelPosition;

	public string AutoTag;

}
