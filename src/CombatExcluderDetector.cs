/*
 * Counts the trigger colliders currently overlapping this one whose layer is in the mask. A count
 * above zero means the owner is inside a combat exclusion zone. The count goes up on enter and
 * down on exit, and an error is logged if it falls out of range.
 */
using Cyrotor;
using UnityEngine;

public class CombatExcluderDetector : MonoBehaviour
{
	public int CombatExcluderCount { get; private set; }

	private void OnTriggerEnter(Collider other)
	{
		if (this.combatExcluderLM.ContainLayer(other.gameObject.layer))
		{
			this.CombatExcluderCount++;
			if (this.CombatExcluderCount <= 0)
			{
				Diagnostics.LogError(base.name + " > OnTriggerEnter: combatExcluderCount should be > 0!", new object[0]);
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (this.combatExcluderLM.ContainLayer(other.gameObject.layer))
		{
			this.CombatExcluderCount--;
			if (this.CombatExcluderCount < 0)
			{
				Diagnostics.LogError(base.name + " > OnTriggerExit: combatExcluderCount should be >= 0!", new object[0]);
			}
		}
	}

	[SerializeField]
	private LayerMask combatExcluderLM;
}
