/*
 * Target located at the centre of its current room.
 */
using UnityEngine;

public class RoomAITarget : AITarget
{
	public override Vector3 GetPosition()
	{
		return this.GetCurrentRoom().CenterPosition;
	}
}
