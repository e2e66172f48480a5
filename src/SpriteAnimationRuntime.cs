/*
 * Plays frame-by-frame sprite animations on a SpriteController by choosing tiles from a sheet row,
 * timing frames against Time.time and firing frame events and sound effects. Animations are
 * indexed by name in Awake. Play resolves a base name into a direction-specific variant through
 * GetFullAnimName, caches that clip's per-frame timing, event and SFX tables in ApplyAnimConfig,
 * and draws frame 0 at once. After that, Update advances frames whenever the scheduled time
 * passes. A finished non-looping clip stops, returns to an earlier clip or chains into a looping
 * one. SetAnimDirection replays the current clip when the facing changes, keeping its callbacks.
 */
using Cyrotor;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(SpriteController))]
public class SpriteAnimationRuntime : MonoBehaviour
{
    public delegate void AnimEventHandler(string eventName);
    public event AnimEventHandler OnAnimEvent;
    public delegate void MaterialChangedEventHandler();
    public event MaterialChangedEventHandler OnMaterialChanged;
    /// <summary>
    /// Called when a non-looping clip reaches its end, just before the runtime stops or starts the
    /// chained clip.
    /// </summary>
    public delegate void AnimationEndHandler();
    /// <summary>
    /// Called when Play replaces the current clip before it ends; it is dropped without being
    /// called when the clip ends normally.
    /// </summary>
    public delegate void AnimationInterruptionHandler();

    public SpriteAnimation CurrentAnim { get; private set; }
    public bool IsPlaying { get { return isPlaying; } }
    public SpriteAnimDir CurrentAnimDirection { get { return currentAnimDirection; } }

    [SerializeField]
    private SpriteAnimation[] anims;
    [SerializeField]
    private float virtualRotationSpeed;
    [SerializeField]
    private bool playOnStart = false;
    [SerializeField]
    private AudioEmitter audioEmitter;
    [SerializeField]
    private bool debug = false;

    /// <summary>
    /// The name passed to Play before direction suffixing; SetAnimDirection replays it, and an
    /// empty next-animation name resolves to it.
    /// </summary>
    private string currentAnimBaseName = null;
    private string nextAnimName = null;

    /// <summary>
    /// Holds -1 between Play and the first advance, so the increment in UpdateAnimationToNextFrame
    /// lands on 0.
    /// </summary>
    private int frameIndex = 0;
    /// <summary>
    /// An absolute Time.time deadline that advances by each frame's duration rather than being
    /// reset to the current time, so late updates catch up.
    /// </summary>
    private float nextFrameTime = 0;

    /// <summary>
    /// Frame index mapped to how many base frame durations that frame lasts; rebuilt for every clip
    /// by ApplyAnimConfig.
    /// </summary>
    private Dictionary<int, int> indexedFrameTimings = null;
    private Dictionary<int, string> indexedFrameEvents = null;
    private Dictionary<int, string> indexedFrameSFXs = null;

    private bool loop = false;
    private bool flipX = false;

    private bool isPlaying = false;

    /// <summary>
    /// Local position captured in Awake; UpdateSprite restores it before applying each clip's pixel
    /// offsets, so offsets never accumulate.
    /// </summary>
    private Vector3 refLocalPos;

    private float animSpeedModifier = 1f;

    private SpriteController sprite;
    private Transform tfm;

    private SpriteAnimDir currentAnimDirection;

    private AnimationEndHandler onCurrentAnimEnd = null;
    private AnimationInterruptionHandler onCurrentAnimInterruption = null;

    private Dictionary<StaticString, SpriteAnimation> indexedAnims = new Dictionary<StaticString, SpriteAnimation>();



    /// <summary>
    /// The current clip, if any, keeps playing from its cached tables; only lookups by name are
    /// affected.
    /// </summary>
    public void ClearAnimations()
    {
        anims = new SpriteAnimation[0];
        indexedAnims.Clear();
    }

    public void AddAnimation(SpriteAnimation anim)
    {
        if (anim == null) { Diagnostics.LogError(base.name + " > AddAnimation: anim is null"); return; }
        // Rebuilds the serialized array so the clip also appears in anims, which PlayRandomAnim
        // and the single-clip default in Play read.
        var animList = new List<SpriteAnimation>(anims);
        animList.Add(anim);
        anims = animList.ToArray();
        indexedAnims.Add(anim.name, anim); 
    }

    /// <summary>
    /// Resolves the name for the current facing first, so the duration is that of the directional
    /// variant when one exists.
    /// </summary>
    public float GetAnimDuration(string animBaseName)
    {
        string fullAnimName;
        bool flipX;
        GetFullAnimName(animBaseName, out fullAnimName, out flipX);
        if (!indexedAnims.ContainsKey(fullAnimName))
            Diagnostics.LogError(this.gameObject.name + " has no animation: " + fullAnimName);

        return indexedAnims[fullAnimName].GetDuration();
    }

    public void PlayOnceThenStop(string animBaseName, float animSpeedModifier = 1, AnimationEndHandler onAnimEnd = null, AnimationInterruptionHandler onAnimInterruption = null)
    {
        this.Play(animBaseName, false, null, false, animSpeedModifier, onAnimEnd, onAnimInterruption);
    }

	/// <summary>
	/// An empty next name makes Play chain back to whichever base name was playing before this
	/// call.
	/// </summary>
	public void PlayOnceThenResume(string animBaseName, float animSpeedModifier = 1, AnimationEndHandler onAnimEnd = null, AnimationInterruptionHandler onAnimInterruption = null)
    {
        this.Play(animBaseName, false, string.Empty, false, animSpeedModifier, onAnimEnd, onAnimInterruption);
    }

    public void PlayOnceThen(string animBaseName, string nextAnimBaseName, bool forceRestart = false, float animSpeedModifier = 1, AnimationEndHandler onAnimEnd = null, AnimationInterruptionHandler onAnimInterruption = null)
    {
        this.Play(animBaseName, false, nextAnimBaseName, forceRestart, animSpeedModifier, onAnimEnd, onAnimInterruption);
    }

    public void PlayLoop(string animBaseName, bool forceRestart = false, float animSpeedModifier = 1, AnimationInterruptionHandler onAnimInterruption = null)
    {
        this.Play(animBaseName, true, null, forceRestart, animSpeedModifier, null, onAnimInterruption);
    }

    public void Play(string animBaseName = null, bool loop = true, string nextAnimName = "", bool forceRestart = false, float animSpeedModifier = 1, 
        AnimationEndHandler onAnimEnd = null, AnimationInterruptionHandler onAnimInterruption = null)
    {
        if (debug)
            Diagnostics.LogWarning(base.name + " > Play animBaseName=" + animBaseName + " loop=" + loop + " nextAnimName=" + nextAnimName + " forceRestart=" + forceRestart + " animSpeedModifier=" + animSpeedModifier);

        // With no name given and exactly one clip, that clip is used.
        if (animBaseName == null && anims.Length == 1)
            animBaseName = anims[0].name;


        string fullAnimName;
        bool flipX;
        GetFullAnimName(animBaseName, out fullAnimName, out flipX);
        
        // Replaying the clip already running with the same flip does nothing, and its handlers and
        // chaining stay unchanged, unless forceRestart is set.
        if (this.isPlaying && this.CurrentAnim.name == fullAnimName
            && this.flipX == flipX
            && forceRestart == false)
        {
            return;
        }


        if (loop == false)
        {
            if (nextAnimName == null)
                this.nextAnimName = null;
            else if (nextAnimName.Length < 1)
                this.nextAnimName = currentAnimBaseName;
            else
                this.nextAnimName = nextAnimName;
        }

        if (!indexedAnims.ContainsKey(fullAnimName))
        {
            Diagnostics.LogError(base.name + " > Play: Unable to find \"" + fullAnimName + "\" sprite animation!", this.gameObject);
            return;
        }

        // The outgoing clip's interruption handler runs once, before any state changes to the new
        // clip.
        if (onCurrentAnimInterruption != null)
        { onCurrentAnimInterruption.Invoke(); onCurrentAnimInterruption = null; }

        this.currentAnimBaseName = animBaseName;
        this.CurrentAnim = indexedAnims[fullAnimName];

        this.loop = loop;

        this.ApplyAnimConfig();
        // Frame 0's duration is measured from now; the call at the end of this method then draws
        // it.
        this.nextFrameTime = Time.time;
        this.frameIndex = -1;

        this.animSpeedModifier = animSpeedModifier;

        this.flipX = flipX;

        this.onCurrentAnimEnd = onAnimEnd;
        this.onCurrentAnimInterruption = onAnimInterruption;

        this.isPlaying = true;

        this.UpdateAnimationToNextFrame();
    }

    public void SetAnimDirection(Vector3 direction)
    {
        // A zero vector carries no facing, so the current direction is kept.
        if (direction.sqrMagnitude <= 0) return;

        // The direction is divided by the Dungeon singleton's ContainerScale before its axes are
        // compared.
        direction = direction.DivideBy(SingletonManager.Get<Dungeon>(true).ContainerScale);

        // These angles feed only the debug logs.
        var angle = Quaternion.FromToRotation(Vector3.forward, direction).eulerAngles.y;
        var positiveAngle = (angle + 360) % 360;

        SpriteAnimDir newAnimDir = currentAnimDirection;
        float absX = Mathf.Abs(direction.x);
        float absZ = Mathf.Abs(direction.z);

        bool vertical;
        // A dominant axis must lead by 10% before the facing leaves its current axis. For example,
        // facing Up with direction (1.05, 0, 1), 1.05 < 1.1 keeps it vertical, while (1.2, 0, 1)
        // turns it Right.
        if (absX > absZ)
            if ((currentAnimDirection == SpriteAnimDir.Up || currentAnimDirection == SpriteAnimDir.Down) && absX < 1.1f * absZ)
                vertical = true;
            else
                vertical = false;
        else
            if ((currentAnimDirection == SpriteAnimDir.Left || currentAnimDirection == SpriteAnimDir.Right) && absZ < 1.1f * absX)
            vertical = false;
        else
            vertical = true;

        if (vertical == true)
            newAnimDir = direction.z > 0 ? SpriteAnimDir.Up : SpriteAnimDir.Down;
        else
            newAnimDir = direction.x > 0 ? SpriteAnimDir.Right : SpriteAnimDir.Left;


        if (newAnimDir != currentAnimDirection)
        {
            if (debug)
                Diagnostics.LogWarning(tfm.parent.name + " > SetAnimDirection: direction=" + direction + " angle=" + angle + " positiveAngle=" + positiveAngle + " => FROM this.currentAnimDir=" + currentAnimDirection + " TO newAnimDir=" + newAnimDir);

            currentAnimDirection = newAnimDir;


            // The same animation goes on in the new direction: it keeps its end and interruption handlers, and is not interrupted.
            AnimationInterruptionHandler onAnimInterruption = onCurrentAnimInterruption;
            onCurrentAnimInterruption = null;
            // Play restarts the clip at frame 0 under the new direction's variant. If it returns
            // early, for example because both directions resolve to the same unflipped name,
            // nothing restarts.
            Play(currentAnimBaseName, loop, nextAnimName, false, animSpeedModifier, onCurrentAnimEnd, onAnimInterruption);
            // Restoring here also covers Play returning early, which would otherwise leave the
            // handler cleared.
            onCurrentAnimInterruption = onAnimInterruption;
        }


        if (debug)
            Diagnostics.LogWarning(base.name + " > SetAnimDirection direction=" + direction + " angle=" + angle );
    }

    public void PlayRandomAnim()
    {
        this.PlayLoop(anims[RandomGenerator.RangeInt(0, anims.Length)].name);
    }

    public void Stop()
    {
        // Only halts frame advance; the sprite stays on its current frame, and any pending
        // interruption handler still fires on the next Play that switches clips.
        this.isPlaying = false;
    }

    void Awake()
    {
        // Logs an error on every wake, before any setup runs.
        Diagnostics.LogError(this.GetScenePath() + " > SpriteAnimationRuntime SHOULDN'T BE USED ANYMORE!!!");

        sprite = GetComponent<SpriteController>();
        tfm = transform;
        if (audioEmitter == null)
            audioEmitter = GetComponent<AudioEmitter>();

        this.refLocalPos = tfm.localPosition;

        this.LoadAnimations();
    }

    void Start()
    {
        if (this.playOnStart)
        { 
            // Uses the raw first clip name, which Play then suffixes with the current facing.
            this.PlayLoop(anims[0].name);
        }
    }

    /// <summary>
    /// Appends "_" plus the facing; Left reuses the Right variant mirrored. If the suffixed clip is
    /// not indexed, the plain name is kept, but flipX stays true for Left. Example: "Walk" facing
    /// Left tries "Walk_Right" with flip, or else falls back to "Walk" still flipped.
    /// </summary>
    private void GetFullAnimName(string animBaseName, out string animFullName, out bool flipX)
    {
        // Concatenating with an empty string turns a null base name into "".
        animFullName = animBaseName + string.Empty;
        flipX = false;

        var fullAnimName = animFullName;
        if (currentAnimDirection == SpriteAnimDir.Left)
        {
            fullAnimName += "_" + SpriteAnimDir.Right.ToString();
            flipX = true;
        }
        else
        {
            fullAnimName += "_" + currentAnimDirection.ToString();
        }
        if (indexedAnims.ContainsKey(fullAnimName))
        {
            animFullName = fullAnimName;
        }
    }

    private void LoadAnimations()
    {
        this.indexedAnims.Clear();

        foreach (var anim in anims)
        {
            this.indexedAnims.Add(anim.name, anim);
        }
    }

    /// <summary>
    /// Polls once per rendered frame; several due animation frames are handled by recursion inside
    /// UpdateAnimationToNextFrame.
    /// </summary>
    void Update()
    {
        // If there is an animation to play, and it is time to move to next frame...
        if (this.isPlaying && Time.time >= this.nextFrameTime)
        {
            this.UpdateAnimationToNextFrame();
        }
    }

    private void ApplyAnimConfig()
    {
        if (debug)
        {
            Diagnostics.Log(base.name + " > ApplyAnimConfig this.CurrentAnim=" + this.CurrentAnim.name);
        }

        // Apply frame timing config
        this.indexedFrameTimings = new Dictionary<int, int>();
        if (CurrentAnim.Config.FrameTimings != null)
        {
            foreach (var frameTiming in CurrentAnim.Config.FrameTimings)
            {
                // Entries whose frame index lies outside 0..FrameCount-1 are skipped. Two entries
                // for the same index make Dictionary.Add throw.
                if (frameTiming.FrameIndex < 0 || frameTiming.FrameIndex > CurrentAnim.Config.FrameCount - 1)
                {
                    continue;
                }
                indexedFrameTimings.Add(frameTiming.FrameIndex, frameTiming.KeyFrameCount);
            }
        }

        // Apply frame event config
        indexedFrameEvents = new Dictionary<int, string>();
        if (CurrentAnim.Config.FrameEvents != null)
        {
            foreach (var frameEvent in CurrentAnim.Config.FrameEvents)
            {
                if (frameEvent.FrameIndex < 0 || frameEvent.FrameIndex > CurrentAnim.Config.FrameCount - 1)
                { continue; }
                
                indexedFrameEvents.Add(frameEvent.FrameIndex, frameEvent.EventName);
            }
        }

        // Apply frame SFxs
        indexedFrameSFXs = new Dictionary<int, string>();
        if (CurrentAnim.Config.FrameSFXs != null)
        {
            foreach (var frameSfx in CurrentAnim.Config.FrameSFXs)
            {
                if (frameSfx.FrameIndex < 0 || frameSfx.FrameIndex > CurrentAnim.Config.FrameCount - 1)
                    continue;

                indexedFrameSFXs.Add(frameSfx.FrameIndex, frameSfx.SFXPath);
            }
        }

        // Apply material and tile size config
        if(CurrentAnim.Config.Mat == null) { Diagnostics.LogError(CurrentAnim.name + " animation material is not defined!"); }

        // Material and tile size must be set before the first UpdateSprite call picks a tile.
        GetComponent<Renderer>().material = CurrentAnim.Config.Mat;
        sprite.SetTileSize(CurrentAnim.Config.TileWidth, CurrentAnim.Config.TileHeight);

        // Listeners are notified only after both the material and the tile size are in place.
        if (OnMaterialChanged != null)
        {
            OnMaterialChanged();
        }
    }

    private void UpdateSprite()
    {
        if (debug)
        {
            Diagnostics.Log(base.name + " > UpdateSprite this.frameIndex=" + this.frameIndex);
        }

        // Update sprite tiles, flip and position
        sprite.SetSpriteTile(CurrentAnim.Config.FirstTileX + frameIndex, CurrentAnim.Config.FirstTileY, this.flipX);
        tfm.localPosition = refLocalPos;
        // Pixel offsets become world units by scaling with tile size. For example, 4 px on a 32 px
        // tile with lossyScale.x 2 moves the sprite 0.25 along its right axis.
        tfm.position += CurrentAnim.Config.XPixelOffset * (tfm.lossyScale.x / CurrentAnim.Config.TileWidth) * tfm.right;
        tfm.position += CurrentAnim.Config.YPixelOffset * (tfm.localScale.y / CurrentAnim.Config.TileHeight) * tfm.up;
    }

    private void UpdateAnimationToNextFrame()
    {
        // The advance happens before the end check, so the end branches see FrameCount on the pass
        // after the last frame.
        this.frameIndex++;

        if (debug)
        {
            Diagnostics.Log(base.name + " > UpdateAnimationToNextFrame this.frameIndex=" + this.frameIndex + " anim frame count=" + this.CurrentAnim.Config.FrameCount);
        }

        // If current animation come to an end...
        if (this.frameIndex >= this.CurrentAnim.Config.FrameCount)
        {
            if (debug)
            {
                Diagnostics.Log(base.name + " > UpdateAnimationToNextFrame: Previous frame was the last one of current animation");
            }

            // We loop back to start
            if (this.loop)
            {
                if (debug)
                {
                    Diagnostics.Log(base.name + " > UpdateAnimationToNextFrame: Loop back to the start");
                }

                this.frameIndex = 0;
            }
            // We have no more animation to play
            else if (this.nextAnimName == null)
            {
                if (debug)
                {
                    Diagnostics.Log(base.name + " > UpdateAnimationToNextFrame: No more animation");
                }

                // Steps back to the last frame and returns below without redrawing, so the final
                // frame stays visible.
                this.frameIndex--;
                this.isPlaying = false;
                this.onCurrentAnimInterruption = null;

                if (this.onCurrentAnimEnd != null)
                {
                    // If the handler started another Play that installed its own end handler, that
                    // new handler is kept; otherwise the finished one is cleared.
                    var toCall = onCurrentAnimEnd;
                    this.onCurrentAnimEnd();
                    if (onCurrentAnimEnd == toCall)
                        onCurrentAnimEnd = null;
                }
            }
            // We play next animation
            else
            {
                if (debug)
                {
                    Diagnostics.Log(base.name + " > UpdateAnimationToNextFrame: Play next animation");
                }

                this.onCurrentAnimInterruption = null;

                if (onCurrentAnimEnd != null)
                {
                    var toCall = onCurrentAnimEnd;
                    this.onCurrentAnimEnd();
                    if (onCurrentAnimEnd == toCall)
                        onCurrentAnimEnd = null;
                }

                // A chained clip always loops. The return skips drawing, because PlayLoop already
                // drew its first frame.
                this.PlayLoop(this.nextAnimName);
                return;
            }

            if (!this.loop)
                return;
        }

        this.UpdateSprite();

        // If there is a event on current frame, and our script have an event handler, we call it
        if (this.indexedFrameEvents.ContainsKey(this.frameIndex) && this.OnAnimEvent != null)
        {
            if (debug)
            {
                Diagnostics.Log(base.name + " > UpdateAnimationToNextFrame: " + this.indexedFrameEvents[this.frameIndex] + " EVENT!");
            }

            // Events fire on each pass through their frame, including each loop and each catch-up
            // step.
            this.OnAnimEvent(this.indexedFrameEvents[this.frameIndex]);
        }

        // If there is a sfx on current frame, and our script have a emitter, we call it
        if (this.indexedFrameSFXs.ContainsKey(this.frameIndex) && this.audioEmitter != null)
        {
            if (debug)
            {
                Diagnostics.Log(base.name + " > UpdateAnimationToNextFrame: " + this.indexedFrameSFXs[this.frameIndex] + " SFX!");
            }

            this.audioEmitter.PlayEvent(this.indexedFrameSFXs[this.frameIndex]);
        }

        int framesLeft = 1;

        // There is some specific timing for this frame
        if (indexedFrameTimings.ContainsKey(frameIndex)) { framesLeft = indexedFrameTimings[frameIndex]; }

        // A frame lasts the base duration times its key-frame count, divided by the speed
        // modifier. Example: 0.1 * 3 / 2 = 0.15 seconds.
        var frameDuration = CurrentAnim.Config.FrameDuration * framesLeft / animSpeedModifier;
        if (frameDuration > 0)
        {
            nextFrameTime += frameDuration;
            // Still behind after scheduling means a frame was missed, so the next one is processed
            // immediately, possibly several in one Update.
            if (Time.time >= nextFrameTime)
            {
                this.UpdateAnimationToNextFrame();
            }
        }
        else
        {
            Debug.LogError(base.name + " > " + CurrentAnim.name + " sprite anim config error: current anim frame has no duration! Check frame duration config (must be > 0)", CurrentAnim);
            Debug.Log("this.frameIndex=" + frameIndex);
            Debug.Log("this.CurrentAnim.Config.FrameDuration=" + CurrentAnim.Config.FrameDuration);
            Debug.Log("framesLeft=" + framesLeft);
            Debug.Log("this.animSpeedModifier=" + animSpeedModifier);
            // A non-positive duration, also caused by a zero or negative speed modifier, resets
            // the deadline to now, so the clip advances one frame per Update.
            nextFrameTime = Time.time;
        }
    }


}
