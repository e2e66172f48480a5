/*
 * Registers a mesh's world-space bounds as a black opaque sprite with the light manager and keeps
 * that sprite in step with the object's movement. Start waits for both services, then subscribes
 * to the light manager's update event and registers the sprite. Each update event moves the sprite
 * when its position or size has changed. OnDisable and OnEnable unregister and re-register it, and
 * changing Usage reruns both while a sprite exists.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class LightBlockerToLightManager : MonoBehaviour
{
    public enum UsageType
    {
        LightBlocker,
        DoorWall,
        Door
    }
        
    private ILightManagerService        lightManagerService;
    private IRunTimeSpritePackerService runTimeSpritePackerService;
    private MeshFilter                  meshFilter;
    /// <summary>
    /// -1 means no sprite is registered; OnDisable and OnEnable use this to decide whether to
    /// unregister or register.
    /// </summary>
    private int                         spriteIndex     = -1;
    private bool                        eventAdded;

    [SerializeField]
    private UsageType                   usage;
    public UsageType Usage
    {
        get { return usage; }
        set
        {
            if (this.usage != value)
            {
                usage = value;

                // Re-registers so that the new usage's dynamic flag takes effect; before the first
                // registration the value is only stored.
                if (spriteIndex >= 0)
                {
                    OnDisable();
                    OnEnable();
                }
            }
        }
    }

    private Vector3                     previousSpritePos;
    private Vector3                     previousRightTopCornerDirection;

    protected IEnumerator Start()
    {
        // SEE: HxPreferences
        if (GameManager.Preferences.GameGraphicSettings.HxLightTotallyDeactivated)
        {
            Object.DestroyImmediate(this);
            yield break;
        }
        
        // Polls once per frame until the service exists; OnEnable does nothing until this loop has
        // set the service.
        while (lightManagerService == null)
        {
            lightManagerService = Services.GetService<ILightManagerService>();
            if (lightManagerService == null)
            {
                yield return null;
            }
        }
        Diagnostics.Assert(lightManagerService != null);

        while (runTimeSpritePackerService== null)
        {
            runTimeSpritePackerService = Services.GetService<IRunTimeSpritePackerService>();
            if (runTimeSpritePackerService == null)
            {
                yield return null;
            }
        }

        meshFilter = transform.GetComponent<MeshFilter>();
        // A new delegate over the same method compares equal, so the later RemoveEvent calls with
        // fresh delegates remove this subscription.
        lightManagerService.AddEvent(new ILightManagerServiceOnUpdateEvent(OnUpdateEvent));
        eventAdded = true;

        AddAndUpdateSprite();

        yield return null;
    }

    protected void OnUpdateEvent(Camera camera, Vector3 minBBox, Vector3 maxBBox)
    {
        AddAndUpdateSprite();
    }

    protected void AddAndUpdateSprite()
    {
        #region Goal: var spritePos (Vector3) var spriteSize (Vector2)
        Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;

        Vector3 spritePos = localToWorldMatrix.MultiplyPoint(meshFilter.sharedMesh.bounds.center);
        // Full size of the mesh bounds (extents times two), turned by the object's rotation and
        // scale.
        Vector3 rightTopCornerDirection = localToWorldMatrix.MultiplyVector(meshFilter.sharedMesh.bounds.extents * 2.0f);
        #endregion

        #region Register Sprite if new, otherwise move it
        if (spriteIndex == -1)
        {
            Vector2 leftBottomCorner, rightTopCorner, center;
            runTimeSpritePackerService.GetBlackOpaqueSpriteInfo(out leftBottomCorner, out rightTopCorner, out center);
            bool dynamic = GetDynamic();
            // Doors register as dynamic and use (1, 1) as the sprite's top-right texture corner.
            if (dynamic)
                rightTopCorner = new Vector2(1.0f, 1.0f);
            this.spriteIndex = lightManagerService.RegisterSprite(spritePos, rightTopCornerDirection, leftBottomCorner, rightTopCorner, false, dynamic);
        }
        else if (previousSpritePos != spritePos || previousRightTopCornerDirection != rightTopCornerDirection)
        {
            lightManagerService.MoveSprite(spriteIndex, spritePos, rightTopCornerDirection);
        }
        this.previousSpritePos                  = spritePos;
        this.previousRightTopCornerDirection    = rightTopCornerDirection;
        #endregion
    }

    protected void OnDisable()
    {
        // Runs only after registration, so a disable before Start has finished changes nothing.
        if (lightManagerService != null && spriteIndex >= 0)
        {
            lightManagerService.UnregisterSprite(spriteIndex);

            if(eventAdded)
            {
                lightManagerService.RemoveEvent(new ILightManagerServiceOnUpdateEvent(OnUpdateEvent));
                eventAdded = false;
            }

            spriteIndex = -1;
        }
    }

    protected void OnEnable()
    {
        if (lightManagerService != null && spriteIndex < 0)
        {
            AddAndUpdateSprite();

            if (!eventAdded)
            {
                eventAdded = true;
                lightManagerService.AddEvent(new ILightManagerServiceOnUpdateEvent(OnUpdateEvent));
            }
        }
    }

    /// <summary>
    /// Frees the sprite and the subscription if they still exist, then drops the references so
    /// later calls find no service.
    /// </summary>
    protected void OnDestroy()
    {
        if (lightManagerService != null)
        {
            if (spriteIndex >= 0)
            {
                lightManagerService.UnregisterSprite(spriteIndex);
                this.spriteIndex = -1;
            }

            if(eventAdded)
            {
                lightManagerService.RemoveEvent(new ILightManagerServiceOnUpdateEvent(OnUpdateEvent));
                eventAdded = false;
            }
        }

        lightManagerService = null;
        meshFilter          = null;
    }

    /// <summary>
    /// Only Door counts as dynamic; an unhandled enum value asserts and is treated as static.
    /// </summary>
    private bool GetDynamic()
    {
        switch (usage)
        {
            case UsageType.LightBlocker:
                return false;
            case UsageType.DoorWall:
                return false;
            case UsageType.Door:
                return true;
        }
        Diagnostics.Assert(false);
        return false;
    }
}
