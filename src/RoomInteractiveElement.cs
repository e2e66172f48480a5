/*
 * Room element whose WorldPosGUI is shown only while its parent room is selected and the tactical
 * map is inactive. Setting the parent room subscribes to the room's selection events and to the
 * camera's tactical-map toggle events. Each of those events recomputes visibility.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class RoomInteractiveElement : RoomElement
{
	protected WorldPosGUI gui;

	protected RoomSelectable roomSelectable;

	private IGameCameraService gameCamManager;

	protected virtual void Awake ()
	{
		this.gui = base.GetComponent<WorldPosGUI> ();
	}

	/// <summary>
	/// parentRoom must be non-null and carry a RoomSelectable; every call adds the event handlers
	/// again.
	/// </summary>
	public override void SetParentRoom (Room parentRoom)
	{
		base.SetParentRoom (parentRoom);
		this.roomSelectable = parentRoom.GetComponent<RoomSelectable> ();
		this.roomSelectable.OnSelected += this.RefreshGUIVisibility;
		this.roomSelectable.OnUnselected += this.RefreshGUIVisibility;
		this.gameCamManager = Services.GetService<IGameCameraService> ();
		this.gameCamManager.OnBeginTacticalMapCameraToggle += this.OnTacticalMapCameraToggled;
		this.gameCamManager.OnEndTacticalMapCameraToggle += this.OnTacticalMapCameraToggled;
	}

	protected virtual void OnDestroy ()
	{
		if (this.gameCamManager != null)
		{
			this.gameCamManager.OnBeginTacticalMapCameraToggle -= this.OnTacticalMapCameraToggled;
			this.gameCamManager.OnEndTacticalMapCameraToggle -= this.OnTacticalMapCameraToggled;
		}
	}

	/// <summary>
	/// Subclasses can override this to add further conditions.
	/// </summary>
	protected virtual bool ShouldGUIBeDisplayed ()
	{
		return this.roomSelectable.IsSelected && !this.gameCamManager.IsTacticalMapActive ();
	}

	/// <summary>
	/// The flag is ignored; the state is read from the camera service again.
	/// </summary>
	private void OnTacticalMapCameraToggled (bool on)
	{
		this.RefreshGUIVisibility ();
	}

	protected void RefreshGUIVisibility ()
	{
		this.gui.SetVisibility (this.ShouldGUIBeDisplayed ());
	}
}
