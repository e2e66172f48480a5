/*
 * Seven tag categories; Default comes first, so it is the zero value.
 */
using Cyrotor;
using UnityEngine;

public enum TemplateTagCategory
{
	Default,
	Door,
	Level,
	Room,
	RoomPack,
	Tileset,
	Ship
}
