/*
 * Drives the gameplay camera and a separate tactical-map camera, exposed as a service once its
 * dependencies are bound. Panning moves a logical "support" position through focus lerps, key
 * directions, world or pixel deltas, and following a transform. Update then clamps that position
 * to the visible zone and writes it to the support transform with rounding and an offset. Zoom is
 * a scale that Update animates toward a target and maps to orthographic size, firing a one-shot
 * end callback. Switching to the map combines a focus, a zoom-out and that callback. BindServices
 * must finish first, since most methods use the resolution service.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.View;
using UnityEngine;
using GameUI.Scripts;

public class GameCameraManager : Manager, IService, IGameCameraService
{
	private const string CameraStatusShaderParamName = "_CameraStatus";

	/// <summary>
	/// Shared across instances and resolved lazily in the first Update.
	/// </summary>
	private static int cameraStatusShaderParamId = -1;

	/// <summary>
	/// Raised with true when the zoom-out onto the map completes, and with false as soon as the
	/// return to the game camera starts.
	/// </summary>
	public event Action<bool> OnEndTacticalMapCameraToggle;

	/// <summary>
	/// Both switch directions raise this with false.
	/// </summary>
	public event Action<bool> OnBeginTacticalMapCameraToggle;

	public Camera GameCamera
	{
		get { return this.gameCamera; }
	}

	/// <summary>
	/// Stays true from the start of a switch until its zoom-end callback runs, and makes both
	/// switch methods ignore calls during that time.
	/// </summary>
	public bool IsSwitchingCamera { get; private set; }

	/// <summary>
	/// The scale, the active camera and the support's original parent, rotation and scale are set
	/// only after all three services are bound. The instance is registered as IGameCameraService
	/// just before the saved move speed is read from the registry, with the serialized value as the
	/// default.
	/// </summary>
	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		this.SetLastError(0, "Waiting for service dependencies...");
		yield return this.BindService<IGameResolutionService>(delegate(IGameResolutionService service) { this.gameResolutionManager = service; });
		yield return this.BindService<ICursorService>(delegate(ICursorService service) { this.cursorManager = service; });
		yield return this.BindService<IAudioEventService>(delegate(IAudioEventService service) { this.audioManager = service; });
		this.SetGameCameraScale(this.defaultScale);
		this.currentScale = this.defaultScale;
		this.activeCamera = this.gameCamera;

		this.originalSupportAnchor = this.gameCameraSupportTfm.parent;
		this.gameCameraSupportOriginalRotation = this.gameCameraSupportTfm.rotation;
		this.gameCameraSupportOriginalLocalScale = this.gameCameraSupportTfm.localScale;

		Services.AddService<IGameCameraService>(this);
		controlsMoveSpeed = Cyrotor.Unity.Framework.Application.Registry.GetValue<float>(this.registryGameCameraMoveSpeed, controlsMoveSpeed);
	}

	/// <summary>
	/// The result passes through a Vector2, so depth is dropped and z is 0. Subtracting the borders
	/// makes the point relative to the game area, not the whole screen.
	/// </summary>
	public Vector3 WorldToScreenPoint(Vector3 worldPos, Camera camera = null)
	{
		if (camera == null)
			camera = this.activeCamera;
		Vector2 screenPos = camera.WorldToScreenPoint(worldPos);
		screenPos -= this.gameResolutionManager.GetCurrentResolutionBorders();
		return screenPos;
	}

	/// <summary>
	/// Inverse of WorldToScreenPoint: the borders are added back before the active camera projects
	/// the point.
	/// </summary>
	public Vector3 ScreenToWorldPoint(Vector3 screenPos)
	{
		Vector2 borders = this.gameResolutionManager.GetCurrentResolutionBorders();
		screenPos.x += borders.x;
		screenPos.y += borders.y;
		return this.activeCamera.ScreenToWorldPoint(screenPos);
	}

	public Ray ScreenPointToRay(Vector3 screenPos)
	{
		return this.activeCamera.ScreenPointToRay(screenPos);
	}

	public Vector2 GetGameMousePosition()
	{
		Vector2 gameMousePos = Input.mousePosition;
		gameMousePos -= this.gameResolutionManager.GetCurrentResolutionBorders();
		return gameMousePos;
	}

	/// <summary>
	/// With a mouse x of 960 inside the borders and a display width of 1920, this gives 0.5.
	/// </summary>
	public Vector2 GetGameMouseNormalizedPosition()
	{
		Vector2 gameMousePos = this.GetGameMousePosition();
		ScreenResolution displayResolution = this.gameResolutionManager.GetCurrentDisplayResolution();
		gameMousePos.x /= displayResolution.Width;
		gameMousePos.y /= displayResolution.Height;
		return gameMousePos;
	}

	/// <summary>
	/// Turning the camera off also stops the map camera and drops any pending zoom callback. It
	/// then clears IsSwitchingCamera, so a switch left half-done cannot block later switches.
	/// </summary>
	public void ActivateCamera(bool on)
	{
		this.gameCamera.enabled = on;
		if (!on)
		{
			this.tacticalMapCamera.enabled = false;
			this.onZoomEnd = null;
			this.IsSwitchingCamera = false;
			this.cursorManager.IsActive = true;
		}
	}

	public Vector3 GetCamPosition()
	{
		return this.gameCamera.transform.position;
	}

	public Vector3 GetCamSupportPosition()
	{
		return this.gameCameraSupportTfm.position;
	}

	/// <summary>
	/// Starts a new lerp from the current logical position, using the explicit speed when it is
	/// positive and otherwise the default for the lerp type. Like every move, it can end a zoom-in
	/// through OnMove.
	/// </summary>
	public void Focus(Vector3 targetPos, LerpType lerpType = LerpType.Smoothed, float focusMoveSpeed = -1)
	{
		if (this.isLocked)
			return;
		this.supportTargetPos = targetPos;
		if (focusMoveSpeed > 0)
			this.realFocusMoveSpeed = focusMoveSpeed;
		else
			this.realFocusMoveSpeed = (lerpType == LerpType.Smoothed) ? this.defaultSmoothedFocusMoveSpeed : this.defaultLinearFocusMoveSpeed;
		this.supportStartPos = this.supportTheoricalPos;
		this.supportTargetPosDist = Vector3.Distance(this.supportStartPos, this.supportTargetPos);
		this.supportStartTime = Time.realtimeSinceStartup;
		this.focusLerpType = lerpType;
		this.OnMove();
	}

	/// <summary>
	/// Sets the earliest time for an automatic unzoom, so moves during zoomMinDuration only set
	/// needUnzoomIn.
	/// </summary>
	public void ZoomIn(LerpType lerpType = LerpType.Smoothed, ZoomEndHandler onZoomEnd = null)
	{
		this.zoom = GameCameraZoom.ZoomedIn;

		this.startScale = this.currentScale;
		this.startScaleTime = Time.realtimeSinceStartup;

		this.targetScale = this.zoomInScale;
		this.zoomSpeed = this.zoomInSpeed;
		this.zoomLerpType = lerpType;

		this.onZoomEnd = onZoomEnd;
		this.zoomEndReached = false;

		this.unzoomInMinTime = Time.time + this.zoomMinDuration;
		this.needUnzoomIn = false;
	}

	/// <summary>
	/// The map camera is enabled but clears only depth, so it draws over the still-running game
	/// camera during the transition.
	/// </summary>
	public void ZoomOut(LerpType lerpType = LerpType.Smoothed, ZoomEndHandler onZoomEnd = null)
	{
		this.zoom = GameCameraZoom.ZoomedOut;

		this.tacticalMapCamera.enabled = true;

		this.tacticalMapCamera.clearFlags = CameraClearFlags.Depth;

		this.startScale = this.currentScale;
		this.startScaleTime = Time.realtimeSinceStartup;

		this.targetScale = this.zoomOutScale;
		// Speed is derived so the zoom lasts zoomOutDuration. Going from scale 1 to 0.25 in 0.5 s
		// gives 1.5 per second.
		this.zoomSpeed = Mathf.Abs(targetScale - startScale) / this.zoomOutDuration;
		this.zoomLerpType = lerpType;

		this.onZoomEnd = onZoomEnd;
		this.zoomEndReached = false;
	}

	/// <summary>
	/// Keeps the previous zoomSpeed and zoomLerpType, so the animation reuses whatever the last
	/// ZoomIn or ZoomOut set.
	/// </summary>
	public void Unzoom(ZoomEndHandler onZoomEnd = null)
	{
		this.zoom = GameCameraZoom.Default;

		this.startScale = this.currentScale;
		this.startScaleTime = Time.realtimeSinceStartup;

		this.targetScale = this.defaultScale;

		this.onZoomEnd = onZoomEnd;
		this.zoomEndReached = false;
	}

	public void SwitchToTacticalMapCamera()
	{
		if (this.activeCamera == this.tacticalMapCamera)
			return;
		if (this.IsSwitchingCamera)
			return;


		this.IsSwitchingCamera = true;
		// Saved so that toggling back can return to where the player was.
		this.gameCamPosBeforeZoomOut = this.gameCameraSupportTfm.position;

		Vector3 camPos = this.tacticalMapCameraSupportTfm.position;
		// The focus speed is matched to the zoom duration, so the pan and the zoom end together. A
		// 30-unit move over 1.5 s gives 20 units per second.
		float focusMoveSpeed = Vector3.Distance(this.supportTheoricalPos, camPos) / this.zoomOutDuration;
		this.Focus(camPos, LerpType.Linear, focusMoveSpeed);
		this.ZoomOut(LerpType.Linear, this.OnZoomOutToTacticalMapEnd);

		// Open dialog panels are hidden so they do not stay over the map.
		for (int i = 0; i < this.dialogPanelTypes.Length; i++)
		{
			GuiPanel guiPanel = SingletonManager.Get(this.dialogPanelTypes[i], true) as GuiPanel;
			if (guiPanel != null && guiPanel.IsVisible)
				guiPanel.Hide(true);
		}

		if (this.OnBeginTacticalMapCameraToggle != null)
			this.OnBeginTacticalMapCameraToggle(false);
	}

	/// <summary>
	/// Runs once, from Update, when the zoom-out reaches its target. Only then does the map camera
	/// become the active one and clear to a solid color.
	/// </summary>
	private void OnZoomOutToTacticalMapEnd()
	{
		this.gameCamera.enabled = false;
		this.tacticalMapCamera.enabled = true;
		this.tacticalMapCamera.clearFlags = CameraClearFlags.SolidColor;
		this.activeCamera = this.tacticalMapCamera;
		this.IsSwitchingCamera = false;
		this.cursorManager.IsActive = false;
		if (this.OnEndTacticalMapCameraToggle != null)
			this.OnEndTacticalMapCameraToggle(true);

		// The handle is kept so SwitchToGameCamera can stop this ambiance.
		this.tacticalMapAmbianceSFX = this.audioManager.Play2DEvent("Master/Ambiances/Ambiance_Map");
	}

	/// <summary>
	/// activeCamera changes at once, so coordinate conversions use the game camera during the
	/// unzoom. IsSwitchingCamera stays true until OnUnzoomToGameCameraEnd.
	/// </summary>
	public void SwitchToGameCamera(bool goBackToPosBeforeZoomOut = false)
	{
		if (this.activeCamera == this.gameCamera)
			return;
		if (this.IsSwitchingCamera)
			return;

		this.IsSwitchingCamera = true;
		this.gameCamera.enabled = true;
		this.tacticalMapCamera.clearFlags = CameraClearFlags.Depth;
		this.activeCamera = this.gameCamera;

		if (this.OnBeginTacticalMapCameraToggle != null)
			this.OnBeginTacticalMapCameraToggle(false);

		// Focus
		if (goBackToPosBeforeZoomOut)
		{
			float focusMoveSpeed = Vector3.Distance(this.supportTheoricalPos, this.gameCamPosBeforeZoomOut) / this.zoomOutDuration;
			this.Focus(this.gameCamPosBeforeZoomOut, LerpType.Linear, focusMoveSpeed);
		}

		// Zoom
		this.Unzoom(this.OnUnzoomToGameCameraEnd);
		this.cursorManager.IsActive = true;

		if (this.OnEndTacticalMapCameraToggle != null)
			this.OnEndTacticalMapCameraToggle(false);

		if (this.tacticalMapAmbianceSFX != null)
			this.tacticalMapAmbianceSFX.stop();
	}

	/// <summary>
	/// The focus is set here, and the overload is then called with false so it does not refocus.
	/// Focus is still skipped while the camera is locked.
	/// </summary>
	public void SwitchToGameCamera(Vector3 focusPos)
	{
		if (this.activeCamera == this.gameCamera)
			return;
		if (this.IsSwitchingCamera)
			return;

		float focusMoveSpeed = Vector3.Distance(this.supportTheoricalPos, focusPos) / this.zoomOutDuration;
		this.Focus(focusPos, LerpType.Linear, focusMoveSpeed);
		this.SwitchToGameCamera(false);
	}

	private void OnUnzoomToGameCameraEnd()
	{
		this.IsSwitchingCamera = false;
		this.tacticalMapCamera.enabled = false;
	}

	public bool IsTacticalMapActive()
	{
		return this.activeCamera == this.tacticalMapCamera;
	}

	/// <summary>
	/// The return trip goes back to the position saved when the map opened.
	/// </summary>
	public void ToggleTacticalMapCamera()
	{
		if (this.IsTacticalMapActive())
			this.SwitchToGameCamera(true);
		else
			this.SwitchToTacticalMapCamera();
	}

	/// <summary>
	/// Blocks every move method. MoveByPixelDelta is blocked through MoveByWorldDelta, and stick
	/// following is blocked through MoveTo.
	/// </summary>
	public void Lock()
	{
		this.isLocked = true;
	}

	public void Unlock()
	{
		this.isLocked = false;
	}

	public void MoveToward(Vector3 direction)
	{
		if (this.isLocked)
			return;

		// Directions add up over the frame and UpdateGameCameraSupportPosition normalizes them, so
		// only their sum's direction matters, not its length.
		this.moveDirection += direction;
		this.OnMove();
		this.stickTfm = null;
	}

	public void MoveByWorldDelta(Vector3 delta)
	{
		if (this.isLocked)
			return;

		this.supportTheoricalPos += delta;
		this.supportTargetPos = this.supportTheoricalPos;
		this.OnMove();
		this.stickTfm = null;
	}

	/// <summary>
	/// Turns a pixel drag into a world move, scaled by the gameplay-to-display ratio, the dungeon
	/// container scale and the current zoom, and negated so the view follows the drag. A 100-pixel
	/// x drag at 1920 gameplay over a 3840 display, container scale 1 and zoom 1 moves −50.
	/// </summary>
	public void MoveByPixelDelta(Vector3 delta)
	{
		if (this.dungeon == null)
			this.dungeon = SingletonManager.Get<Dungeon>(false);
		if (this.dungeon == null)
			return;

		ScreenResolution displayResolution = this.gameResolutionManager.GetCurrentDisplayResolution();
		this.MoveByWorldDelta(new Vector3(-delta.x * ((float)this.gameResolutionManager.GameplayResolution.Width / displayResolution.Width) * this.dungeon.ContainerScale.x / this.currentScale, 0f, -delta.y * ((float)this.gameResolutionManager.GameplayResolution.Height / displayResolution.Height) * this.dungeon.ContainerScale.z / this.currentScale));
		this.stickTfm = null;
	}

	/// <summary>
	/// The position is applied at once instead of waiting for Update. Update passes cancelStick
	/// false so that following a transform does not end itself.
	/// </summary>
	public void MoveTo(Vector3 position, bool cancelStick = true)
	{
		if (this.isLocked)
			return;

		this.supportTheoricalPos = position;
		this.supportTargetPos = this.supportTheoricalPos;
		this.UpdateGameCameraSupportPosition();
		this.OnMove();
		if (cancelStick)
			this.stickTfm = null;
	}

	public void StickTo(Transform tfm)
	{
		this.stickTfm = tfm;
	}

	/// <summary>
	/// Each axis moves only as far as needed. A target 12 units from the focus on x with a limit of
	/// 8 shifts the focus by 4 toward it.
	/// </summary>
	public void AssertVisibility(Vector3 targetPos)
	{
		if (this.isLocked)
			return;

		float focusX = this.supportTargetPos.x;
		float deltaX = (targetPos - this.supportTargetPos).x;
		float deltaAbsX = Mathf.Abs(deltaX);
		if (deltaAbsX > this.visibilityMaxXDelta)
			focusX += Mathf.Sign(deltaX) * (deltaAbsX - this.visibilityMaxXDelta);

		float focusZ = this.supportTargetPos.z;
		float deltaZ = (targetPos - this.supportTargetPos).z;
		float deltaAbsZ = Mathf.Abs(deltaZ);
		if (deltaAbsZ > this.visibilityMaxZDelta)
			focusZ += Mathf.Sign(deltaZ) * (deltaAbsZ - this.visibilityMaxZDelta);

		this.Focus(new Vector3(focusX, 0f, focusZ), LerpType.Linear);
	}

	private void OnMove()
	{
		if (this.zoom == GameCameraZoom.ZoomedIn)
		{
			// Attention: Comme les scrolls de la caméra sont fait par pression continue, il ne faut pas faire le unzoom à chaque scroll.
			// On unzoom seulement après un certain délai à condition qu'il n'y ait plus de scroll en attente.
			if (Time.time >= this.unzoomInMinTime)
				this.Unzoom();
			else
				this.needUnzoomIn = true;
		}
	}

	/// <summary>
	/// The support position is updated before the scale is applied, and the scale before the shader
	/// status, so each step sees this frame's values.
	/// </summary>
	void Update()
	{
		this.UpdateGameCameraSupportPosition();
		if (this.stickTfm != null)
			this.MoveTo(this.stickTfm.position, false);

		// Scale related animations
		bool triggerZoomEnd = false;
		if (Mathf.Abs(this.currentScale - targetScale) > scaleTargetTolerance)
		{
			switch (this.zoomLerpType)
			{
				case LerpType.Linear:
					// Linear progress is elapsed time × speed ÷ scale span. A span of 0.75 at 1.5
					// per second reaches the target after 0.5 s.
					this.currentScale = Mathf.Lerp(this.startScale, this.targetScale, (Time.realtimeSinceStartup - this.startScaleTime) * this.zoomSpeed / Mathf.Abs(this.targetScale - this.startScale));
					break;

				case LerpType.Smoothed:
					// Smoothed mode closes a fraction of the remaining gap each frame, so it gets
					// near the target but only snaps to it once within the tolerance.
					this.currentScale = Mathf.Lerp(this.currentScale, this.targetScale, DungeonsApplication.GetRealtimeDelta() * this.zoomSpeed);
					break;
			}
		}
		else
		{
			if (this.currentScale != this.targetScale)
				this.currentScale = this.targetScale;

			// Callback de fin de zoom
			if (!this.zoomEndReached && this.onZoomEnd != null)
			{
				this.onZoomEnd();
				this.zoomEndReached = true;
			}
		}

		// Event d'unzoom
		if (this.needUnzoomIn && Time.time >= this.unzoomInMinTime)
		{
			if (!this.IsTacticalMapActive() && !this.IsSwitchingCamera)
				this.Unzoom();
			this.needUnzoomIn = false;
		}

		this.SetGameCameraScale(currentScale);

		// Shader params
		if (cameraStatusShaderParamId == -1)
			cameraStatusShaderParamId = Shader.PropertyToID(CameraStatusShaderParamName);
		Diagnostics.Assert(this.zoomInScale > this.defaultScale);
		Diagnostics.Assert(this.defaultScale > this.zoomOutScale);
		// Weights run from 0 at the default scale to 1 at the zoom-in or zoom-out scale. With
		// default 1, zoom-in 2 and current 1.5, zoomIn is 0.5, zoomOut is clamped to 0, and
		// zoomDefault is 0.5.
		float zoomIn = 1f - Math.Max(0f, Math.Min(1f, (this.currentScale - this.zoomInScale) / (this.defaultScale - this.zoomInScale)));
		float zoomOut = 1f - Math.Max(0f, Math.Min(1f, (this.currentScale - this.zoomOutScale) / (this.defaultScale - this.zoomOutScale)));
		float zoomDefault = Math.Max(0f, Math.Min(1f, 1f - zoomIn - zoomOut));
		Vector4 cameraStatus = new Vector4(zoomDefault, zoomOut, zoomIn); // On vient à presque 0 par moments pour zoomIn et zoomOut quand on est zoomDefault. On met 0 pour être propre.
		Shader.SetGlobalVector(cameraStatusShaderParamId, cameraStatus);
	}

	private void SetGameCameraScale(float scale)
	{
		// Larger scale means a smaller view. A gameplay height of 1080 at scale 2 gives a size of
		// 270.
		this.gameCamera.orthographicSize = this.gameResolutionManager.GameplayResolution.Height / (2.0f * scale);
	}

	/// <summary>
	/// Manual direction takes priority over a focus lerp, and the final snap comes last. The result
	/// is then clamped to the visible zone, with the Rect's y bounds applied to world z.
	/// </summary>
	private void UpdateGameCameraSupportPosition()
	{
		if (this.moveDirection.sqrMagnitude > 0)
		{
			this.supportTheoricalPos += this.moveDirection.normalized * DungeonsApplication.GetRealtimeDelta() * this.controlsMoveSpeed;
			this.supportTargetPos = this.supportTheoricalPos;
			this.moveDirection = Vector3.zero;
		}
		else if ((this.supportTheoricalPos - this.supportTargetPos).sqrMagnitude > this.positionTolerance * this.positionTolerance)
		{
			switch (this.focusLerpType)
			{
				case LerpType.Linear:
					this.supportTheoricalPos = Vector3.Lerp(this.supportStartPos, this.supportTargetPos, (Time.realtimeSinceStartup - this.supportStartTime) * this.realFocusMoveSpeed / this.supportTargetPosDist);
					break;

				case LerpType.Smoothed:
					this.supportTheoricalPos = Vector3.Lerp(this.supportTheoricalPos, this.supportTargetPos, DungeonsApplication.GetRealtimeDelta() * this.realFocusMoveSpeed);
					break;
			}
		}
		else if (this.supportTheoricalPos != this.supportTargetPos)
		{
			this.supportTheoricalPos = this.supportTargetPos;
		}

		if (this.supportTheoricalPos.x < this.visibilityZone.xMin)
			this.supportTheoricalPos.x = this.visibilityZone.xMin;
		if (this.supportTheoricalPos.x > this.visibilityZone.xMax)
			this.supportTheoricalPos.x = this.visibilityZone.xMax;
		if (this.supportTheoricalPos.z < this.visibilityZone.yMin)
			this.supportTheoricalPos.z = this.visibilityZone.yMin;
		if (this.supportTheoricalPos.z > this.visibilityZone.yMax)
			this.supportTheoricalPos.z = this.visibilityZone.yMax;

		this.gameCameraSupportTfm.position = this.supportTheoricalPos;
		// The offset is added only to the transform, not to supportTheoricalPos, so it never
		// builds up across frames.
		this.gameCameraSupportTfm.localPosition = this.gameCameraSupportTfm.localPosition.RoundHalfAwayFromZero() + this.supportPositionOffset;
	}

	/// <summary>
	/// The logical position is still written in world space each frame, so reparenting changes only
	/// the space in which rounding and the offset apply.
	/// </summary>
	public void AnchorSupport(Transform parentTfm)
	{
		this.gameCameraSupportTfm.parent = parentTfm;
	}

	public void UnAnchorSupport()
	{
		this.gameCameraSupportTfm.parent = this.originalSupportAnchor;
		this.gameCameraSupportTfm.rotation = this.gameCameraSupportOriginalRotation;
		this.gameCameraSupportTfm.localScale = this.gameCameraSupportOriginalLocalScale;
	}

	/// <summary>
	/// A zone of zero area is replaced by the first rect, and later rects grow it to their union.
	/// The map camera's size only grows. A 40×20 zone with factor 1.2 needs a size of 24.
	/// </summary>
	public void AddVisibleZone(Rect visibleZone)
	{
		// Visibility: combine all dungeons visible rects
		if (this.visibilityZone.width * this.visibilityZone.height == 0)
		{
			this.visibilityZone = visibleZone;
		}
		else
		{
			if (visibleZone.xMin < this.visibilityZone.xMin)
				this.visibilityZone.xMin = visibleZone.xMin;
			if (visibleZone.xMax > this.visibilityZone.xMax)
				this.visibilityZone.xMax = visibleZone.xMax;
			if (visibleZone.yMin < this.visibilityZone.yMin)
				this.visibilityZone.yMin = visibleZone.yMin;
			if (visibleZone.yMax > this.visibilityZone.yMax)
				this.visibilityZone.yMax = visibleZone.yMax;
		}
		// Tactical map centered zone
		this.tacticalMapCameraSupportTfm.position = new Vector3(visibilityZone.center.x, 0f, visibilityZone.center.y);
		// Tactical map size
		float neededSize = this.tacticalMapCameraSizeFactor * (Mathf.Max(visibilityZone.width, visibilityZone.height) / 2);
		if (this.tacticalMapCamera.orthographicSize < neededSize)
		{
			this.tacticalMapCamera.orthographicSize = neededSize;
			this.UpdateZoomOutScale();
		}
	}

	/// <summary>
	/// Zeroing only the size makes the next AddVisibleZone replace the zone, while its old position
	/// is kept until then.
	/// </summary>
	public void ResetVisibleZone()
	{
		this.visibilityZone.width = 0f;
		this.visibilityZone.height = 0f;

		// Tactical map size
		this.tacticalMapCamera.orthographicSize = tacticalMapCameraInitSize;
		this.UpdateZoomOutScale();
	}

	/// <summary>
	/// Chosen so that SetGameCameraScale(zoomOutScale) gives the game camera the same orthographic
	/// size as the map camera, and the zoom-out ends on a matching view.
	/// </summary>
	private void UpdateZoomOutScale()
	{
		this.zoomOutScale = this.gameResolutionManager.GameplayResolution.Height / (2.0f * this.tacticalMapCamera.orthographicSize);
	}

	#region Constants
	private readonly StaticString registryGameCameraMoveSpeed = (StaticString)"Settings/Controls/GameCameraMoveSpeed";
	#endregion

	#region Fields
	[SerializeField]
	private float controlsMoveSpeed;
	[SerializeField]
	private float defaultSmoothedFocusMoveSpeed;
	[SerializeField]
	private float defaultLinearFocusMoveSpeed;
	[SerializeField]
	private float visibilityMaxXDelta;
	[SerializeField]
	private float visibilityMaxZDelta;
	[SerializeField]
	private float positionTolerance;
	[SerializeField]
	private float defaultScale; // Défaut
	[SerializeField]
	private float zoomInSpeed;
	[SerializeField]
	private float zoomInScale; // Gros zoom
	/// <summary>
	/// Not serialized; UpdateZoomOutScale derives it from the map camera size.
	/// </summary>
	private float zoomOutScale; // Petit zoom
	[SerializeField]
	private float zoomOutDuration;
	[SerializeField]
	private float scaleTargetTolerance;
	[SerializeField]
	private float zoomMinDuration;
	[SerializeField]
	private Vector3 supportPositionOffset;
	 [SerializeField]
	 private Camera gameCamera;
	 [SerializeField]
	 private Transform gameCameraSupportTfm;
	 [SerializeField]
	 private Camera tacticalMapCamera;
	 [SerializeField]
	 private Transform tacticalMapCameraSupportTfm;
	 [SerializeField]
	 private float tacticalMapCameraSizeFactor;
	 [SerializeField]
	 private float tacticalMapCameraInitSize;
	private float startScale;
	private float startScaleTime;
	private float currentScale;
	private Vector3 supportStartPos;
	private float supportStartTime;
	private float supportTargetPosDist;
	/// <summary>
	/// The logical camera position before rounding and offset. Both the lerps and the clamping act
	/// on this value.
	/// </summary>
	private Vector3 supportTheoricalPos;
	private Vector3 supportTargetPos;
	private Vector3 targetZoom;
	private Vector3 moveDirection;
	private bool isLocked;
	private GameCameraZoom zoom;
	private IGameResolutionService gameResolutionManager;
	private float unzoomInMinTime;
	private bool needUnzoomIn;
	private Dungeon dungeon;
	private Transform originalSupportAnchor;
	private Rect visibilityZone;
	private float targetScale;
	private float zoomSpeed;
	private Camera activeCamera;
	private bool zoomEndReached;
	private ZoomEndHandler onZoomEnd;
	private float realFocusMoveSpeed;
	private LerpType focusLerpType;
	private LerpType zoomLerpType;
	private ICursorService cursorManager;
	private IAudioEventService audioManager;
	private Transform stickTfm;
	private Quaternion gameCameraSupportOriginalRotation;
	private Vector3 gameCameraSupportOriginalLocalScale;
	private Vector3 gameCamPosBeforeZoomOut;
	/// <summary>
	/// Panels hidden by SwitchToTacticalMapCamera when the map opens.
	/// </summary>
	private Type[] dialogPanelTypes = new Type[] { typeof(DialogPanel), typeof(HeroRecruitmentPanel), typeof(MerchantPanel), typeof(ResearchPanel), typeof(ResearchingPanel), typeof(StelePanel), typeof(DustFactoryPanel), typeof(CryoCapsulePanel), typeof(CrystalPanel) };
	private FMOD.Event tacticalMapAmbianceSFX;
	#endregion
}
