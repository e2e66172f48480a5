/*
 * Plays a movie on a panel and reports its end through a callback. StartVideo stores the movie
 * name and callback, then Show starts playback. When playback ends or a skip input is detected in
 * Update, the callback runs and the panel hides.
 */
using UnityEngine;

public class MoviePanel : GuiPanel
{
    public delegate void OnVideoCompleteDlg();

    protected OnVideoCompleteDlg onVideoCompleteDlg;

    protected bool listenToInputs;

    private AgePrimitiveMovie movieCpnt;

    protected override void Awake()
    {
        base.Awake();
        this.movieCpnt = base.GetComponent<AgePrimitiveMovie>();
    }

    public virtual void StartVideo(string moviePath, OnVideoCompleteDlg onVideoCompleteDlg)
    {
        this.movieCpnt.MovieName = moviePath;
        this.onVideoCompleteDlg = onVideoCompleteDlg;
        this.Show(new object[0]);
    }

    public override void Show(params object[] parameters)
    {
        if (this.movieCpnt != null)
        {
            // Input is ignored until a frame without input has been seen, so a click or key still
            // held from before the movie does not skip it.
            this.listenToInputs = false;
            this.movieCpnt.PlayMovie();
        }
        base.Show(parameters);
    }

    public virtual void OnMoviePlaybackComplete()
    {
        // Does nothing once the panel is no longer visible, which keeps the callback from running
        // again after the panel has hidden.
        if (!base.IsVisible)
        {
            return;
        }
        if (this.onVideoCompleteDlg != null)
        {
            this.onVideoCompleteDlg();
        }
        this.Hide(false);
    }

    public void OnBinkMoviePlaybackComplete()
    {
        this.OnMoviePlaybackComplete();
    }

    protected virtual void Update()
    {
        if (!base.IsVisible)
        {
            return;
        }
        // Without a movie component, the panel completes on its first visible frame.
        if (this.movieCpnt == null)
        {
            this.OnMoviePlaybackComplete();
            return;
        }
        // Arms listening on a frame with no left mouse button held and no key pressed; after that,
        // a left click or a key press stops the movie and completes it.
        if (!this.listenToInputs && !Input.GetMouseButton(0) && !Input.anyKeyDown)
        {
            this.listenToInputs = true;
        }
        else if (this.listenToInputs && (Input.GetMouseButton(0) || Input.anyKeyDown))
        {
            if (this.movieCpnt != null)
            {
                this.movieCpnt.StopMovie();
            }
            this.OnMoviePlaybackComplete();
            this.listenToInputs = false;
        }
    }
}
