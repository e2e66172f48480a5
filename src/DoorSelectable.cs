/*
 * World target for a door. Selecting it, or redisplaying it while it is selected, asks the camera
 * service to keep the door's position in view. Confirming sends every selected hero to this door.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DoorSelectable : GameSelectable
{
	private Door door;

	protected virtual void Awake()
	{
		this.door = base.GetComponent<Door>();
	}

	public override void SetDisplay(bool display)
	{
		base.SetDisplay(display);
		if (display && base.IsSelected)
		{
			IGameCameraService service = Services.GetService<IGameCameraService>();
			service.AssertVisibility(this.door.transform.position);
		}
	}

	public override void OnSelect(bool silent = false)
	{
		base.OnSelect(silent);
		IGameCameraService service = Services.GetService<IGameCameraService>();
		service.AssertVisibility(this.door.transform.position);
	}

	public override void Confirm(Control confirmedControl)
	{
		base.Confirm(confirmedControl);
		for (int i = 0; i < Hero.SelectedHeroes.Count; i++)
		{
			Hero.SelectedHeroes[i].MoveToDoor(this.door, false, null, true);
		}
	}
}
