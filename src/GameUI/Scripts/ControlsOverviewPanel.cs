/*
 * Shows the controls overview as a popup with a fixed background texture. While the panel is
 * shown, a coroutine checks the dungeon every frame and hides the panel once the level is over.
 * OnHide clears the flag that keeps that loop running.
 */
namespace GameUI.Scripts
{
    using System.Collections;
    using UnityEngine;
    using Cyrotor.Unity.Framework;

    public class ControlsOverviewPanel : PopupMenuPanel
    {
        #region Fields

        [SerializeField]
        private AgePrimitiveImage backgroundImage;

        [SerializeField]
        private Texture2D backgroundImageTexture;

        /// <summary>
        /// Keeps UpdateLoop running; it is set when the loop starts and cleared in OnHide.
        /// </summary>
        bool doUpdate;

        #endregion

        #region PopupMenuPanel

        protected override IEnumerator OnHide(bool instant)
        {
            doUpdate = false;
            yield return base.OnHide(instant);
            yield break;
        }

        protected override IEnumerator OnLoad()
        {
            yield return base.OnLoad();
            this.backgroundImage.Image = backgroundImageTexture;
            yield break;
        }

        protected override IEnumerator OnShow(params object[] parameters)
        {
            yield return base.OnShow(parameters);
            StartCoroutine(UpdateLoop());
            yield break;
        }
        #endregion

        #region Methods

        private IEnumerator UpdateLoop()
        {
            doUpdate = true;
            var dungeon = SingletonManager.Get<Dungeon>();
            // The loop ends on the frame after OnHide clears the flag; yielding null waits one
            // frame between checks.
            while (doUpdate)
            {
                if (dungeon != null && dungeon.IsLevelOver)
                {
                    this.Hide(false);
                }

                yield return null;
            }
        }

        #endregion
    }
}
