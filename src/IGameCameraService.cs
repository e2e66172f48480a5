/*
 * Camera service contract: converts points between screen and world space, moves, focuses, zooms,
 * locks and anchors the game camera, and switches between it and a tactical map camera, raising
 * events at the start and end of tactical map toggles.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IGameCameraService : IService
{
	event Action<bool> OnEndTacticalMapCameraToggle;

	event Action<bool> OnBeginTacticalMapCameraToggle;

	bool IsSwitchingCamera
	{
		get;
	}

	Camera GameCamera
	{
		get;
	}

	void ActivateCamera(bool on);

	Vector3 WorldToScreenPoint(Vector3 worldPos, Camera camera = null);

	Vector3 ScreenToWorldPoint(Vector3 screenPos);

	Ray ScreenPointToRay(Vector3 screenPos);

	Vector2 GetGameMousePosition();

	Vector2 GetGameMouseNormalizedPosition();

	Vector3 GetCamPosition();

	Vector3 GetCamSupportPosition();

	void Focus(Vector3 targetPos, LerpType lerpType = LerpType.Linear, float moveSpeed = -1f);

	void ZoomIn(LerpType lerpType = LerpType.Linear, ZoomEndHandler onZoomEnd = null);

	void ZoomOut(LerpType lerpType = LerpType.Linear, ZoomEndHandler onZoomEnd = null);

	void Unzoom(ZoomEndHandler onZoomEnd = null);

	void SwitchToTacticalMapCamera();

	/// <summary>
	/// This overload takes a flag for returning to the position held before the zoom-out; the
	/// overload below focuses on a given position instead.
	/// </summary>
	void SwitchToGameCamera(bool goBackToPosBeforeZoomOut = false);

	void SwitchToGameCamera(Vector3 focusPos);

	bool IsTacticalMapActive();

	void ToggleTacticalMapCamera();

	void Lock();

	void Unlock();

	void MoveToward(Vector3 direction);

	void MoveByWorldDelta(Vector3 delta);

	void MoveByPixelDelta(Vector3 delta);

	void MoveTo(Vector3 position, bool cancelStick = true);

	void StickTo(Transform tfm);

	void AssertVisibility(Vector3 targetPos);

	void AnchorSupport(Transform parentTfm);

	void UnAnchorSupport();

	void AddVisibleZone(Rect visibleZone);

	void ResetVisibleZone();
}
