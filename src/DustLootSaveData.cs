/*
 * Saved dust loot: its world position, amount and parent room ID.
 */
using UnityEngine;

public struct DustLootSaveData
{
	public Vector3 Position;

	public float Amount;

	public int ParentRoomID;
}
