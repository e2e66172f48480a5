/*
 * Tactical map tile for a Room. It scales its sprite to the room's footprint, mirrors power, hero
 * presence and module presence into animation flags, and turns mouse input into camera zoom, power
 * toggling or moving the selected heroes.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class RoomTacticalMapElement : TacticalMapElement
{
	protected override void Awake ()
	{
		base.Awake ();
		this.audioManager = Services.GetService<IAudioEventService> ();
	}

	public void Init (Room room)
	{
		this.room = room;
		this.SetSize (this.room.Size);
	}

	/// <summary>
	/// The collider is a spriteBaseSize square, and the room's x and z become the local x and y
	/// scale. Example: spriteBaseSize 10 and a room 30 by 20 give scale (3, 2, 1), so the collider
	/// covers 30 by 20. The collider must be a BoxCollider, or the cast throws.
	/// </summary>
	public void SetSize (Vector3 size)
	{
		((BoxCollider)base.GetComponent<Collider> ()).size = new Vector3 (this.spriteBaseSize, this.spriteBaseSize, 1f);
		base.transform.localScale = new Vector3 (size.x / this.spriteBaseSize, size.z / this.spriteBaseSize, 1f);
	}

	public void SetPower (bool power)
	{
		this.anim.SetBool (SpriteAnimationBool.IsPowered, power);
	}

	public void SetHeroPresence (bool heroPresence)
	{
		this.anim.SetBool (SpriteAnimationBool.IsOccupiedByHeroes, heroPresence);
	}

	public void SetModulePresence (bool hasModules)
	{
		this.anim.SetBool (SpriteAnimationBool.HasModules, hasModules);
	}

	private void OnMouseWheelUp ()
	{
		this.ZoomIn ();
		// Stops the wheel event from propagating further after zooming.
		Services.GetService<IInputService> ().StopMouseWheelEventPropagation ();
	}

	private void OnLeftClickDown (ClickDownInfo clickInfo)
	{
		IGameControlService service = Services.GetService<IGameControlService> ();
		// In room power mode a left click toggles power; otherwise it zooms in and plays a click
		// sound.
		if (service.RoomPowerMode) {
			this.room.TogglePower ();
		} else {
			this.ZoomIn ();
			this.audioManager.Play2DEvent ("Master/GUI/MapClick");
		}
	}

	private void OnRightClickDown (ClickDownInfo clickInfo)
	{
		this.room.MoveSelectedHeroesToRoom ();
	}

	private void OnMiddleClickDown (ClickDownInfo clickInfo)
	{
		this.room.TogglePower ();
	}

	private void ZoomIn ()
	{
		// The inherited field is set only when the base Start finds the service, so it is fetched
		// here if still null.
		if (this.gameCamManager == null) {
			this.gameCamManager = Services.GetService<IGameCameraService> ();
		}
		// Centres the camera on this tile, then leaves the tactical map for the game camera.
		this.gameCamManager.MoveTo (base.transform.position, true);
		this.gameCamManager.SwitchToGameCamera (false);
	}

	[SerializeField]
	private float spriteBaseSize;

	private Room room;

	private IAudioEventService audioManager;
}
