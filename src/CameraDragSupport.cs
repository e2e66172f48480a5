/*
 * Drags the game camera with the left mouse button. A press records the screen position; once the
 * cursor is at least minScreenPositionDelta pixels away from it, Update enters dragging and, each
 * frame, moves the camera by the mouse movement since the previous frame. Releasing the button
 * ends the drag, and a mouse wheel up switches the camera service back to the game camera.
 */
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;



    /// <summary>
    /// This utility script lets you drag the camera around like in Dominions 3
    /// </summary>
    public class CameraDragSupport : MonoBehaviour
    {
        #region Properties

        public bool IsDragging { get; private set; }

        #endregion

        #region Serializable fields

        /// <summary>
        /// Threshold in pixels. It is squared before the comparison, so 0 starts the drag on the
        /// first frame after a press.
        /// </summary>
        [SerializeField]
        private float minScreenPositionDelta = 0.0f;

        #endregion

        #region Fields

        private IGameCameraService gameCameraManager;

        private IInputService inputManager;

        private bool isClicked = false;

        private Vector3 clickScreenPosition;

        private Vector3 dragPreviousMousePosition;

        #endregion

        #region Private Methods

        /// <summary>
        /// Each press resets IsDragging, so the threshold must be crossed again before the camera
        /// moves.
        /// </summary>
        private void OnLeftClickDown(ClickDownInfo clickInfo)
        {
            this.isClicked = true;
            this.IsDragging = false;
            this.clickScreenPosition = Input.mousePosition;
        }

        private void OnLeftClickUp(ClickUpInfo clickInfo)
        {
            this.isClicked = false;
            this.IsDragging = false;
        }

        private void OnMouseWheelUp()
        {
            if (gameCameraManager == null)
            {
                gameCameraManager = Services.GetService<IGameCameraService>();
            }
            gameCameraManager.SwitchToGameCamera(true);
        }

        private void Update()
        {
            if (this.isClicked)
            {
                if (this.IsDragging == false)
                {
                    // Comparing squared lengths avoids a square root. With threshold 4, a move of
                    // (3,3) gives 18 >= 16 and starts the drag.
                    if ((this.clickScreenPosition - Input.mousePosition).sqrMagnitude >= this.minScreenPositionDelta * this.minScreenPositionDelta)
                    {
                        this.IsDragging = true;
                        // Seeding the previous position here makes the first drag frame move the
                        // camera by zero instead of by the distance from the press point.
                        this.dragPreviousMousePosition = Input.mousePosition;
                    }
                }

                if (this.IsDragging == true)
                {
                    if (gameCameraManager == null)
                    {
                        gameCameraManager = Services.GetService<IGameCameraService>();
                    }
                    // The delta is previous minus current, so the camera is moved opposite to the
                    // cursor's motion.
                    gameCameraManager.MoveByPixelDelta(this.dragPreviousMousePosition - Input.mousePosition);

                    this.dragPreviousMousePosition = Input.mousePosition;
                }
            }
        }

        #endregion
    }
