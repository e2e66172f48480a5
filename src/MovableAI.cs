/*
 * Attack and defend behaviour for AI that can move. Attack waits until the target's room is fully
 * opened. It hands an in-range target to the attacker, and otherwise picks a movement goal: the
 * target room's centre, a stop, the target itself, or a flanking point. Flanking reuses one random
 * angle and distance and recomputes the point only when the target moves. Being inside a combat
 * exclusion zone blocks attacking.
 */
using Cyrotor;
using UnityEngine;

public abstract class MovableAI : AI
{
	public virtual bool CanAttack(bool ignoreTame = true)
	{
		return this.attackerCpnt.CanAttack && this.combatExcluderDetector.CombatExcluderCount <= 0;
	}

	protected override void Awake()
	{
		base.Awake();
		this.tfm = base.transform;
	}

	protected override void Attack(AITarget target, bool canAttack = true)
	{
		Room currentRoom = base.GetCurrentRoom();
		Room targetRoom = target.GetCurrentRoom();
		if (!targetRoom.IsFullyOpened)
		{
			if (this.debug)
			{
				Diagnostics.Log(base.name + " is waiting on target room " + targetRoom.ToString() + " to be initialized", new object[0]);
			}
			return;
		}
		float attackRange = this.simMB.GetSimPropertyValue(SimulationProperties.AttackRange) * SingletonManager.Get<Dungeon>(true).GetTileSize().x;
		if (this.debug)
		{
			Diagnostics.Log("currentRoom=" + currentRoom, new object[0]);
			Diagnostics.Log("targetRoom=" + targetRoom, new object[0]);
			Diagnostics.Log("distance=" + this.dungeon.GetDistance(this.tfm.position, target.Tfm.position), new object[0]);
		}
		Vector3 position = target.GetPosition();
		bool isInRange = this.CanAttack(true) && target.CanBeAttacked() && targetRoom == currentRoom && this.dungeon.GetSqrDistance(this.tfm.position, position) <= attackRange * attackRange;
		if (isInRange)
		{
			if (this.debug)
			{
				Diagnostics.Log("TARGET IN RANGE: ATTACK", new object[0]);
			}
			// In range, canAttack false means neither attacking nor moving.
			if (canAttack)
			{
				this.attackerCpnt.SetTarget(target);
			}
		}
		else
		{
			if (this.debug)
			{
				Diagnostics.Log("TARGET OUT OF RANGE: MOVE TO", new object[0]);
			}
			if (targetRoom == currentRoom)
			{
				// Inside an exclusion zone, the AI goes to the room centre.
				if (!this.CanAttack(false))
				{
					this.moverCpnt.MoveToPosition(targetRoom.CenterPosition, null, false, 0f);
				}
				else if (!target.CanBeAttacked())
				{
					// Targets that cannot be attacked are either waited for in place or followed,
					// depending on waitForTargetToBeAttackable.
					if (this.waitForTargetToBeAttackable)
					{
						if (this.moverCpnt.IsMoving)
						{
							this.moverCpnt.StopMove(true);
						}
					}
					else
					{
						this.moverCpnt.MoveToPosition(position, null, false, 0f);
					}
				}
				else if (this.useFlanking)
				{
					this.moverCpnt.MoveToPosition(this.GetFlankingPosition(position), null, false, 0f);
				}
				else
				{
					this.moverCpnt.MoveToPosition(position, null, false, 0f);
				}
			}
			else
			{
				this.moverCpnt.MoveToPosition(targetRoom.CenterPosition, null, false, 0f);
			}
		}
	}

	private Vector3 GetFlankingPosition(Vector3 targetPos)
	{
		Vector3 flankPosition = this.lastFlankPosition;
		if (targetPos != this.lastFlankRefPosition)
		{
			// A negative flankDist means not chosen yet, so the angle and distance are picked once
			// for this AI. With an attack range of 40 and flankMaxDist of 30, the distance is
			// drawn from 20 to 30.
			if (this.flankDist < 0f)
			{
				this.flankAngle = RandomGenerator.RangeFloat(-this.flankMaxAngle, this.flankMaxAngle);
				float attackRange = this.simMB.GetSimPropertyValue(SimulationProperties.AttackRange) * SingletonManager.Get<Dungeon>(true).GetTileSize().x;
				this.flankDist = RandomGenerator.RangeFloat(Mathf.Min(attackRange / 2f, this.flankMaxDist), Mathf.Min(attackRange, this.flankMaxDist));
			}
			Vector3 targetToSelf = this.tfm.position - targetPos;
			// Rotates the direction from target to self about the vertical axis, then snaps the
			// result to the nearest walkable node.
			Vector3 flankOffset = this.flankDist * (Quaternion.Euler(0f, this.flankAngle, 0f) * targetToSelf.normalized);
			flankPosition = (Vector3)Mover.GetClosestWalkableNodeFromPosition(targetPos + flankOffset).position;
			this.lastFlankRefPosition = targetPos;
			this.lastFlankPosition = flankPosition;
		}
		return flankPosition;
	}

	protected override void Defend(AITarget target)
	{
		// Moves only when the target is farther than defenseDist.
		if (this.dungeon.GetSqrDistance(this.tfm.position, target.Tfm.position) > this.defenseDist * this.defenseDist)
		{
			this.moverCpnt.MoveToPosition(target.Tfm.position, null, false, 0f);
		}
	}

	protected override void OnDeath(ulong attackerOwnerPlayerID)
	{
		base.OnDeath(attackerOwnerPlayerID);
		// The dead AI's detector collider is switched off.
		this.combatExcluderDetector.GetComponent<Collider>().enabled = false;
	}

	[SerializeField]
	protected float defenseDist;

	[SerializeField]
	protected bool useFlanking;

	[SerializeField]
	protected bool waitForTargetToBeAttackable;

	[SerializeField]
	private CombatExcluderDetector combatExcluderDetector;

	[SerializeField]
	protected float flankMaxAngle = 60f;

	[SerializeField]
	protected float flankMaxDist = 30f;

	private Transform tfm;

	private float flankAngle;

	private Vector3 lastFlankRefPosition;

	private Vector3 lastFlankPosition;

	private float flankDist = -1f;
}
