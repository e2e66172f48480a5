/*
 * Inspector-configured component that exposes a detector type and references to a Hero, Mob or NPC
 * through read-only properties; the shown code performs no detection itself.
 */
using System;
using UnityEngine;

public class RoomDetector : MonoBehaviour
{
	[SerializeField]
	private RoomDetectorType type;

	[SerializeField]
	private Hero hero;

	[SerializeField]
	private Mob mob;

	[SerializeField]
	private NPC npc;

	public Hero Hero {
		get {
			return this.hero;
		}
	}

	public Mob Mob {
		get {
			return this.mob;
		}
	}

	public NPC NPC {
		get {
			return this.npc;
		}
	}

	public RoomDetectorType Type {
		get {
			return this.type;
		}
	}
}
