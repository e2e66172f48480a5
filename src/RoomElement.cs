/*
 * Base component that stores the Room an object belongs to. Each SetParentRoom call raises
 * OnParentRoomChanged with the old and new room, even when they are the same.
 */
using UnityEngine;

public class RoomElement : MonoBehaviour
{
	public event RoomElement.OnParentRoomChangedHandler OnParentRoomChanged;

	public Room ParentRoom { get; private set; }

	public virtual void SetParentRoom (Room newParentRoom)
	{
		// The old value is saved so the event can report both rooms.
		Room parentRoom = this.ParentRoom;
		this.ParentRoom = newParentRoom;
		if (this.OnParentRoomChanged != null) {
			this.OnParentRoomChanged (parentRoom, newParentRoom);
		}
	}

	public delegate void OnParentRoomChangedHandler (Room previousParentRoom, Room newParentRoom);
}
