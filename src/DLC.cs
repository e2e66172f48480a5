/*
 * Serializable description of a DLC: its name, the app IDs that grant it, the objects it gates and
 * a menu icon flag, plus a runtime availability flag set through SetAvailability.
 */
using System;


    #region Serializable
    [Serializable]
    public class DLC
    {
        public string Name;

        public int[] AppIDs;

        public DLCObject[] Objects;

        public bool MainMenuIcon = false;

        private bool isAvailable = false;
    #endregion

        #region Public methods

        public bool IsAvailable()
        {
            return this.isAvailable;
        }

        public void SetAvailability(bool value)
        {
            this.isAvailable = value;
        }

        #endregion
	}
