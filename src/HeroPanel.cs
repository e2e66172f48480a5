using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Old UI code
/// </summary>
public class HeroPanel : GuiPanel
{
    /// <summary>
    /// A reference to the game control service
    /// </summary>
    protected IGameControlService gameControlManager;

    #region Events

    /// <summary>
    /// Dispatch when the ShowDuringTutorial() method is called
    /// </summary>
    public event EventHandler<EventArgs> OnShowDuringTutorial;

    /// <summary>
    /// When set, the next hide unpauses the game and clears the flag.
    /// </summary>
    public bool UnpauseOnHide { get; set; }

    #endregion

    #region Tutorial

    /// <summary>
    /// The method to call when showing the panel during a tutorial
    /// Dispatch the OnShowDuringTutorial event when called
    /// </summary>
    public void HandleShowInTutorial()
    {
        // The event is raised only while the tutorial is enabled and something is subscribed.
        if (TutorialManager.IsEnable && this.OnShowDuringTutorial != null)
        {
            this.OnShowDuringTutorial(this, new EventArgs());
        }
    }

    #endregion

    #region Hide/Show methods

    #region IEnumerator methods

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // OnHide uses this service, so the panel must be loaded before it is hidden.
        this.gameControlManager = Services.GetService<IGameControlService>();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        if (this.UnpauseOnHide)
        {
            // The flag is cleared first, so the unpause applies to one hide only.
            this.UnpauseOnHide = false;
            this.gameControlManager.SetGamePause(false, false);
        }

        yield return base.OnHide(instant);
    }

    #endregion


    #endregion

    /// <summary>
    /// The method to trigger when an hero panel is supposed to receive a Escape hit
    /// </summary>
    public virtual void OnEscapeBehavior()
    {
    }
}
