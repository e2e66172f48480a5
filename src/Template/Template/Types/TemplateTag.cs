using Cyrotor;
using Cyrotor.Extensions;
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
