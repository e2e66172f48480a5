/*
 * Carries one attack's damage amount along with the attacker's category, ID and position.
 */
using Cyrotor;
using UnityEngine;

public struct AttackInfo
{
	public float Damages;

	public StaticString AttackerCategory;

	public int AttackerID;

	public Vector3 AttackerPos;

	public bool DisplayHit;
}
