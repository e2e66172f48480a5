/*
 * Plays a scripted ending sequence on one sprite entity. Awake caches the animation and light
 * components, so BindAndShow must come after it. BindAndShow starts playback and arms Update,
 * which steps through the data entries one by one. Each entry sets the animation state for its
 * duration and moves the transform, and once the last entry ends the OnAnimSequenceOver hook runs
 * once.
 */
using UnityEngine;

public class EndingEntity : MonoBehaviour
{
    public SpriteAnimationRuntime2 SpriteAnimation { get; private set; }

    public string EntityName { get; private set; }

    [SerializeField]
    protected EndingEntityAnimData[] animDatas;

    [SerializeField]
    protected string forcedEntityName;

    protected SpriteRendererToLightManager spriteRendererToLightManager;
    protected bool doUpdate = false;
    protected int currentAnimIndex = 0;
    protected float currentTimer = 0f;

    void Awake()
    {
        SpriteAnimation = GetComponent<SpriteAnimationRuntime2>();
        this.spriteRendererToLightManager = GetComponent<SpriteRendererToLightManager>();
    }

    public virtual void BindAndShow(string entityName)
    {
        EntityName = entityName;

        SpriteAnimation.Play();

        if (this.spriteRendererToLightManager != null)
        {
            this.spriteRendererToLightManager.enabled = true;
        }

        doUpdate = true;
        // An index of -1 with a zero timer makes the first Update apply entry 0 at once. With an
        // empty array, -1 < -1 is false, so the sequence ends on the first frame.
        currentAnimIndex = -1;
        currentTimer = 0f;
    }

    void Update()
    {
        if (doUpdate)
        {
            currentTimer -= Time.deltaTime;
            if (currentTimer <= 0f)
            {
                if (currentAnimIndex < animDatas.Length - 1)
                {
                    currentAnimIndex++;

                    var animData = this.animDatas[currentAnimIndex];
                    SpriteAnimation.SetBool(SpriteAnimationBool.IsMoving, animData.IsMoving);
                    SpriteAnimation.SetAnimDirection(animData.AnimDirection);
                    SpriteAnimation.SetSpeed(animData.AnimSpeed);

                    currentTimer = animData.Duration;
                }
                else
                {
                    doUpdate = false;
                    OnAnimSequenceOver();
                    return;
                }
            }

            // Movement is a velocity per second applied every frame, including the frame that
            // switches entries; for example, (2,0,0) held for 1.5 seconds moves the entity 3 units
            // along X.
            this.transform.position += this.animDatas[currentAnimIndex].Movement * Time.deltaTime;
        }
    }

    protected virtual void OnAnimSequenceOver()
    {
    }

}
