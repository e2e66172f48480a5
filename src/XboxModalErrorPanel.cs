/*
 * Modal error popup for Xbox. Display sets the title and message exactly as given, with no
 * localizing here, unfocuses the album if it is displayed, and shows the panel. While shown, it
 * blocks input controls, pauses the game when allowed and is registered with PopupMenuPanel.
 * Escape does nothing, so the panel closes only through Hide.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using UnityEngine;

[AddComponentMenu("DOTE/GUI/Panel/XboxModalErrorPanel")]
public class XboxModalErrorPanel : Cyrotor.Unity.Gui.GuiModalPanel, IPopupMenuPanel
{
    [SerializeField]
    private AgePrimitiveLabel titleLabel;

    [SerializeField]
    private AgePrimitiveLabel messageLabel;

    private IInputService inputService;
    private IGameControlService gameControlService;
    private Album album;

    public void Display(string message, string title = "%XboxModalErrorPanelTitle")
    {
        // Set the content
        this.titleLabel.Text = title;
        this.messageLabel.Text = message;

        if (this.inputService == null)
        {
            this.inputService = Cyrotor.Unity.Framework.Services.GetService<IInputService>();
        }

        if (this.album == null)
        {
            this.album = SingletonManager.Get<Album>(true);
        }

        if (this.album != null && this.album.IsDisplayed)
        {
            this.album.Focus(false, 0);
        }

        this.Show();
    }

    #region IPanel

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        if (this.gameControlService == null)
        {
            this.gameControlService = Cyrotor.Unity.Framework.Services.GetService<IGameControlService>();
        }

        // inputService is assigned only in Display, so the panel should be opened through Display
        // rather than a bare Show.
        PopupMenuPanel.RegisterPopupMenuPanel(this);

        // Block controls
        this.inputService.BlockControls = true;

        // If needed, pause game
        if (this.gameControlService.CanPauseGame(null, false))
        {
            this.gameControlService.SetGamePause(true);
        }
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);

        // Hiding unblocks controls but leaves any pause set on show in place.
        PopupMenuPanel.UnregisterPopupMenuPanel(this);

        // Unblock controls
        this.inputService.BlockControls = false;
    }

    public void OnEscapeBehavior()
    {
        // do nothing!
    }

    #endregion
}
