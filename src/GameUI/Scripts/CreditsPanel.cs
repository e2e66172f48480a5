/*
 * Popup panel for the credits; its quit button hides it, and an overlay click does nothing.
 */
namespace GameUI.Scripts
{
    using UnityEngine;

    public class CreditsPanel : PopupMenuPanel
    {
        #region Methods

        private void OnQuitButtonClick(GameObject obj)
        {
            this.Hide(false);
        }

        private void OnOverlayClick()
        {
        }
        #endregion

    }

}
