/*
 * Eight template categories, implicitly numbered 0 to 7, with Dungeon as the zero default.
 */
using Cyrotor;
using UnityEngine;

public enum TemplateCategory
{
	Dungeon,
	RoomPack,
	Room,
	Props,
	Door,
	DoorStep,
	ModuleSlot,
	RoomDefenseSpot
}
