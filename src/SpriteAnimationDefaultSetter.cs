/*
 * On Awake, wraps controller in a new AnimatorOverrideController, replaces its clip named
 * "Default" with animClip, and installs the result on this object's Animator. SetDefaultAnimation
 * can be called again to rebuild it.
 */
using UnityEngine;

public class SpriteAnimationDefaultSetter : MonoBehaviour
{
    [SerializeField]
    private RuntimeAnimatorController controller;

    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAsAttribute("animation")]
    private AnimationClip animClip;

    private void Awake()
    {
        SetDefaultAnimation();
    }

    public void SetDefaultAnimation()
    {
        Animator animator = GetComponent<Animator>();

        AnimatorOverrideController overrideAac = new AnimatorOverrideController();
        overrideAac.runtimeAnimatorController = controller;
        overrideAac["Default"] = animClip;
        animator.runtimeAnimatorController = overrideAac;
    }

    private void AnimEnd()
    {
        // Nothing here, only to stop unwanted warnings from Unity.
    }

    

}
