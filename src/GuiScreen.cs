/*
 * Base screen with the same throttled refresh as GuiPanel. When UseRefreshLoop is set, each show
 * starts a coroutine that calls RefreshContent once a pending refresh has waited longer than
 * RefreshDelay, while the screen is visible. RefreshAtThisFrame makes the next pass refresh at
 * once.
 */
using System.Collections;
using Cyrotor;
using UnityEngine;

public class GuiScreen : Cyrotor.Unity.Gui.GuiScreen
{
        #region Fields

    bool needRefresh;

    float refreshDelay;

    float elapsedTimeSinceLastRefresh;
        #endregion

        #region Properties

        protected bool NeedRefresh
        {
            get { return this.needRefresh; }
            set
            {
                if (this.needRefresh != value)
                {
                    // A refresh requested while the screen is hidden is dropped.
                    this.needRefresh = value && this.IsVisible;
                }
            }
        }

        protected float RefreshDelay
        {
            get { return this.refreshDelay; }
            set
            {
                if (this.refreshDelay != value)
                {
                    this.refreshDelay = value;
                }
            }
        }

        protected bool UseRefreshLoop { get; set; }
        #endregion
        #region Methods

        public virtual void RefreshContent()
        {
        }

        protected void RefreshAtThisFrame()
        {
            this.NeedRefresh = true;
            // Pushes the elapsed time one second past the delay, so the check in the loop passes
            // on the next frame.
            this.elapsedTimeSinceLastRefresh = this.RefreshDelay + 1.0f;
        }

        protected override IEnumerator OnShow(params object[] parameters)
        {
            yield return base.OnShow(parameters);

            if (this.UseRefreshLoop)
            {
                StartCoroutine(RefreshLoop());
            }
        }

        private IEnumerator RefreshLoop()
        {
            while (this.IsVisible)
            {
                if (this.NeedRefresh)
                {
                    // Real time since the AgeManager's last recorded real time accrues only while
                    // a refresh is pending, and it resets to 0 after each refresh.
                    this.elapsedTimeSinceLastRefresh += Time.realtimeSinceStartup - AgeManager.LastRealtimeSinceStartup;

                    if (this.elapsedTimeSinceLastRefresh > this.RefreshDelay)
                    {
                        this.elapsedTimeSinceLastRefresh = 0.0f;
                        this.NeedRefresh = false;

                        this.RefreshContent();
                    }
                }

                yield return null;
            }
        }
        #endregion
}
