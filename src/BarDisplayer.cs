/*
 * Base for bars that follow their holder's room. Awake subscribes to the RoomElement's parent-room
 * changes and to the current room's content changes. Each event recomputes IsHolderHidden and
 * calls the subclass's UpdateBarDisplay. Subclasses that override Awake must call base.Awake.
 */
using UnityEngine;

public abstract class BarDisplayer : MonoBehaviour
{
	[SerializeField]
	protected Transform barContainer;

	[SerializeField]
	protected Transform barScaler;

	[HideInInspector]
	public bool IsHolderHidden;

	private RoomElement roomElement;

	public Transform BarContainer => barContainer;

	public Transform BarScaler => barScaler;

	public abstract void ShowBar();

	public abstract void UpdateBarDisplay();

	protected virtual void Awake()
	{
		roomElement = GetComponent<RoomElement>();
		if (roomElement != null)
		{
			roomElement.OnParentRoomChanged += OnParentRoomChanged;
			if (roomElement.ParentRoom != null)
			{
				roomElement.ParentRoom.OnRoomContentChanged += OnParentRoomContentChanged;
			}
		}
	}

	/// <summary>
	/// Moves the content subscription from the old room to the new one. It then recomputes at once,
	/// so the bar reflects the new room without waiting for a content event.
	/// </summary>
	private void OnParentRoomChanged(Room previousParentRoom, Room newParentRoom)
	{
		if (previousParentRoom != null)
		{
			previousParentRoom.OnRoomContentChanged -= OnParentRoomContentChanged;
		}
		if (newParentRoom != null)
		{
			newParentRoom.OnRoomContentChanged += OnParentRoomContentChanged;
		}
		OnParentRoomContentChanged();
	}

	private void OnParentRoomContentChanged()
	{
		if (!(roomElement == null) && !(roomElement.ParentRoom == null))
		{
			// The holder is hidden only when its room is not the start room, not powered and not
			// occupied. Any one of those keeps it visible.
			IsHolderHidden = !roomElement.ParentRoom.IsStartRoom && !roomElement.ParentRoom.IsPowered && !roomElement.ParentRoom.IsOccupied();
			UpdateBarDisplay();
		}
	}

	public virtual void HideBar()
	{
		if (barContainer != null && barContainer.gameObject.activeSelf)
		{
			barContainer.gameObject.SetActive(value: false);
		}
	}

	private void OnDestroy()
	{
		if (roomElement != null && roomElement.ParentRoom != null)
		{
			roomElement.ParentRoom.OnRoomContentChanged -= OnParentRoomContentChanged;
		}
	}
}
