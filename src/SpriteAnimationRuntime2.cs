/*
 * Drives a sprite character's Unity Animator by playing, stopping and showing it, setting triggers
 * and parameters, choosing a facing direction and swapping in override animation clips. It also
 * routes callbacks. Animation clip events arrive as named method calls (SpriteAnimEvent and the
 * SFX helpers) and are forwarded to registered handlers or to an AudioEmitter. State enter and
 * exit handlers are keyed by state-name hash and fired from Update, which compares the Animator's
 * current state hash with the one seen on the previous frame. Callers register with
 * MonitorAnimEvent, SetSpeed and the SFX helpers; Update, LateUpdate and OnDestroy then run the
 * stored handlers and apply the facing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor;

/// <summary>
/// Expects an Animator on the same GameObject; Awake fetches it and Play, Stop and the override
/// methods fetch it again if it is still null.
/// </summary>
public class SpriteAnimationRuntime2 : MonoBehaviour {
                 /// <summary>
                 /// When left empty, Awake fills this from the renderers in children, and Show and
                 /// Hide toggle exactly these.
                 /// </summary>
                 [SerializeField]
                 Renderer[] renderers;
                 [SerializeField]
                 bool autoPlayOnStart = true;
    /// <summary>
    /// Parameterless callbacks; each dictionary value below is a multicast chain, so one key can
    /// notify several listeners.
    /// </summary>
    public delegate void   AnimEventHandler();
    public delegate void   StateEnterHandler();
    public delegate void   StateExitHandler();
    
	Transform tfm;
    public Animator Animator { get; private set; }
    
    /// <summary>
    /// Written only by SetAnimDirection; LateUpdate mirrors the transform from it and
    /// GetCurrentAnimDirectionSuffix maps it to a clip suffix.
    /// </summary>
    SpriteAnimDir currentAnimDirection;
    public SpriteAnimDir CurrentAnimDirection { get { return currentAnimDirection; } }
    
    public bool IsPlaying { get; private set; }
    
    [SerializeField]
    AudioEmitter audioEmitter;
    
    [SerializeField]
    bool ignoreScale;
    
                 /// <summary>
                 /// Update tracks state changes only when this is set, so state enter and exit
                 /// handlers never fire from Update without it.
                 /// </summary>
                 [SerializeField]
                 bool monitorStates;
                 [SerializeField]
                 bool debug;
                 [SerializeField]
                 bool debugStates;
                 [SerializeField]
                 bool debugEvents;
    /// <summary>
    /// Never assigned in this class, so it stays 0 and only the first Animator layer is read.
    /// </summary>
    int layerIndex;
    /// <summary>
    /// Hash of the state seen on the last Update; it is first set in Start, and only when
    /// monitorStates is on.
    /// </summary>
    int currentStateHash;
    Dictionary<int, StateEnterHandler> stateEnterMonitors = new Dictionary<int, StateEnterHandler>();
    Dictionary<int, StateExitHandler> stateExitMonitors = new Dictionary<int, StateExitHandler>();
    /// <summary>
    /// Handlers here are run once by OnAnimStateExit and then their key is removed, unlike
    /// stateExitMonitors, which persist until unregistered.
    /// </summary>
    Dictionary<int, StateExitHandler> oneShotStateExitMonitors = new Dictionary<int, StateExitHandler>();
    string speedResetStateName;
    /// <summary>
    /// Keyed by a StaticString built from the event name, which SpriteAnimEvent rebuilds from the
    /// incoming string so that the two keys match.
    /// </summary>
    Dictionary<StaticString, AnimEventHandler> animEventMonitors = new Dictionary<StaticString, AnimEventHandler>();
    
    /// <summary>
    /// Every trigger ever set through Trigger, kept without duplicates so ResetAllTriggers can
    /// clear them all.
    /// </summary>
    List<SpriteAnimationTrigger> triggers;
    /// <summary>
    /// Captured on the first override and never overwritten, so RestoreOriginalController always
    /// goes back to the controller in use before any override.
    /// </summary>
    UnityEngine.RuntimeAnimatorController originalController;
    
    void AnimEnd()
    {
    }
    
    /// <summary>
    /// Entry point for a named animation event: it runs the chain registered for that name, or logs
    /// a warning when debugEvents is set and nobody listens.
    /// </summary>
    void SpriteAnimEvent(string eventName)
    {
        if (debugEvents)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.SpriteAnimEvent eventName={1}", this.GetScenePath(), eventName);
        }
        StaticString eventNameHash = new StaticString(eventName);
        // A key can hold null after UnmonitorAnimEvent removes its last handler, hence the null
        // check on the value as well as the key lookup.
        if (animEventMonitors != null && animEventMonitors.ContainsKey(eventNameHash) && animEventMonitors[eventNameHash] != null)
        {
            animEventMonitors[eventNameHash]();
        }
        else if (debugEvents)
        {
            Diagnostics.LogWarning("{0} > No one listening to the {1} anim event!", this.name, eventName);
        }
    }
    
    void PlaySFX(string sfxPath)
    {
        if (debugEvents)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.PlaySFX sfxPath={1}", this.GetScenePath(), sfxPath);
        }
        if (audioEmitter != null)
        {
            audioEmitter.PlayEvent(sfxPath);
        }
        else
        {
            Diagnostics.LogError("{0} > SpriteAnimationRuntime2.PlaySFX: No audio emitter to play the {1} SFX!", this.name, sfxPath);
        }
    }
    
    /// <summary>
    /// Uses PlayAndStoreEvent with true, while PlaySFXUntilStateExit passes false, so the stored
    /// event can later be stopped by StopSFX or by a state exit handler.
    /// </summary>
    void PlayUniqueSFX(string sfxPath)
    {
        if (debugEvents)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.AssertPlaySFX sfxPath={1}", this.GetScenePath(), sfxPath);
        }
        if (audioEmitter != null)
        {
            audioEmitter.PlayAndStoreEvent(sfxPath, true);
        }
        else
        {
            Diagnostics.LogError("{0} > SpriteAnimationRuntime2.AssertPlaySFX: No audio emitter to play the {1} SFX!", this.name, sfxPath);
        }
    }
    
    /// <summary>
    /// Starts the sound and registers a one-shot exit handler for the state active right now. When
    /// that state is left, the stored events for this path are stopped, tying the sound's life to
    /// the state.
    /// </summary>
    void PlaySFXUntilStateExit(string sfxPath)
    {
        if (debugEvents)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.PlaySFXUntilStateExit sfxPath={1} state={2}", this.GetScenePath(), sfxPath, GetCurrentStateHash());
        }
        if (audioEmitter != null)
        {
            audioEmitter.PlayAndStoreEvent(sfxPath, false);
            // The hash is read when the event fires, not when the handler runs, so the sound stops
            // on leaving the state that emitted the event.
            MonitorStateExit(GetCurrentStateHash(), delegate()
            {
                if (debugEvents)
                {
                    Diagnostics.Log("{0} > SpriteAnimationRuntime2.PlaySFXUntilStateExit > STOP sfxPath={1}", this.GetScenePath(), sfxPath);
                }
                audioEmitter.StopStoredEvents(sfxPath);
            }, true);
        }
        else
        {
            Diagnostics.LogError("{0} > SpriteAnimationRuntime2.PlaySFXUntilStateExit: No audio emitter to play the {1} SFX!", this.name, sfxPath);
        }
    }
    
    void PlayUniqueSFXUntilStateExit(string sfxPath)
    {
        if (debugEvents)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.PlayUniqueSFXUntilStateExit sfxPath={1} state={2}", this.GetScenePath(), sfxPath, GetCurrentStateHash());
        }
        if (audioEmitter != null)
        {
            audioEmitter.PlayAndStoreEvent(sfxPath, true);
            MonitorStateExit(GetCurrentStateHash(), delegate()
            {
                if (debugEvents)
                {
                    Diagnostics.Log("{0} > SpriteAnimationRuntime2.PlayUniqueSFXUntilStateExit > STOP sfxPath={1}", this.GetScenePath(), sfxPath);
                }
                audioEmitter.StopStoredEvents(sfxPath);
            }, true);
        }
        else
        {
            Diagnostics.LogError("{0} > SpriteAnimationRuntime2.PlayUniqueSFXUntilStateExit: No audio emitter to play the {1} SFX!", this.name, sfxPath);
        }
    }
    
    /// <summary>
    /// Defers playback: nothing plays now, and the sound starts once, through PlaySFX, when the
    /// current state is exited.
    /// </summary>
    void PlaySFXOnStateExit(string sfxPath)
    {
        if (debugEvents)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.PlaySFXOnStateExit sfxPath={1} state={2}", this.GetScenePath(), sfxPath, GetCurrentStateHash());
        }
        MonitorStateExit(GetCurrentStateHash(), delegate()
        {
            if (debugEvents)
            {
                Diagnostics.Log("{0} > SpriteAnimationRuntime2.PlaySFXOnStateExit > PLAY sfxPath={1}", this.GetScenePath(), sfxPath);
            }
            PlaySFX(sfxPath);
        }, true);
    }
    
    void PlayUniqueSFXOnStateExit(string sfxPath)
    {
        if (debugEvents)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.PlaySFXOnStateExit sfxPath={1} state={2}", this.GetScenePath(), sfxPath, GetCurrentStateHash());
        }
        MonitorStateExit(GetCurrentStateHash(), delegate()
        {
            if (debugEvents)
            {
                Diagnostics.Log("{0} > SpriteAnimationRuntime2.PlaySFXOnStateExit > PLAY sfxPath={1}", this.GetScenePath(), sfxPath);
            }
            PlayUniqueSFX(sfxPath);
        }, true);
    }
    
    void StopSFX(string sfxPath)
    {
        if (debugEvents)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.StopSFX sfxPath={1}", this.GetScenePath(), sfxPath);
        }
        if (audioEmitter != null)
        {
            audioEmitter.StopStoredEvents(sfxPath);
        }
        else
        {
            Diagnostics.LogError("{0} > SpriteAnimationRuntime2.StopSFX: No audio emitter to stop the {1} SFX!", this.name, sfxPath);
        }
    }
    
    /// <summary>
    /// Repeated calls with the same handler chain it twice, so it is then invoked twice per event;
    /// a missing key is added with null first so Delegate.Combine has a slot to extend.
    /// </summary>
    public void MonitorAnimEvent(StaticString eventName, AnimEventHandler onAnimEvent)
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.MonitorAnimEvent eventName={1}", this.GetScenePath(), eventName);
        }
        if (animEventMonitors == null)
        {
            animEventMonitors = new Dictionary<StaticString, AnimEventHandler>();
        }
        if (!animEventMonitors.ContainsKey(eventName))
        {
            animEventMonitors.Add(eventName, null);
        }
        animEventMonitors[eventName] = (AnimEventHandler)Delegate.Combine(animEventMonitors[eventName], onAnimEvent);
    }
    
    /// <summary>
    /// Delegate.Remove drops the last matching entry only, and the key stays in the map even when
    /// its chain becomes null.
    /// </summary>
    public void UnmonitorAnimEvent(StaticString eventName, AnimEventHandler onAnimEvent)
    {
        if (animEventMonitors == null || !animEventMonitors.ContainsKey(eventName))
        {
            Diagnostics.LogError("No monitor set for " + eventName + " event!");
            return;
        }
        animEventMonitors[eventName] = (AnimEventHandler)Delegate.Remove(animEventMonitors[eventName], onAnimEvent);
    }
    
    /// <summary>
    /// The name is turned into a full path before hashing, e.g. "Idle" becomes "Base Layer.Idle",
    /// and the handler fires only when GetCurrentStateHash returns that same hash.
    /// </summary>
    void MonitorStateEnter(string stateName, StateEnterHandler onStateEnter)
    {
        stateName = GetMecanimInternalStateName(stateName);
        int stateNameHash = UnityEngine.Animator.StringToHash(stateName);
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.MonitorStateEnter stateName={1} (#{2})", this.GetScenePath(), stateName, stateNameHash);
        }
        if (stateEnterMonitors == null)
        {
            stateEnterMonitors = new Dictionary<int, StateEnterHandler>();
        }
        if (!stateEnterMonitors.ContainsKey(stateNameHash))
        {
            stateEnterMonitors.Add(stateNameHash, null);
        }
        stateEnterMonitors[stateNameHash] = (StateEnterHandler)Delegate.Combine(stateEnterMonitors[stateNameHash], onStateEnter);
    }
    
    void UnmonitorStateEnter(string stateName, StateEnterHandler onStateEnter)
    {
        stateName = GetMecanimInternalStateName(stateName);
        int stateNameHash = UnityEngine.Animator.StringToHash(stateName);
        if (stateEnterMonitors == null || !stateEnterMonitors.ContainsKey(stateNameHash))
        {
            Diagnostics.LogError("No monitor set for " + stateName + " state start!");
            return;
        }
        stateEnterMonitors[stateNameHash] = (StateEnterHandler)Delegate.Remove(stateEnterMonitors[stateNameHash], onStateEnter);
    }
    
    /// <summary>
    /// Name overload: it converts the name to a full-path hash and delegates to the hash overload,
    /// so both overloads share one set of keys.
    /// </summary>
    void MonitorStateExit(string stateName, StateExitHandler onStateExit, bool oneShot = false)
    {
        stateName = GetMecanimInternalStateName(stateName);
        int stateNameHash = UnityEngine.Animator.StringToHash(stateName);
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.MonitorStateExit stateName={1} (#{2})", this.GetScenePath(), stateName, stateNameHash);
        }
        MonitorStateExit(stateNameHash, onStateExit, oneShot);
    }
    
    void MonitorStateExit(int stateNameHash, StateExitHandler onStateExit, bool oneShot = false)
    {
        // oneShot picks which map receives the handler; one-shot entries are run once and then
        // discarded by OnAnimStateExit.
        Dictionary<int, StateExitHandler> monitorsList = (oneShot == true ? oneShotStateExitMonitors : stateExitMonitors);
        if (monitorsList == null)
        {
            monitorsList = new Dictionary<int, StateExitHandler>();
        }
        if (!monitorsList.ContainsKey(stateNameHash))
        {
            monitorsList.Add(stateNameHash, null);
        }
        monitorsList[stateNameHash] = (StateExitHandler)Delegate.Combine(monitorsList[stateNameHash], onStateExit);
    }
    
    /// <summary>
    /// Works on stateExitMonitors only; one-shot handlers cannot be removed here and leave only by
    /// firing.
    /// </summary>
    void UnmonitorStateExit(string stateName, StateExitHandler onStateExit)
    {
        stateName = GetMecanimInternalStateName(stateName);
        int stateNameHash = UnityEngine.Animator.StringToHash(stateName);
        UnmonitorStateExit(stateNameHash, onStateExit);
    }
    
    void UnmonitorStateExit(int stateNameHash, StateExitHandler onStateExit)
    {
        if (stateExitMonitors == null || !stateExitMonitors.ContainsKey(stateNameHash))
        {
            Diagnostics.LogError("No monitor set for " + stateNameHash + " state end!");
            return;
        }
        stateExitMonitors[stateNameHash] = (StateExitHandler)Delegate.Remove(stateExitMonitors[stateNameHash], onStateExit);
    }
    
    /// <summary>
    /// Polls once per frame; a transition that starts and ends between two frames is never seen,
    /// and exit handlers for the old hash run before enter handlers for the new one.
    /// </summary>
    void Update()
    {
        if (!IsPlaying)
        {
            return;
        }
        if (!monitorStates)
        {
            return;
        }
        int stateNameHash = GetCurrentStateHash();
        if (stateNameHash != currentStateHash)
        {
            OnAnimStateExit(currentStateHash);
            OnAnimStateEnter(stateNameHash);
            // Stored after both handler calls, so a handler that reads currentStateHash still sees
            // the previous state.
            currentStateHash = stateNameHash;
        }
    }
    
    void OnAnimStateEnter(int stateNameHash)
    {
        if (debugStates)
        {
            Diagnostics.Log("{0} > OnStateEnter stateNameHash={1}", this.GetScenePath(), stateNameHash);
        }
        StateEnterHandler handler;
        if (stateEnterMonitors != null && stateEnterMonitors.TryGetValue(stateNameHash, out handler) && handler != null)
        {
            handler();
        }
    }
    
    void OnAnimStateExit(int stateNameHash)
    {
        if (debugStates)
        {
            Diagnostics.Log("{0} > OnStateExit stateNameHash={1}", this.GetScenePath(), stateNameHash);
        }
        StateExitHandler handler = null;
        if (stateExitMonitors != null && stateExitMonitors.TryGetValue(stateNameHash, out handler) && handler != null)
        {
            handler();
        }
        // Reset so that a value left by the first lookup cannot be invoked when the one-shot
        // lookup fails.
        handler = null;
        if (oneShotStateExitMonitors != null && oneShotStateExitMonitors.TryGetValue(stateNameHash, out handler) && handler != null)
        {
            handler();
            // Removed after the call, so a handler that registers a new one-shot for this same
            // state during its run is discarded with the old chain.
            oneShotStateExitMonitors.Remove(stateNameHash);
        }
    }
    
    /// <summary>
    /// Left returns the Right suffix because left-facing sprites reuse the right clips and
    /// LateUpdate mirrors the transform; any other value falls back to Down.
    /// </summary>
    public string GetCurrentAnimDirectionSuffix()
    {
        switch (currentAnimDirection)
        {
            case SpriteAnimDir.Left: return _animRightDirectionSuffix;
            case SpriteAnimDir.Right: return _animRightDirectionSuffix;
            case SpriteAnimDir.Up: return _animUpDirectionSuffix;
            case SpriteAnimDir.Down: default: return _animDownDirectionSuffix;
        }
    }
    
    /// <summary>
    /// Runs before Start, so the Animator, renderers and audio emitter are resolved before any Play
    /// or Stop call that Start makes.
    /// </summary>
    void Awake()
    {
	    tfm = transform;
         
        Animator = GetComponent<Animator>();
        if (renderers == null || renderers.Length == 0)
        {
            Diagnostics.LogWarning("{0} > SpriteAnimationRuntime2: no renderer defined", this.GetScenePath());
            // Fallback when the inspector list is empty: it takes the renderers of this object and
            // all its children.
            renderers = GetComponentsInChildren<Renderer>();
        }   
        if (audioEmitter == null)
        {
            audioEmitter = GetComponent<AudioEmitter>();
        }
    }
	
	// Use this for initialization
    void Start()
    {
        if (monitorStates)
        {
            currentStateHash = GetCurrentStateHash();
        }
		 // A Play or Stop call made before Start sets IsPlaying, and a prior Play then makes the
		 // autoPlayOnStart choice be skipped.
		 if (!IsPlaying)
		 {
            if (autoPlayOnStart)
	        {
		        Play();
	        }
	        else
	        {
		        Stop();
	        }      
		 }
    }
    
    /// <summary>
    /// Reads layer layerIndex; this value is compared against the hashes registered through the
    /// monitor methods.
    /// </summary>
    int GetCurrentStateHash()
    {
        UnityEngine.AnimatorStateInfo state = this.Animator.GetCurrentAnimatorStateInfo(layerIndex);
        return state.GetNameHash();
    }
    
    /// <summary>
    /// Shared by every instance: the outer key is the clip folder path and the inner key is the
    /// controller being overridden, so characters with the same base controller and path reuse one
    /// override controller.
    /// </summary>
    private static Dictionary<StaticString, Dictionary<UnityEngine.RuntimeAnimatorController, UnityEngine.AnimatorOverrideController>> animOverrideControllersCache = null;
    
    /// <summary>
    /// Builds or reuses an override controller that swaps in every AnimationClip under a Resources
    /// path, matching clips to slots by clip name. The first call per path and base controller
    /// loads the clips; later calls hit the cache. The cache key is the Animator's current
    /// controller, so calling it while another override is active keys on that override unless
    /// restoreOriginalControllerFirst is set.
    /// </summary>
    public void OverrideClipsFromPath(string clipsPath, bool restoreOriginalControllerFirst = false)
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.OverrideClipsFromPath clipsPath={1}", this.GetScenePath(), clipsPath);
        }
        if (this.Animator == null)
        {
            this.Animator = GetComponent<Animator>();
        }
        if (restoreOriginalControllerFirst)
        {
            this.RestoreOriginalController();
        }
        if (animOverrideControllersCache == null)
        {
            animOverrideControllersCache = new Dictionary<StaticString, Dictionary<UnityEngine.RuntimeAnimatorController, UnityEngine.AnimatorOverrideController>>();
        }

        StaticString pathKey = new StaticString(clipsPath);

        Dictionary<UnityEngine.RuntimeAnimatorController, UnityEngine.AnimatorOverrideController> animControllers = null;
        if (!animOverrideControllersCache.TryGetValue(pathKey, out animControllers))
        {
            animControllers = new Dictionary<RuntimeAnimatorController, AnimatorOverrideController>();
            animOverrideControllersCache.Add(pathKey, animControllers);
        }

        AnimatorOverrideController animOverrideCtrl = null;
        if (!animControllers.TryGetValue(this.Animator.runtimeAnimatorController, out animOverrideCtrl))
        {
            UnityEngine.Object[] clips = Resources.LoadAll(clipsPath, typeof(AnimationClip));
            animOverrideCtrl = new AnimatorOverrideController();
            animOverrideCtrl.runtimeAnimatorController = this.Animator.runtimeAnimatorController;
            foreach (AnimationClip clip in clips)
            {
                if (debug)
                {
                    Diagnostics.Log("{0} > SpriteAnimationRuntime2.OverrideClipsFromPath clip={1}", this.GetScenePath(), clip.name);
                }
                if (debug)
                {
                    Diagnostics.Log("{0} > SpriteAnimationRuntime2.OverrideClipsFromPath override for clip.name={1}", this.GetScenePath(), clip.name);
                }
                // Each clip first replaces the slot with its own name.
                animOverrideCtrl[clip.name] = clip;
                // A clip named e.g. "Walk_AllDirs" is also placed in the "Walk_Down", "Walk_Up"
                // and "Walk_Right" slots, so one clip serves every direction; Left needs no slot
                // because it reuses Right.
                if (clip.name.Contains("_AllDirs"))
                {
                    string overridenClipName = clip.name.Replace("_AllDirs", _animDownDirectionSuffix);
                    if (debug)
                    {
                        Diagnostics.Log("{0} > SpriteAnimationRuntime2.OverrideClipsFromPath override for clipName={1}", this.GetScenePath(), overridenClipName);
                    }
                    animOverrideCtrl[overridenClipName] = clip;
                    overridenClipName = clip.name.Replace("_AllDirs", _animUpDirectionSuffix);
                    if (debug)
                    {
                        Diagnostics.Log("{0} > SpriteAnimationRuntime2.OverrideClipsFromPath override for clipName={1}", this.GetScenePath(), overridenClipName);
                    }
                    animOverrideCtrl[overridenClipName] = clip;
                    overridenClipName = clip.name.Replace("_AllDirs", _animRightDirectionSuffix);
                    if (debug)
                    {
                        Diagnostics.Log("{0} > SpriteAnimationRuntime2.OverrideClipsFromPath override for clipName={1}", this.GetScenePath(), overridenClipName);
                    }
                    animOverrideCtrl[overridenClipName] = clip;
                }
            }
            animControllers.Add(this.Animator.runtimeAnimatorController, animOverrideCtrl);
        }

        // Records the base controller only once, so repeated overrides never make
        // RestoreOriginalController return to an override.
        if (this.originalController == null)
        {
            this.originalController = this.Animator.runtimeAnimatorController;
        }
        this.Animator.runtimeAnimatorController = animOverrideCtrl;
    }
    
    /// <summary>
    /// Unlike OverrideClipsFromPath, this builds a fresh, uncached override controller on each
    /// call, layered over whatever controller is active at that moment.
    /// </summary>
    public void OverrideClip(string clipName, AnimationClip clip, bool restoreOriginalControllerFirst = false)
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.OverrideClip clipName={1} clip={2}", this.GetScenePath(), clipName, clip);
        }
        if (restoreOriginalControllerFirst)
        {
            this.RestoreOriginalController();
        }
        AnimatorOverrideController animOverrideCtrl = new AnimatorOverrideController();
        if (this.Animator == null)
        {
            this.Animator = GetComponent<Animator>();
        }
        animOverrideCtrl.runtimeAnimatorController = this.Animator.runtimeAnimatorController;
        animOverrideCtrl[clipName] = clip;
        if (this.originalController == null)
        {
            this.originalController = this.Animator.runtimeAnimatorController;
        }
        this.Animator.runtimeAnimatorController = animOverrideCtrl;
    }
    
    /// <summary>
    /// Does nothing before the first override, since originalController is still null.
    /// </summary>
    public void RestoreOriginalController()
    {
        if (this.originalController != null)
        {
            this.Animator.runtimeAnimatorController = this.originalController;
        }
    }
    
    string _animRightDirectionSuffix = "_Right";
    string _animDownDirectionSuffix = "_Down";
    string _animUpDirectionSuffix = "_Up";
    
    /// <summary>
    /// Picks one of four facings from a movement vector on the x/z plane, with a 10% hysteresis:
    /// the current axis is kept until the other axis component is at least 1.1 times larger. For
    /// example, facing Right with |x|=1 and |z|=1.05 stays Right, while |z|=1.2 switches to
    /// vertical. A zero vector returns early and keeps the current facing.
    /// </summary>
    public void SetAnimDirection(Vector3 direction)
    {
        if (direction.sqrMagnitude <= 0.0f)
        {
            return;
        }
        Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
        if (dungeon != null)
        {
            // Divided by the Dungeon's ContainerScale via DivideBy when a Dungeon singleton
            // exists, so the facing is chosen from the vector after that scale is removed.
            direction = direction.DivideBy(SingletonManager.Get<Dungeon>(true).ContainerScale);
        }
        SpriteAnimDir newAnimDirection = currentAnimDirection;
        
        float absX = Mathf.Abs(direction.x);
        float absZ = Mathf.Abs(direction.z);
        bool movingVertically;
        if (absX > absZ)
        {
            if (currentAnimDirection == SpriteAnimDir.Up || currentAnimDirection == SpriteAnimDir.Down)
            {
                // The axis is vertical and x now dominates, but the facing stays vertical unless
                // |x| reaches 1.1 times |z|, e.g. |x|=1.05 and |z|=1 stays vertical.
                movingVertically = (absX < absZ * 1.1f ? true : false);
            }
            else
            {
                movingVertically = false;
            }
        }
        else
        {
            if (currentAnimDirection == SpriteAnimDir.Left || currentAnimDirection == SpriteAnimDir.Right)
            {
                movingVertically = (absZ >= absX * 1.1f ? true : false);
            }
            else
            {
                movingVertically = true;
            }
        }
        if (movingVertically == true)
        {
            // Positive z maps to Down and negative z to Up.
            newAnimDirection = (direction.z > 0.0f ? SpriteAnimDir.Down : SpriteAnimDir.Up);
        }
        else
        {
            newAnimDirection = (direction.x > 0.0f ? SpriteAnimDir.Right : SpriteAnimDir.Left);
        }
        // The Direction float is written only on a change: Down is 0, Up is 1, and Left and Right
        // share 2, which LateUpdate tells apart by mirroring.
        if (newAnimDirection != currentAnimDirection)
        {
            currentAnimDirection = newAnimDirection;
            switch (currentAnimDirection)
            {
                case SpriteAnimDir.Down: SetFloat(SpriteAnimationFloat.Direction, 0.0f); break;
                case SpriteAnimDir.Up: SetFloat(SpriteAnimationFloat.Direction, 1.0f); break;
                case SpriteAnimDir.Right:
                case SpriteAnimDir.Left: SetFloat(SpriteAnimationFloat.Direction, 2.0f); break;
            }
        }
    }
    
    /// <summary>
    /// Freezes and disables the Animator and hides the renderers by default. Because Update checks
    /// IsPlaying, state handlers also stop firing until Play is called.
    /// </summary>
    public void Stop(bool disableRenderers = true)
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.Stop", this.GetScenePath());
        }
        if (Animator == null)
        {
            Animator = GetComponent<Animator>();
        }
        Animator.speed = 0.0f;
        Animator.enabled = false;
        if (disableRenderers == true)
        {
            Hide();
        }
        IsPlaying = false;
    }
    
    /// <summary>
    /// Resets speed to 1, which discards any speed set by SetSpeed, and shows the renderers by
    /// default.
    /// </summary>
    public void Play(bool forceShow = true)
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.Play", this.GetScenePath());
        }
        if (Animator == null)
        {
            Animator = GetComponent<Animator>();
        }
        Animator.enabled = true;
        Animator.speed = 1.0f;
        IsPlaying = true;
        if (forceShow == true)
        {
            Show();
        }
    }
    
    public void Hide()
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.Hide", this.GetScenePath());
        }
        if (renderers != null)
        {
            for (int i = 0; i < renderers.Length; ++i)
            {
                Renderer renderer = renderers[i];
                if (renderer != null)
                {
                    renderer.enabled = false;
                }
            }
        }
    }
    
    public void Show()
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.Show", this.GetScenePath());
        }
        // Loops over renderers with no null check on the array itself, so it relies on Awake
        // having filled it.
        for (int i = 0; i < renderers.Length; ++i)
        {
            Renderer renderer = renderers[i];
            if (renderer != null)
            {
                renderer.enabled = true;
            }
        }
    }
    
    /// <summary>
    /// Changes the Animator speed; when resetStateName is given, it adds a one-shot exit handler on
    /// that state that restores speed 1. If the speed is already equal, it returns before
    /// registering anything, so for example SetSpeed(0.5f, "Attack") at speed 0.5 leaves no reset
    /// pending.
    /// </summary>
    public void SetSpeed(float speed, string resetStateName = null)
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.SetSpeed speed={1} resetStateName={2}", this.GetScenePath(), speed, resetStateName);
        }
        if (Animator.speed == speed)
        {
            return;
        }
        Animator.speed = speed;
        if (resetStateName != null)
        {
            speedResetStateName = resetStateName;
            MonitorStateExit(speedResetStateName, OnSpeedResetStateExit, true);
        }
    }
    
    /// <summary>
    /// Calls SetSpeed without a reset state, so restoring speed never registers another handler.
    /// </summary>
    void OnSpeedResetStateExit()
    {
        SetSpeed(1.0f);
    }
    
    /// <summary>
    /// Starts playback first if stopped, or else only shows the renderers when forceShow is set,
    /// then sets the Animator trigger named by the enum value's ToString.
    /// </summary>
    public void Trigger(SpriteAnimationTrigger trigger, bool autoPlayIfStopped = true, bool forceShow = true)
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.Trigger trigger={1}", this.GetScenePath(), trigger);
        }
        if (autoPlayIfStopped == true && !IsPlaying)
        {
            Play(forceShow);
        }
        else if (forceShow == true)
        {
            Show();
        }
        Animator.SetTrigger(trigger.ToString());
        if (triggers == null)
        {
            triggers = new List<SpriteAnimationTrigger>();
        }
        if (!triggers.Contains(trigger))
        {
            triggers.Add(trigger);
        }
    }
    
    public void ResetTrigger(SpriteAnimationTrigger trigger)
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.ResetTrigger trigger={1}", this.GetScenePath(), trigger);
        }
        Animator.ResetTrigger(trigger.ToString());
    }
    
    /// <summary>
    /// Resets every trigger ever set through Trigger; the list is never cleared, so triggers that
    /// were already consumed are reset again.
    /// </summary>
    public void ResetAllTriggers()
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.ResetAllTriggers", this.GetScenePath());
        }
        if (triggers != null)
        {
            for (int i = 0; i < triggers.Count; ++i)
            {
                ResetTrigger(triggers[i]);
            }
        }
    }
    
    public void SetFloat(SpriteAnimationFloat name, float value)
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.SetFloat name={1} value={2}", this.GetScenePath(), name, value);
        }
        Animator.SetFloat(name.ToString(), value);
    }
    
    public void SetBool(SpriteAnimationBool name, bool value)
    {
        if (debug)
        {
            Diagnostics.Log("{0} > SpriteAnimationRuntime2.SetBool name={1} value={2}", this.GetScenePath(), name, value);
        }
        Animator.SetBool(name.ToString(), value);
    }
    
    /// <summary>
    /// The explicit cast throws InvalidCastException unless an override controller is active, so
    /// this is only usable after OverrideClipsFromPath or OverrideClip; it returns -1 when the slot
    /// has no clip.
    /// </summary>
    public float GetAnimLength(string animName)
    {
        AnimatorOverrideController animCtrl = (AnimatorOverrideController) Animator.runtimeAnimatorController;
        AnimationClip clip = animCtrl[animName];
        if (clip == null)
        {
            return -1;
        }
        return clip.length;
    }
    
    string GetMecanimInternalStateName(string stateName)
    {
        // We want to work with state full path names, i.e. "Base Layer.Idle"
        return "Base Layer." + stateName;
    }
    
    /// <summary>
    /// Mirrors the sprite by flipping the sign of the x scale while keeping its size, e.g. 2
    /// becomes 2 - 2*2 = -2 when facing Left and -2 becomes 2 for any other facing. Setting
    /// ignoreScale leaves the scale untouched.
    /// </summary>
    void LateUpdate()
    {
        if (!ignoreScale)
        {
            if (currentAnimDirection == SpriteAnimDir.Left)
            {
                if (tfm.localScale.x > 0)
                {
                    tfm.localScale -= 2 * Mathf.Abs(tfm.localScale.x) * Vector3.right;
                }
            }
            else
            {
                if (tfm.localScale.x < 0)
                {
                    tfm.localScale += 2 * Mathf.Abs(tfm.localScale.x) * Vector3.right;
                }
            }
        }
    }
    
    /// <summary>
    /// Runs the exit handlers for the current state, including one-shots, so work tied to leaving a
    /// state, such as stopping stored sounds, still happens when the object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        OnAnimStateExit(GetCurrentStateHash());
    }
}
