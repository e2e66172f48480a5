/*
 * Base panel that closes itself on a right click in the game. It subscribes to the in-game click
 * event while shown and unsubscribes on hide. The event service is fetched in OnLoad, so OnShow
 * relies on load having run. Subclasses can clear closeOnRightClick or override ClosePanel.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System.Collections;

public class AutoCloseGuiPanel : GuiPanel
{
    protected IGameEventService gameEventManager;

    protected bool closeOnRightClick = true;
    
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.gameEventManager = Services.GetService<IGameEventService>();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        this.gameEventManager.OnInGameClickDown += this.OnInGameClickDown;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);

        // The null check covers a hide that comes before OnLoad has set the service.
        if (this.gameEventManager != null)
        {
            this.gameEventManager.OnInGameClickDown -= this.OnInGameClickDown;
        }
    }

    public virtual void ClosePanel()
    {
        this.Hide(false);
    }

    private void OnInGameClickDown(MouseButton mouseButton)
    {
        if (this.closeOnRightClick && mouseButton == MouseButton.Right)
        {
            this.ClosePanel();
        }
    }
}
