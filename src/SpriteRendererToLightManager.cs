/*
 * Registers this object's current sprite with the light manager service as a positioned, scaled
 * quad that refers to a region of the runtime sprite pack. Start removes the component if the
 * light feature is switched off in graphics settings. Otherwise it polls once per frame until both
 * services exist, then registers the sprite and subscribes OnUpdateEvent. Usage decides the
 * hotspot and whether the sprite is dynamic: static sprites keep their first placement, while
 * dynamic ones are moved and re-mapped on each light manager event. OnEnable, OnDisable and
 * OnDestroy keep registration and subscription paired through spriteIndex and eventRegistered.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;
using System.Collections;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteRendererToLightManager : MonoBehaviour
{
    /// <summary>
    /// Chosen in the inspector; GetHotSpotIn01 and GetDynamic map each value to an anchor and to
    /// static or dynamic handling.
    /// </summary>
    public enum Usage
    {
        Hero,
        Mob,
        Module,
        Props,
        Stele,
        Crystal,
        Artifact,
        NPC,
        AnimatedProps,
    }

    [SerializeField]
    Usage usage = Usage.Props;

    ILightManagerService lightManagerService = null;
    IRunTimeSpritePackerService runTimeSpritePackerService = null;

    SpriteRenderer spriteRenderer = null;
    SpriteAnimationRuntime2 spriteAnimationRuntime2 = null;

    /// <summary>
    /// Cached from usage; AddAndUpdateSprite asserts it still agrees with GetDynamic.
    /// </summary>
    bool dynamic = false;

    bool eventRegistered = false;

    /// <summary>
    /// -1 means no sprite is registered; otherwise it holds the index returned by RegisterSprite.
    /// </summary>
    int spriteIndex = -1;

    protected IEnumerator Start()
    {
        if (GameManager.Preferences.GameGraphicSettings.HxLightTotallyDeactivated)
        {
            // OnEnable runs before Start and may already have registered, so the OnDisable and
            // OnDestroy triggered by this removal undo that registration.
            DestroyImmediate(this);
            yield break;
        }

        dynamic = this.GetDynamic();
        this.spriteAnimationRuntime2 = this.transform.GetComponent<SpriteAnimationRuntime2>();
        this.spriteRenderer = this.GetComponent<SpriteRenderer>();

        // Wait here the hxlight service initialization
        while (this.lightManagerService == null)
        {
            this.lightManagerService = Services.GetService<ILightManagerService>();
            if (this.lightManagerService == null)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        Cyrotor.Diagnostics.Assert(this.lightManagerService != null);

        // Wait here the HxRuntimeSpritePack initialization
        while (this.runTimeSpritePackerService == null)
        {
            this.runTimeSpritePackerService = Services.GetService<IRunTimeSpritePackerService>();
            if (this.runTimeSpritePackerService == null)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // First time, for static, it will register for ever. For dynamic it will initialize.
        this.AddAndUpdateSprite(firstTime: true);

        // OnEnable may already have subscribed, and the flag prevents a second subscription.
        if (!this.eventRegistered)
        {
            this.lightManagerService.AddEvent(this.OnUpdateEvent);
            this.eventRegistered = true;
        }

        yield return null;
    }

    protected void OnUpdateEvent(Camera camera, Vector3 minBBox, Vector3 maxBBox)
    {
        this.AddAndUpdateSprite(firstTime: false);
    }

    protected void AddAndUpdateSprite(bool firstTime)
    {
        Cyrotor.Diagnostics.Assert(this.dynamic == this.GetDynamic());

        if (this.spriteRenderer != null && this.runTimeSpritePackerService != null)
        {
            Sprite sprite = this.spriteRenderer.sprite;
            // With no sprite, spriteIndex stays -1, so the next light manager event tries to
            // register again.
            if (sprite != null)
            {
                Vector2 uvOffset;
                Vector2 uvScale;
                Vector2 hotSpotInPixel;
                bool isMultipleSprites;
                // Passes the usage hotspot in 0–1 and receives the UV offset and scale, a pixel
                // hotspot and a multiple-sprites flag.
                this.runTimeSpritePackerService.UseSprite(sprite, this.spriteRenderer.sharedMaterial.shader, this.GetHotSpotIn01(), out uvOffset, out uvScale, out hotSpotInPixel, out isMultipleSprites);

                Vector3 leftVector = Vector3.zero;
                // With an animation runtime, facing Left gives +1 on x and any other direction
                // gives -1. Without one, the sign comes from the negated local scale, so a
                // mirrored object with scale.x = -1 gives +1.
                if (this.spriteAnimationRuntime2 != null)
                {
                    leftVector = new Vector3((this.spriteAnimationRuntime2.CurrentAnimDirection == SpriteAnimDir.Left) ? 1.0f : -1.0f, 0f, 0f);
                }
                else
                {
                    var s = this.transform.localScale;
                    leftVector = new Vector3(-s.x, 0f, 0f);
                }

                // The vertical axis uses 2 units per unit of hotspot y and UV scale y. For
                // example, a hotspot of (0.2, 0.5) facing right (x = -1) shifts the position by
                // (-0.2, 1.0, 0).
                Vector3 upVector = new Vector3(0f, 2.0f, 0f);

                Vector3 position = this.transform.position + (leftVector * hotSpotInPixel.x + upVector * hotSpotInPixel.y);
                Vector3 scale = leftVector * uvScale.x + upVector * uvScale.y;

                // The first successful call registers the sprite; after that, only dynamic sprites
                // are moved and updated.
                if (this.spriteIndex == -1)
                {
                    this.spriteIndex = this.lightManagerService.RegisterSprite(position, scale, uvOffset, uvScale, isMultipleSprites, this.dynamic);
                }
                else if (this.dynamic)
                {
                    this.lightManagerService.MoveSprite(this.spriteIndex, position, scale);
                    this.lightManagerService.UpdateSprite(this.spriteIndex, uvOffset, uvScale, isMultipleSprites);
                }
            }
        }
    }

    protected void OnDisable()
    {
        // Both steps depend on a registered index. A subscription made while no sprite was
        // registered is left in place here and is removed by OnDestroy.
        if (this.lightManagerService != null && this.spriteIndex >= 0)
        {
            this.lightManagerService.UnregisterSprite(this.spriteIndex);
            this.spriteIndex = -1;

            if (this.eventRegistered)
            {
                this.lightManagerService.RemoveEvent(this.OnUpdateEvent);
                this.eventRegistered = false;
            }
        }
    }

    protected void OnEnable()
    {
        // On first enable this runs before Start and does not wait; if a service is not ready yet,
        // the polling loops in Start fill it in later.
        if (this.lightManagerService == null)
        {
            this.lightManagerService = Services.GetService<ILightManagerService>();
        }

        if (this.runTimeSpritePackerService == null)
        {
            this.runTimeSpritePackerService = Services.GetService<IRunTimeSpritePackerService>();
        }

        if (this.spriteRenderer == null)
        {
            this.dynamic = this.GetDynamic();
            this.spriteAnimationRuntime2 = this.transform.GetComponent<SpriteAnimationRuntime2>();
            this.spriteRenderer = this.GetComponent<SpriteRenderer>();
        }

        // After OnDisable has reset spriteIndex to -1, re-enabling registers the sprite and
        // subscribes again.
        if (this.lightManagerService != null && this.spriteIndex < 0)
        {
            this.AddAndUpdateSprite(firstTime: true);

            if (!this.eventRegistered)
            {
                this.lightManagerService.AddEvent(this.OnUpdateEvent);
                this.eventRegistered = true;
            }
        }
    }

    protected void OnDestroy()
    {
        if (this.lightManagerService != null)
        {
            if (this.spriteIndex >= 0)
            {
                this.lightManagerService.UnregisterSprite(this.spriteIndex);
                this.spriteIndex = -1;
            }
            if (this.eventRegistered)
            {
                this.lightManagerService.RemoveEvent(this.OnUpdateEvent);
                this.eventRegistered = false;
            }
        }

        // Cleared so that a later OnEnable fetches the service again.
        this.lightManagerService = null;
        this.spriteRenderer = null;
    }

    private Vector2 GetHotSpotIn01()
    {
        // Props, AnimatedProps and unexpected values are anchored at the centre; all other usages
        // are anchored at bottom-centre.
        switch (this.usage)
        {
            case Usage.Hero:
                return new Vector2(0.5f, 0.0f);
            case Usage.Mob:
                return new Vector2(0.5f, 0.0f);
            case Usage.Module:
                return new Vector2(0.5f, 0.0f);
            case Usage.Props:
                return new Vector2(0.5f, 0.5f);
            case Usage.NPC:
                return new Vector2(0.5f, 0.0f);
            case Usage.Stele:
                return new Vector2(0.5f, 0.0f);
            case Usage.Crystal:
                return new Vector2(0.5f, 0.0f);
            case Usage.Artifact:
                return new Vector2(0.5f, 0.0f);
            case Usage.AnimatedProps:
                return new Vector2(0.5f, 0.5f);
            default:
                Cyrotor.Diagnostics.Assert(false);
                return new Vector2(0.5f, 0.5f);
        }
    }

    private bool GetDynamic()
    {
        // Hero, Mob, NPC, Stele, Crystal and AnimatedProps are dynamic; Module, Props and Artifact
        // are static.
        switch (this.usage)
        {
            case Usage.Hero:
                return true;
            case Usage.Mob:
                return true;
            case Usage.Module:
                return false;
            case Usage.Props:
                return false;
            case Usage.NPC:
                return true;
            case Usage.Stele:
                return true;
            case Usage.Crystal:
                return true;
            case Usage.Artifact:
                return false;
            case Usage.AnimatedProps:
                return true;
            default:
                Cyrotor.Diagnostics.Assert(false);
                return false;
        }
    }
}
