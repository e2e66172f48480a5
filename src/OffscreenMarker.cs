/*
 * Keeps a marker on screen for a tracked transform or a fixed world point. The marker is clamped
 * inside a safe area bounded by margins, and an arrow points at the target while the marker is
 * clamped. One Init overload must run first: it fetches the camera service and plays the optional
 * icon and tactical-map clips. For a non-negative duration it also schedules Hide and, if asked, a
 * timer bar. Each frame Update moves the marker and drives the arrow, icon and timer, and Hide
 * destroys the marker and raises OnHide.
 */
using System;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

using UnityEngine;

public class OffscreenMarker : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private float topMargin;

    [SerializeField]
    private float bottomMargin;

    [SerializeField]
    private float leftMargin;

    [SerializeField]
    private float rightMargin;

    [SerializeField]
    private float camDist;

    [SerializeField]
    private Transform arrowContainerTfm;

    [SerializeField]
    private SpriteAnimationRuntime2 arrowAnim;

    [SerializeField]
    private SpriteAnimationRuntime2 iconAnim;

    [SerializeField]
    private SpriteAnimationRuntime2 tacticalMapElementAnim;

    [SerializeField]
    private Transform timerGUIPrefab;
    
    /// <summary>
    /// Seconds left, counted down by Update and read by the timer bar; Hide itself is scheduled
    /// separately through Invoke.
    /// </summary>
    private float displayDuration;

    /// <summary>
    /// The full duration, captured when the timer bar is created; the bar shows what share of it is
    /// left.
    /// </summary>
    private float timerDuration;

    private Vector3 trackedPos;

    private Transform trackedTfm;

    private IGameCameraService gameCamManager;

    private Renderer iconRnd;

    /// <summary>
    /// When set, the icon shows only while the target sits inside the safe area.
    /// </summary>
    private bool onlyArrowWhenOutside;

    public event HideEventHandler OnHide;

    private Transform timer;

    private Material timerMaterial;
    #endregion

    #region Properties

    public SpriteAnimationRuntime2 IconAnim
    {
        get
        {
            return iconAnim;
        }
    }

    public bool AutoStopWhenSafe { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Tracks a transform; if it is destroyed or cleared, GetTrackedPos falls back to trackedPos.
    /// </summary>
    public void Init(Transform trackedTfm, OffscreenMarkerData markerData)
    {
        this.trackedTfm = trackedTfm;
        InitCommon(markerData);
    }

    public void Init(Vector3 trackedPos, OffscreenMarkerData markerData)
    {
        this.trackedPos = trackedPos;
        InitCommon(markerData);
    }

    private void InitCommon(OffscreenMarkerData markerData)
    {
        // managers
        gameCamManager = Services.GetService<IGameCameraService>();
        iconRnd = iconAnim.GetComponent<Renderer>();

        displayDuration = markerData.Duration;
        onlyArrowWhenOutside = markerData.OnlyArrow;

        // anims
        if (markerData.IconAnim != null)
        {
            iconAnim.OverrideClip("Default", markerData.IconAnim, false);
            iconAnim.Play();
        }
        if (markerData.TacticalMapElementAnim != null)
        {
            tacticalMapElementAnim.OverrideClip("Default", markerData.TacticalMapElementAnim, false);
            tacticalMapElementAnim.Play();
        }

        // destroy countdown
        if (displayDuration >= 0f)
        {
            // Invoke finds Hide by name, so renaming Hide stops the countdown. A negative duration
            // schedules nothing.
            this.Invoke("Hide", displayDuration);

            // timer bar

            if(markerData.ShowTimer)
            {
                Transform inst = Instantiate(timerGUIPrefab);
                inst.parent = transform;
                inst.localScale = timerGUIPrefab.localScale;
                inst.localPosition = timerGUIPrefab.localPosition;

                // The bar is the transform of the HealthValue inside the timer prefab, and Update
                // scales its x axis to show the time left.
                timer = inst.GetComponentInChildren<HealthValue>().transform;
                timerMaterial = timer.GetComponentInChildren<Renderer>().material;

                timerDuration = displayDuration;
            }
        }
    }

    public void UpdateTrackedTfm(Transform trackedTfm)
    {
        this.trackedTfm = trackedTfm;
    }

    public void Hide()
    {
        Destroy(this.gameObject);

        // Destroy takes effect at the end of the frame, so the timer cleanup and the OnHide
        // handlers still see live objects.
        if (timer != null)
            Destroy(timer.gameObject);

        if (OnHide != null)
        {
            OnHide(this);
        }
    }

    public void Show(bool show)
    {
        if (show)
        {
            arrowAnim.Play();
            iconAnim.Play();
        }
        else
        {
            arrowAnim.Stop();
            iconAnim.Stop();
        }
    }

    public void UpdateDisplayDuration(float newDuration)
    {
        this.displayDuration = newDuration;

        this.CancelInvoke("Hide");
        // Only exactly -1 cancels without rescheduling. timerDuration is left unchanged, so the
        // bar ratio is still measured against the first duration.
        if (newDuration != -1f)
        {
            this.Invoke("Hide", displayDuration);
        }
    }

    private Vector3 GetTrackedPos()
    {
        return trackedTfm != null ? trackedTfm.position : trackedPos;
    }

    private void Update()
    {
        displayDuration -= Time.deltaTime;

        var gameResolutionManager = Services.GetService<IGameResolutionService>();
        ScreenResolution screenRes = gameResolutionManager.GetCurrentDisplayResolution();
        Rect screenSafeAreaRect = new Rect(leftMargin, topMargin,
            screenRes.Width - (leftMargin + rightMargin), screenRes.Height - (topMargin + bottomMargin));

        Vector3 trackedPos = GetTrackedPos();
        Vector2 entryPos2D = gameCamManager.WorldToScreenPoint(trackedPos);
        Vector2 screenCenter = new Vector2(screenRes.Width / 2f, screenRes.Height / 2f);
        Vector2 screenCenterToEntry = entryPos2D - screenCenter;
        bool outside = false;
        // Example: on a 1920x1080 screen with no margins, a target at (2400, 540) lies (1440, 0)
        // from the center. Scaling by 960/1440 gives (960, 0), so the marker lands at (1920, 540)
        // on the right edge.
        if (entryPos2D.x < screenSafeAreaRect.xMin || entryPos2D.x > screenSafeAreaRect.xMax)
        {
            // Scaling keeps the direction from the center and makes the horizontal distance equal
            // to half the safe width.
            screenCenterToEntry *= (screenSafeAreaRect.width / 2f) / Mathf.Abs(screenCenterToEntry.x);
            entryPos2D = screenCenter + screenCenterToEntry;
            outside = true;
        }
        // This check runs after the horizontal clamp, so a target beyond a corner is scaled a
        // second time until its vertical offset equals half the safe height.
        if (entryPos2D.y < screenSafeAreaRect.yMin || entryPos2D.y > screenSafeAreaRect.yMax)
        {
            screenCenterToEntry *= (screenSafeAreaRect.height / 2f) / Mathf.Abs(screenCenterToEntry.y);
            entryPos2D = screenCenter + screenCenterToEntry;
            outside = true;
        }

        transform.position = gameCamManager.ScreenToWorldPoint(new Vector3(entryPos2D.x, entryPos2D.y, camDist));

        if (outside)
        {
            // The arrow faces from the camera support position toward the target, in world space.
            arrowContainerTfm.forward = (trackedPos - gameCamManager.GetCamSupportPosition());
            // While the icon renderer is disabled, the arrow plays only if onlyArrowWhenOutside is
            // set.
            if (iconRnd.enabled || onlyArrowWhenOutside)
            {
                arrowAnim.Play();
            }
            else
            {
                arrowAnim.Stop();
            }
        }
        else
        {
            arrowAnim.Stop();
        }

        if(onlyArrowWhenOutside)
        {
            iconAnim.GetComponent<Renderer>().enabled = !outside;
        }

        if (timer != null)
        {
            // Example: a duration of 10 with 2.5 left gives 0.25, which makes a quarter-length bar
            // colored a quarter of the way from red to green.
            float displayRatio = displayDuration / timerDuration;
            timer.localScale = new Vector3(displayRatio, 1f, 1f);

            timerMaterial.color = Color.Lerp(Color.red, Color.green, displayRatio);
        }
    }

    /// <summary>
    /// Focuses the game camera on the tracked position.
    /// </summary>
    private void OnLeftClickDown(ClickDownInfo clickInfo)
    {
        gameCamManager.Focus(GetTrackedPos());
    }

    #endregion

    #region Delegate

    public delegate void HideEventHandler(OffscreenMarker marker);

    #endregion

    #region Nested

    [Serializable]
    public struct OffscreenMarkerData
    {
        public AnimationClip IconAnim;
        public float Duration;
        public int Priority;
        public bool AutoStopWhenSafe;
        public bool OnlyArrow;
        public AnimationClip TacticalMapElementAnim;
        public bool AlwaysVisible;
        public bool ShowTimer;
    }
    #endregion
}
