/*
 * Keeps a UI element positioned over a world object. Each LateUpdate projects the object's
 * position plus a world offset through the camera service and converts that bottom-up screen point
 * to the UI's top-down coordinates. It then centres the element on the point and adds a screen
 * offset. The resolution and camera services are fetched on first use and cached.
 */
using UnityEngine;

using Cyrotor;

public class GameToScreenPositionSync : MonoBehaviour
{
    [SerializeField]
    private AgeTransform ageTfm;

    [SerializeField]
    private Transform gameEntityTfm;

    [SerializeField]
    private Vector2 screenOffset;    // final UI offset

    [SerializeField]
    private Vector3 worldOffset;     // added to gameEntity position

    // Cached gui and cam managers
    private IGameResolutionService gameResManager;
    private IGameCameraService gameCamManager;

   #region Public Methods

    public Transform GameEntityTfm
    {
        get { return gameEntityTfm; }
        set { gameEntityTfm = value; }
    }

    public Camera Camera
    {
        get; set;
    }

    public Vector2 ScreenOffset
    {
        get { return screenOffset; }
        set { screenOffset = value; }
    }

    /// <summary>
    /// The getter drops the z of the stored offset and the setter stores z as 0.
    /// </summary>
    public Vector2 WorldOffset
    {
        get { return (Vector2)worldOffset; }
        set { worldOffset = (Vector3)value; }
    }

    public void UpdatePosition()
    {
        // Hidden elements and unbound entities stay where they are, and no service is fetched.
        if (!ageTfm.Visible)
        {
            return;
        }

        if (GameEntityTfm == null)
        {
            return;
        }

        // Lazy instantiate managers
        if (gameResManager == null)
        {
            gameResManager = Cyrotor.Unity.Framework.Services.GetService<IGameResolutionService>();
        }

        if (gameCamManager == null)
        {
            gameCamManager = Cyrotor.Unity.Framework.Services.GetService<IGameCameraService>();
        }

        // Calc updated position
        Vector2 entityScreenPos = gameCamManager.WorldToScreenPoint(GameEntityTfm.position + worldOffset, Camera);
        // Example: entity at screen (500, 300), element 100 by 40, offset (10, 0), upscale factor
        // 2 and display height 1080 give X = 500 - 50 + 20 = 470 and Y = 1080 - 300 - 20 = 760.
        Vector2 newPos = new Vector2(
            entityScreenPos.x - ageTfm.Width / 2f + screenOffset.x * AgeUtils.CurrentUpscaleFactor(), // ageTransform should not overlap with game entity
            gameResManager.GetCurrentDisplayResolution().Height - entityScreenPos.y - ageTfm.Height / 2f + screenOffset.y);

        // Apply updated position
        ageTfm.X = newPos.x;
        ageTfm.Y = newPos.y;
    }

   #endregion // Public Methods

   #region Private Methods

    private void Awake()
    {
        // Replaces any inspector reference with the AgeTransform on this same GameObject.
        ageTfm = base.GetComponent<AgeTransform>();
    }

    private void LateUpdate()
    {
        UpdatePosition();
    }
   #endregion // Private Methods

}
