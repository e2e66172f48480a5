/*
 * Names a sim object by type string and ID, with a description name and end turn.
 */
using UnityEngine;
using Cyrotor;

public struct TemporarySimDescriptor
{
	public string SimObjType;

	public int SimObjID;

	public StaticString DescName;

	public int EndTurn;
}
