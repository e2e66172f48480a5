/*
 * Saved blueprint reference, stored only as the blueprint's name.
 */
using Cyrotor;

public struct BluePrintSaveData
{
	public StaticString BluePrintName;
}
