/*
 * Serializable ending animation step: moving flag, direction, duration, movement and speed.
 */
using System;
using UnityEngine;

[Serializable]
public struct EndingEntityAnimData
{
	public bool IsMoving;

	public Vector3 AnimDirection;

	public float Duration;

	public Vector3 Movement;

	public float AnimSpeed;
}
