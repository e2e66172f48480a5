/*
 * Base for selectables bound to the Room component on their GameObject. Awake caches the room and
 * the event, camera and input services. Selection raises a room-selection event and, unless
 * silent, focuses the camera on the room centre. While the room is selected under the manager's
 * current category, Update lets the power control toggle the room's power. SetSize lays out four
 * corner markers around the room.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public abstract class RoomSelectable : GameSelectable
{
    [SerializeField]
    private GameObject markerBottomLeft;

    [SerializeField]
    private GameObject markerBottomRight;

    [SerializeField]
    private GameObject markerUpLeft;

    [SerializeField]
    private GameObject markerUpRight;

    private IGameEventService gameEventManager;

    private IGameCameraService gameCameraManager;

    private IInputService inputManager;

    public Room Room { get; private set; }

    protected RoomSelectable()
    {
    }

    protected virtual void Awake()
    {
        this.Room = base.GetComponent<Room>();
        this.gameEventManager = Services.GetService<IGameEventService>();
        this.gameCameraManager = Services.GetService<IGameCameraService>();
        this.inputManager = Services.GetService<IInputService>();
    }

    public void SetSize(float width, float height)
    {
        // Markers sit half the width and half the height from the origin on the local x and z axes
        // and keep their own y; for width 4 and height 2, bottom-left lands at (2, y, 1) and
        // up-right at (-2, y, -1).
        this.markerBottomLeft.transform.localPosition = new Vector3(width / 2f, this.markerBottomLeft.transform.localPosition.y, height / 2f);
        this.markerBottomRight.transform.localPosition = new Vector3((0f - width) / 2f, this.markerBottomRight.transform.localPosition.y, height / 2f);
        this.markerUpLeft.transform.localPosition = new Vector3(width / 2f, this.markerUpLeft.transform.localPosition.y, (0f - height) / 2f);
        this.markerUpRight.transform.localPosition = new Vector3((0f - width) / 2f, this.markerUpRight.transform.localPosition.y, (0f - height) / 2f);
    }

    public void SetSize(Vector3 size)
    {
        // Uses the x and z of a 3D size as width and height, ignoring its y.
        this.SetSize(size.x, size.z);
    }

    public void SetSize(Vector2 size)
    {
        this.SetSize(size.x, size.y);
    }

    public override void OnSelect(bool silent = false)
    {
        base.OnSelect(silent);
        this.gameEventManager.TriggerRoomSelectionEvent(this.Room);
        if (!silent)
        {
            this.gameCameraManager.Focus(this.Room.CenterPosition);
        }
    }

    private void Update()
    {
        if (!this.IsSelected)
        {
            return;
        }

        if (this.GetManager().CurrentCategory.Category != this.category)
        {
            return;
        }

        if (this.inputManager.GetControlDown(Control.PowerRoomOff))
        {
            bool isPowered = this.Room.IsPowered;
            this.Room.TogglePower();
            // TogglePower may leave the state unchanged, so the icon animates only when the power
            // flag actually flipped.
            if (this.Room.IsPowered != isPowered)
            {
                SingletonManager.Get<MainGameScreen>(true).XboxRoomPowerIcon.StartAllModifiers(true, false);
            }
        }
    }
}
