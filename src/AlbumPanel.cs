/*
 * Popup that pages through the Album singleton, using buttons or the PageUp and PageDown controls
 * polled each frame while the panel is visible. The album is fetched only after the base Start
 * coroutine finishes. Paging and hiding skip the album while it is null, and hiding also makes the
 * album drop focus.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

public class AlbumPanel : PopupMenuPanel
{
    public AgeTransform previousButton;

    public AgeTransform nextButton;

    private Album album;

    private IInputService inputManager;

    protected override System.Collections.IEnumerator Start()
    {
        yield return base.StartCoroutine(base.Start());

        // The null checks in the paging methods and in Hide cover the time before this line runs.
        this.album = SingletonManager.Get<Album>(false);
    }

    public void PreviousPage()
    {
        if (this.album != null)
        {
            this.album.PreviousPage();
        }
    }

    public void NextPage()
    {
        if (this.album != null)
        {
            this.album.NextPage();
        }
    }

    public void OnExitButtonCB()
    {
        this.Hide(false);
    }

    public override void Hide(bool instant = false)
    {
        base.Hide(instant);

        if (this.album != null)
        {
            this.album.Focus(false);
        }
    }

    private void Update()
    {
        if (!this.AgeTransform.Visible)
        {
            return;
        }

        // The input service is fetched on the first visible frame rather than at start.
        if (this.inputManager == null)
        {
            this.inputManager = Services.GetService<IInputService>();
        }

        // If both controls go down in the same frame, only PageDown is handled.
        if (this.inputManager.GetControlDown(Control.PageDown))
        {
            this.NextPage();
        }
        else if (this.inputManager.GetControlDown(Control.PageUp))
        {
            this.PreviousPage();
        }
    }
}
