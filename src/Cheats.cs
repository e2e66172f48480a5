/*
 * Holds inspector settings for cheat buttons (activation, keyboard and pad shortcuts, button size,
 * padding and origin). It also holds static flags that override or fix the next room event and
 * enable automatic power.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;


    public class Cheats : MonoBehaviour
    {
        #region Instance fields

        [SerializeField]
        private bool isActive = false;

        [SerializeField]
        private KeyCode keyboardShortcut;

        [SerializeField]
        private string padShortcut = "RightStickClick";

        [SerializeField]
        private int buttonHeight = 20;

        [SerializeField]
        private int buttonWidth = 200;

        [SerializeField]
        private int verticalPadding = 5;

        [SerializeField]
        private int horizontalPadding = 5;

        [SerializeField]
        private int x0 = 10;

        [SerializeField]
        private int y0 = 50;

        #endregion

        #region Static fields

        /// <summary>
        /// These flags are static, so one value is shared program-wide rather than held per
        /// component.
        /// </summary>
        public static bool OverrideNextRoomEvent = false;

        public static RoomEvent NextRoomEvent = RoomEvent.Empty;

        public static bool ConstantRoomEvent = false;

        public static bool AutoPower = false;

        #endregion
    }
