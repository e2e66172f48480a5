/*
 * Target that, besides its interaction, cannot be attacked inside a combat exclusion zone, and can
 * be followed only by AuthorizedFollower.
 */
using UnityEngine;

public class MovableAITarget : AITarget
{
	public GameObject AuthorizedFollower { get; set; }

	public override bool CanBeAttacked()
	{
		return base.CanBeAttacked() && (this.combatExcluderDetector == null || this.combatExcluderDetector.CombatExcluderCount <= 0);
	}

	public override bool CanBeFollowedBy(AI ai)
	{
		return ai.gameObject == this.AuthorizedFollower;
	}

	[SerializeField]
	private CombatExcluderDetector combatExcluderDetector;
}
