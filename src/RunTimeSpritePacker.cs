/*
 * Caches sprites at run time in one render-texture atlas that is cut into a grid of equal cells
 * and published as a global shader texture. Callers ask UseSprite for a sprite each frame and get
 * its atlas coordinates and size back. A sprite that is not yet cached is copied into a free cell
 * by RenderSlot, or into the least recently used cell when none is free. Free and used cells are
 * kept in two doubly linked lists threaded through the slot array by index, and Update advances a
 * frame counter that stamps each use. Awake must build the atlas before BindServices registers the
 * service; the cells are redrawn after a device loss and reset when the game stops.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;


/// <summary>
/// Cell 0 is never filled and stands for a transparent result. Cell 1 holds the opaque block drawn
/// by ClearAtlas. Only cells from index 2 on are handed out to sprites.
/// </summary>
public class RunTimeSpritePacker : Manager, IRunTimeSpritePackerService
{
    /// <summary>
    /// One grid cell of the atlas. It holds its fixed pixel rectangle, the sprite cached in it with
    /// the values RenderSlot computed, and its links in the free or used list.
    /// </summary>
    public class Slot
    {
        public Slot(int index, int startX, int startY, int width, int height)
        {
            Index       = index;
            StartX      = startX;
            StartY      = startY;
            Width       = width;
            Height      = height;

            Sprite = null;
            HotSpotIn01 = Vector2.zero;
        }

        /// <summary>
        /// StartX, StartY, Width and Height are set once by the constructor from the cell's grid
        /// position and never change.
        /// </summary>
        public int       StartX              { get; private set; }
        public int       StartY              { get; private set; }
        public int       Width               { get; private set; }
        public int       Height              { get; private set; }
        /// <summary>
        /// Normalized hot spot of the sprite. RenderSlot uses it to compute
        /// CenterPosRelativeToHotSpot.
        /// </summary>
        public Vector2   HotSpotIn01         { get; private set; }
        /// <summary>
        /// Atlas coordinate of the cell's top-left corner in the 0..1 range. Cell 0 is never
        /// rendered, so its values here and below stay at zero.
        /// </summary>
        public Vector2   TexCoordIn01        { get; set; }
        public Vector2   SizeInPixels        { get; set; }
        public Vector2   SizeInWorld         { get; set; }
        /// <summary>
        /// Offset from the sprite's hot spot to the centre of its trimmed pixel rectangle, in
        /// pixels.
        /// </summary>
        public Vector2   CenterPosRelativeToHotSpot { get; set; }

        public Sprite    Sprite              { get; private set; }
        public Shader    Shader              { get; private set; }
        /// <summary>
        /// A cell counts as empty exactly when it holds no sprite. CheckConsistency relies on this
        /// flag to tell free-list members from used-list members.
        /// </summary>
        public bool      Empty               { get { return Sprite == null; } }

        public int       Index               { get; private set; }
        /// <summary>
        /// Value of the packer's frame counter at the most recent use. Eviction compares it with
        /// the current counter to detect overflow within a single frame.
        /// </summary>
        public int       LastUsageIndex      { get { return this.lastUsageIndex; } }


        public void Use(int usageIndex)
        {
            this.lastUsageIndex = usageIndex;
        }

        /// <summary>
        /// Stores only the data. The caller must run RenderSlot afterwards to fill the atlas pixels
        /// and the derived coordinates.
        /// </summary>
        public void SetSprite(Sprite sprite, Shader shader, Vector2 hotSpotIn01)
        {
            Sprite          = sprite;
            Shader          = shader;
            HotSpotIn01     = hotSpotIn01;
        }

        /// <summary>
        /// Drops the sprite and shader, so the cell becomes Empty. The links, the hot spot and the
        /// computed coordinates are left as they are.
        /// </summary>
        public void Forget()
        {
            Sprite      = null;
            Shader      = null;
        }

        /// <summary>
        /// Unlinks the cell and clears its usage stamp without touching the sprite.
        /// CreateOrResetSlots calls Forget before this.
        /// </summary>
        public void Reset()
        {
            this.NextSlotIndex      = -1;
            this.PreviousSlotIndex  = -1;
            this.lastUsageIndex     = 0;
        }


        /// <summary>
        /// Frame counter value written by Use.
        /// </summary>
        private int lastUsageIndex;

        // Double linked list structure
        public int  NextSlotIndex = -1;
        /// <summary>
        /// The links hold slot indices, with -1 meaning none. A cell sits either in the free list
        /// or in the used list, never in both.
        /// </summary>
        public int  PreviousSlotIndex = -1;
    }

    /// <summary>
    /// When set, each eviction, each render and each oversize sprite is logged.
    /// </summary>
    [SerializeField]
    public bool Verbose;

    [SerializeField]
    public bool DoCheckConsistency;
    
    [SerializeField]
    private int  slotW = 64;
    
    [SerializeField]
    private int  slotH = 64;
    
    /// <summary>
    /// Side length of the square atlas in pixels. Divided by slotW and slotH it gives the grid,
    /// e.g. 1024/64 = 16 cells per row and 256 cells in all.
    /// </summary>
    [SerializeField]
    private int  atlasSize = 1024;
    /// <summary>
    /// Awake binds the atlas to shaders under this global texture name.
    /// </summary>
    [SerializeField]
    private string  atlasGlobalTextureName = "_OccluderTex";  // must be the same name as in unity's rendererUnityShaders/Internal-Occluder.cginc

    [SerializeField]
    private Material copyAtlasMaterial;

    [SerializeField]
    private Material clearAtlasMaterial;
    /// <summary>
    /// Parallel to overrideCopyAtlasMaterials by index. A shader whose material entry is null makes
    /// its sprites resolve to the transparent cell 0 without being drawn.
    /// </summary>
    [SerializeField]
    private Shader[] overrideCopyAtlasShaders;
    [SerializeField]
    private Material[] overrideCopyAtlasMaterials;
    /// <summary>
    /// Built in Awake only when at least one override array is assigned. It stays null otherwise.
    /// </summary>
    private Dictionary<Shader, Material> overrideCopyAtlasShaderToMaterial;

    private RenderTexture   atlas;

    /// <summary>
    /// These 1x1 textures are stretched over a target rectangle to clear it to transparent, or to
    /// fill cell 1 with an opaque colour.
    /// </summary>
    private Texture2D       blackTransparentTexture;
    private Texture2D       blackOpaqueTexture;

    private Slot[]                          slots;
    /// <summary>
    /// A value of 0 means the sprite resolved to the transparent cell. A value of -1 means its cell
    /// was evicted, and UseSprite then allocates a new one.
    /// </summary>
    private Dictionary<Sprite, int>         spriteToSlotIndex;       // value -1 = slot deallocated
    /// <summary>
    /// Head of the free list. It starts at 2 after a reset and is -1 when every usable cell is
    /// taken.
    /// </summary>
    private int                             firstFreeSlot           = -1;
    /// <summary>
    /// Head of the used list, the most recently used cell. UseSprite moves each hit here.
    /// </summary>
    private int                             firstNotFreeSlot        = -1; // last used slots
    /// <summary>
    /// Tail of the used list, the least recently used cell. It is the next one evicted when the
    /// free list is empty.
    /// </summary>
    private int                             lastNotFreeSlot         = -1; // first oldly used slots
    /// <summary>
    /// Incremented once per Update, so every use within the same frame gets the same stamp.
    /// </summary>
    private int                             usageIndex              = 0;

    private bool                            loaded;

    /// <summary>
    /// Number of cells in the used list. CheckConsistency compares it with a count of non-empty
    /// cells.
    /// </summary>
    private int allocatedSlotCount = 0;
    
    private IVideoStateService  videoStateService;

    private IGameEventService gameEventManager;


#region Public method
    public RunTimeSpritePacker()
    {
    }
    
    public RenderTexture Atlas
    {
        get { return this.atlas; }
    }

    public bool Loaded 
    {
        get { return this.loaded; }
    }

    /// <summary>
    /// Registers the packer only when lights are enabled, after the game event service is bound.
    /// The assert requires Awake to have finished building the atlas.
    /// </summary>
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        base.SetLastError(0, "Waiting for service dependencies...");

        // ugh wrong place ! not clean at all ! But rest of problem is in CameraForHxLight.OnWillRenderObject and ExtensionMethods.DrawOnLayer
        if (!GameManager.Preferences.GameGraphicSettings.HxLightTotallyDeactivated)
        {
            yield return base.BindService<IGameEventService>(delegate(IGameEventService service)
            {
                this.gameEventManager = service;
            });

            // The subscription lets the slot cache be reset whenever a game stops.
            this.gameEventManager.OnGameStopped += OnGameStopped;

            Diagnostics.Assert(this.loaded);
            Services.AddService<IRunTimeSpritePackerService>(this);
        }
        
        
    }

    protected override void Awake()
    {
        base.Awake();

#region Early out if light are disabled  
        // With lights deactivated, nothing is allocated and loaded stays false. Start then
        // destroys the component.
        if (GameManager.Preferences.GameGraphicSettings.HxLightTotallyDeactivated)
        {
            return;
        }
#endregion

        this.spriteToSlotIndex = new Dictionary<Sprite, int>();
        CreateOrResetSlots();
			 	
        // The 32-bit colour format keeps the alpha channel. No mipmaps, clamp wrap and point
        // filtering keep neighbouring cells from bleeding into each other when sampled.
        this.atlas = new RenderTexture(this.atlasSize, this.atlasSize, 0, RenderTextureFormat.ARGB32);
        this.atlas.name = "RunTimeSpritePacker.RenderTexture";
        this.atlas.antiAliasing = 1;
        this.atlas.useMipMap = false;
        this.atlas.wrapMode = TextureWrapMode.Clamp;
        this.atlas.filterMode = FilterMode.Point;
        bool created = this.atlas.Create();
        // Shaders find the atlas by this global name, not through a material property.
        Shader.SetGlobalTexture(atlasGlobalTextureName, this.atlas);
        Diagnostics.Assert(created);

        // Both textures are filled pixel by pixel and then uploaded with Apply. They must exist
        // before ClearAtlas draws with them.
        this.blackTransparentTexture    = new Texture2D(1, 1, TextureFormat.RGBA32, true);
        this.blackOpaqueTexture         = new Texture2D(1, 1, TextureFormat.RGBA32, true);
        Color transparentColor          = new Color(0, 0, 0, 0);
        // Only the alpha of 1 matters for the opaque cell. The transparent texture uses alpha 0.
        Color opaqueColor               = new Color(1, 0, 0, 1);
        for (int y = 0; y < this.blackTransparentTexture.height; ++y)
        {
            for (int x = 0; x < this.blackTransparentTexture.width; ++x)
            {
                this.blackTransparentTexture.SetPixel(x, y, transparentColor);
                this.blackOpaqueTexture.SetPixel(x, y, opaqueColor);
            }
        }
        this.blackTransparentTexture.Apply();
        this.blackOpaqueTexture.Apply();


        // Fills the whole atlas with transparency, then draws the opaque block into cell 1.
        ClearAtlas();

        // Assigning either array alone trips the asserts that follow.
        if (this.overrideCopyAtlasShaders != null || this.overrideCopyAtlasMaterials != null)
        {
            Diagnostics.Assert(this.overrideCopyAtlasShaders != null);
            Diagnostics.Assert(this.overrideCopyAtlasMaterials != null);
            Diagnostics.Assert(this.overrideCopyAtlasShaders.Length == this.overrideCopyAtlasMaterials.Length);

            this.overrideCopyAtlasShaderToMaterial = new Dictionary<Shader, Material>();

            for (int i = 0; i < this.overrideCopyAtlasMaterials.Length; ++i)
            {
                // A null shader entry is logged and skipped. Its material is then never used.
                if (this.overrideCopyAtlasShaders[i] != null)
                {
                    this.overrideCopyAtlasShaderToMaterial.Add(this.overrideCopyAtlasShaders[i], this.overrideCopyAtlasMaterials[i]);
                }
                else
                {
                    Diagnostics.LogError("In object {0} property overrideCopyAtlasShaders[{1}] should be different than null.", base.name, i);
                }
            }

        }
        
        // The consistency check runs only when DoCheckConsistency is set.
        Diagnostics.Assert(!DoCheckConsistency || CheckConsistency());

        this.loaded = true;
    }

    protected override IEnumerator Start()
    {
        yield return base.Start();

        // ugh wrong place ! not clean at all ! But rest of problem is in CameraForHxLight.OnWillRenderObject and ExtensionMethods.DrawOnLayer
        if (GameManager.Preferences.GameGraphicSettings.HxLightTotallyDeactivated)
        {
            // Removes the component itself when lights are deactivated, so no frame work happens.
            DestroyImmediate(this);
            yield break;
        }


        // Get reference on the videoStateService
        while (this.videoStateService == null)
        {
            // Polls once per frame, at end of frame, until the video state service has been
            // registered by some other component.
            this.videoStateService = Services.GetService<IVideoStateService>();
            if(this.videoStateService == null)
                yield return new WaitForEndOfFrame();
        }
        // RenderTexture contents can be lost with the graphics device, so every cached cell is
        // redrawn once the device is back.
        this.videoStateService.OnDeviceNoLongerLost += this.VideoStateServiceOnDeviceNoLongerLost;
    }
    
    public void OnDestroy()
    {
        // The atlas is non-null only when Awake ran past the early out, so on that path all three
        // textures exist.
        if (this.atlas != null)
        {
            DestroyImmediate(this.atlas, true);
            DestroyImmediate(this.blackTransparentTexture, true);
            DestroyImmediate(this.blackOpaqueTexture, true);
            this.atlas = null;
            this.blackTransparentTexture    = null;
            this.blackOpaqueTexture         = null;
        }
    }
    
    /// <summary>
    /// Advances the frame stamp that UseSprite writes into cells. It drives least-recently-used
    /// ordering and the overflow check.
    /// </summary>
    public void Update()
    {
        this.usageIndex++;
    }

    /// <summary>
    /// With an atlas of 1024 and cells of 64, texCoord comes out as (0.0625, 0), the top-left of
    /// cell 1.
    /// </summary>
    public void GetBlackOpaqueSpriteInfo(out Vector2 texCoord, out Vector2 sizeInPixels, out Vector2 centerPosRelativeToHotSpot)
    {
        // slot 1 holds the opaque black texture (see ClearAtlas); a zero size marks the blocker as an occluder
        texCoord                = new Vector2((float)this.slotW / this.atlasSize, 0f);
        sizeInPixels            = Vector2.zero;
        centerPosRelativeToHotSpot = Vector2.zero;
    }

    /// <summary>
    /// Returns the cell index, or 0 for a transparent result. The out values carry the atlas
    /// coordinate, the drawn pixel size and the centre offset. Order of cases: a cached hit, then a
    /// shader mapped to a null override material, then eviction if no cell is free, then allocation
    /// and rendering. The final branch returns 0 and logs an error.
    /// </summary>
    public int UseSprite(Sprite sprite, Shader shader, Vector2 hotSpotIn01, out Vector2 texCoord, out Vector2 sizeInPixels, out Vector2 centerPosRelativeToHotSpot, out bool transparent)
    {
        Diagnostics.Assert(DoCheckConsistency ? CheckConsistency() : true);

        int slotIndex = -1;
        // An entry of -1 is found but fails the index check, so an evicted sprite falls through
        // and gets a new cell.
        bool found = this.spriteToSlotIndex.TryGetValue(sprite, out slotIndex);
#region Sprite found
        if (found && slotIndex >= 0) // allocated slot found
        {
            Slot slot                       = this.slots[slotIndex];
            slot.Use(this.usageIndex);

            texCoord                = slot.TexCoordIn01;
            sizeInPixels            = slot.SizeInPixels;
            centerPosRelativeToHotSpot = slot.CenterPosRelativeToHotSpot;
            // Only cell 0 is reported as transparent. Cells 0 and 1 are never linked into any
            // list.
            transparent             = slotIndex < 1;

            if (!transparent)
            {
                Diagnostics.Assert(this.firstNotFreeSlot != -1);

                // already used slot, maybe move it to firstnotfreelist
                if (this.firstNotFreeSlot != slotIndex)
                {
                    // Unlinks the cell from its current place, moving the tail back first if the
                    // cell was the tail. It is then pushed in front of the head, so the list stays
                    // ordered from most to least recently used.
                    if (this.lastNotFreeSlot == slotIndex)
                    {
                        this.lastNotFreeSlot = this.slots[slotIndex].PreviousSlotIndex;
                    }

                    if (this.slots[slotIndex].NextSlotIndex != -1)
                    {
                        this.slots[this.slots[slotIndex].NextSlotIndex].PreviousSlotIndex = this.slots[slotIndex].PreviousSlotIndex;
                    }

                    if (this.slots[slotIndex].PreviousSlotIndex != -1)
                    {
                        this.slots[this.slots[slotIndex].PreviousSlotIndex].NextSlotIndex = this.slots[slotIndex].NextSlotIndex;
                    }

                    this.slots[this.firstNotFreeSlot].PreviousSlotIndex = slotIndex;
                    this.slots[slotIndex].NextSlotIndex = this.firstNotFreeSlot;
                    this.slots[slotIndex].PreviousSlotIndex = -1;
                    this.firstNotFreeSlot = slotIndex;

                }
            }

            Diagnostics.Assert(DoCheckConsistency ? CheckConsistency() : true);

            return slotIndex;
        }
#endregion


#region Sprite not found in already rendered ones
        Material overrideMat = null;
        // Override shaders are looked up before allocation, so sprites whose override material is
        // null never use up a cell.
        bool overrideRenderingIsOn = this.overrideCopyAtlasShaderToMaterial.TryGetValue(shader, out overrideMat);

        if (overrideRenderingIsOn && overrideMat == null)
        {
            // Stores 0 so the next call takes the cached-hit path and returns the transparent
            // result without this lookup.
            this.spriteToSlotIndex[sprite] = 0; // mark the sprite as already rendered to be faster if method is called next time
            texCoord                = this.slots[0].TexCoordIn01;
            sizeInPixels            = this.slots[0].SizeInPixels;
            centerPosRelativeToHotSpot = this.slots[0].CenterPosRelativeToHotSpot;
            transparent             = true;
            return 0;
        }
#endregion


#region Give free slot if needed
        // If no slot in the free slot list, deallocate oldest used slot which give a free one
        if (this.firstFreeSlot == -1)
        {
            // With no free cell, the used list must hold cells from index 2 on, so its tail is
            // positive.
            Diagnostics.Assert(this.lastNotFreeSlot > 0);

            if (this.Verbose)
            {
                Diagnostics.Log("Deallocating slot {0}", this.lastNotFreeSlot);
            }

            // Evicts the tail. Its sprite maps to -1 and the cell is cleared, then moved to the
            // front of the free list. The tail steps back to the previous cell.
            slotIndex = this.lastNotFreeSlot;
            this.spriteToSlotIndex[this.slots[slotIndex].Sprite] = -1;
            this.slots[slotIndex].Forget();
            this.lastNotFreeSlot                                = this.slots[this.lastNotFreeSlot].PreviousSlotIndex;
            this.slots[this.lastNotFreeSlot].NextSlotIndex      = -1;
            this.slots[slotIndex].NextSlotIndex                 = -1;
            this.slots[slotIndex].PreviousSlotIndex             = -1;
            this.firstFreeSlot                                  = slotIndex;
            this.allocatedSlotCount--;

            // If the evicted cell was already used in this same frame, a sprite drawn this frame
            // will now point at overwritten pixels. The error reports that more distinct sprites
            // were requested in one frame than there are cells.
            if (this.slots[slotIndex].LastUsageIndex == this.usageIndex)
            {
                Diagnostics.LogError("Atlas too small, there is more differents sprites used this turn than there is sprite slots.");
            }
        }
#endregion


#region Use first free slot
        slotIndex = this.firstFreeSlot;
        // Free indices are 2 or more, or -1 when the free list is empty. The check for a positive
        // index separates those two cases.
        if (slotIndex > 0)
        {
            Slot slot = this.slots[slotIndex];
            Diagnostics.Assert(this.slots[slotIndex].Empty);
            // set the slot to use
            this.slots[slotIndex].SetSprite(sprite, shader, hotSpotIn01);
            Diagnostics.Assert(this.slots[slotIndex].HotSpotIn01 == hotSpotIn01);
            this.spriteToSlotIndex[sprite] = slotIndex;
            this.slots[slotIndex].Use(this.usageIndex);
            // Rendering fills TexCoordIn01, SizeInPixels and CenterPosRelativeToHotSpot, so the
            // out values are read only after this call.
            RenderSlot(this.slots[slotIndex]);
            
            texCoord            = slot.TexCoordIn01;
            sizeInPixels        = slot.SizeInPixels;
            centerPosRelativeToHotSpot = slot.CenterPosRelativeToHotSpot;
            transparent         = false;


            // move slot in the first not free list
            this.firstFreeSlot = this.slots[slotIndex].NextSlotIndex;
            Diagnostics.Assert(this.slots[slotIndex].PreviousSlotIndex == -1);
            this.firstFreeSlot = this.slots[slotIndex].NextSlotIndex;
            if (this.firstFreeSlot > 0)
            {
                this.slots[this.firstFreeSlot].PreviousSlotIndex = -1;
            }
            this.slots[slotIndex].NextSlotIndex = this.firstNotFreeSlot;
            if (this.firstNotFreeSlot > 0)
            {
                this.slots[this.firstNotFreeSlot].PreviousSlotIndex = slotIndex;
            }
            this.firstNotFreeSlot = slotIndex;
            // An empty used list gets this cell as both head and tail.
            if (this.lastNotFreeSlot == -1)
            {
                Diagnostics.Assert(this.allocatedSlotCount == 0);
                this.lastNotFreeSlot = slotIndex;
            }
            ++this.allocatedSlotCount;

            Diagnostics.Assert(DoCheckConsistency ? CheckConsistency() : true);

            return slotIndex;
        }
#endregion


#region Early out : no slot
        // Reached only when no free cell exists even after eviction, i.e. the grid has no cells
        // from index 2 on.
        Diagnostics.LogError("No more place in RunTimeSpritePacker Atlas");
        texCoord                = Vector2.zero;
        sizeInPixels            = Vector2.zero;
        centerPosRelativeToHotSpot = Vector2.zero;
        transparent             = true;
        return 0;
#endregion
    }

    /// <summary>
    /// Clears the atlas and redraws every non-empty cell from its stored sprite. The lists and the
    /// sprite map stay as they are.
    /// </summary>
    public void ReRenderAllSlot()
    {
        ClearAtlas();

        for (int i = 0; i < this.slots.Length; ++i)
        {
            if (!this.slots[i].Empty)
            {
                RenderSlot(this.slots[i]);
            }
        }
    }
#endregion


#region Atlas
    private void ClearAtlas()
    {
        // The active render target is saved here and restored at the end, so drawing into the
        // atlas leaves the caller's target unchanged.
        RenderTexture oldRT = RenderTexture.active;

        Graphics.SetRenderTarget(this.atlas);

        GL.PushMatrix();
        // Sets up a pixel space the size of the atlas with y = 0 at the top edge. Cell StartX and
        // StartY then map directly to drawn rectangles.
        GL.LoadPixelMatrix(0, this.atlasSize, this.atlasSize, 0);

        // Draw transparent texture on all atlas
        Rect drawnRectPos = new Rect(0, 0, this.atlasSize, this.atlasSize);
        // Clears the whole atlas with the clear material.
        Graphics.DrawTexture(drawnRectPos, (Texture)this.blackTransparentTexture, new Rect(0, 0, 1, 1), 0, 0, 0, 0, this.clearAtlasMaterial);

        // Draw opaque black texture on next slot atlas slot 
        drawnRectPos = new Rect(this.slotW, 0, this.slotW, this.slotH);
        // Draws the opaque block into cell 1, which GetBlackOpaqueSpriteInfo points at.
        Graphics.DrawTexture(drawnRectPos, (Texture)this.blackOpaqueTexture, new Rect(0, 0, 1, 1), 0, 0, 0, 0, this.copyAtlasMaterial);

        GL.PopMatrix();

        Graphics.SetRenderTarget(oldRT);
    }

    /// <summary>
    /// Copies a cell's sprite into its atlas rectangle and computes the coordinates that UseSprite
    /// hands out. The cell must hold a sprite and a shader.
    /// </summary>
    private void RenderSlot(Slot slot)
    {
        Diagnostics.Assert(!slot.Empty);
        Diagnostics.Assert(slot.Shader != null);

        Sprite spriteInstance = slot.Sprite;
        
        if (this.Verbose)
        {
            Debug.Log(string.Format("RunTimeSpritePacker.RenderSlot {0} {1}", spriteInstance.textureRect, spriteInstance.texture.name));
        }

        Texture2D spriteTexture         = spriteInstance.texture;

        // Round values to have pixel perfect copy
        Rect spriteRect       = spriteInstance.textureRect;
        // Rounding the sprite's rectangle inside its source texture to whole pixels gives a
        // pixel-perfect copy under point filtering.
        spriteRect.xMin     = (float)Math.Round(spriteRect.xMin);
        spriteRect.xMax     = (float)Math.Round(spriteRect.xMax);
        spriteRect.yMin     = (float)Math.Round(spriteRect.yMin);
        spriteRect.yMax     = (float)Math.Round(spriteRect.yMax);        

        // Untrimmed sprite rectangle. Only its width and height are used, to place the hot spot.
        Rect spritePosInWorldRect         = spriteInstance.rect;



        if (this.Verbose)
        {
            // Sprites larger than a cell are clipped to its size. They are reported only when
            // Verbose is set.
            if (spriteRect.width > slot.Width || spriteRect.height > slot.Height)
            {
                Diagnostics.LogWarning("(spriteRect.width({0}) > slot.Width({1})) || (spriteRect.height({2}) > slot.Height({3})).", spriteRect.width, slot.Width, spriteRect.height, slot.Height);
            }
        }

        // Drawn size is clipped to the cell. A 40x30 sprite in a 64x64 cell fills only its
        // top-left 40x30.
        Rect drawnRectPos                 = new Rect(slot.StartX, slot.StartY, Math.Min(slot.Width, spriteRect.width) , Math.Min(slot.Height, spriteRect.height));
        float s_atlasCoordsFactor = 1.0f / this.atlasSize;
        // Source rectangle normalized by the texture size. For a 256-pixel-wide texture, xMin = 64
        // becomes 0.25.
        Rect drawnTexCoords               = new Rect(spriteRect.xMin / spriteTexture.width, spriteRect.yMin / spriteTexture.height, spriteRect.width / spriteTexture.width, spriteRect.height / spriteTexture.height);

        RenderTexture oldRT = RenderTexture.active;

        Graphics.SetRenderTarget(this.atlas);

        GL.PushMatrix();
        GL.LoadPixelMatrix(0, this.atlasSize, this.atlasSize, 0);

        // The whole cell is cleared first, so leftovers from a larger evicted sprite do not show
        // around a smaller one.
        Graphics.DrawTexture(new Rect(slot.StartX, slot.StartY, slot.Width, slot.Height), (Texture)blackTransparentTexture, new Rect(0, 0, 1, 1), 0, 0, 0, 0, this.clearAtlasMaterial); // clear


        // Retreive the corresponding material for the shader
        Material mat = null;
        // An override material for the cell's shader takes priority. Without one, the default copy
        // material is used.
        if (this.overrideCopyAtlasShaderToMaterial != null)
        {
            Material outMat = null;
            if (this.overrideCopyAtlasShaderToMaterial.TryGetValue(slot.Shader, out outMat))
            {
                mat = outMat;
            }
        }

        if (mat == null)
        {
            if (this.Verbose)
            {
                Diagnostics.LogWarning("RunTimeSpritePacker : No override for shader {0}", slot.Shader.name);
            }

            // use default copy texture
            mat = this.copyAtlasMaterial;
        }

        Diagnostics.Assert(mat != null); // copy alpha channel only material for occluder shader not found, setup your RunTimeSpritePacker properly.

        // Copies the sprite texels with the chosen material.
        Graphics.DrawTexture(drawnRectPos, spriteTexture, drawnTexCoords, 0, 0, 0, 0, mat);

        GL.PopMatrix();

        Graphics.SetRenderTarget(oldRT);
        
        Vector2 spriteRectOffset = spriteInstance.textureRectOffset;

        // round
        spriteRectOffset.x = (float)Math.Round(spriteRectOffset.x);
        spriteRectOffset.y = (float)Math.Round(spriteRectOffset.y);

        // Trimmed offset plus half the trimmed size, minus the hot spot's position in the full
        // rect. For a 100x80 rect, a 40x30 trim at offset (10,20) and a hot spot of (0.5,0.5), the
        // result is (-20,-5).
        Vector2 centerPosRelativeToHotSpot = new Vector2(
            spriteRectOffset.x + spriteRect.width * 0.5f - spritePosInWorldRect.width * slot.HotSpotIn01.x, 
            spriteRectOffset.y + spriteRect.height * 0.5f - spritePosInWorldRect.height * slot.HotSpotIn01.y);

        // Normalized top-left of the drawn area. For a grid of 16 per row, cell 18 starts at
        // (128,64) and gives (0.125,0.0625).
        slot.TexCoordIn01 = new Vector2(drawnRectPos.xMin * s_atlasCoordsFactor, drawnRectPos.yMin * s_atlasCoordsFactor);
        slot.SizeInPixels = new Vector2(drawnRectPos.width, drawnRectPos.height);
        // Stores the rounded, unclipped trimmed size, while SizeInPixels holds the clipped drawn
        // size.
        slot.SizeInWorld = new Vector2(spriteRect.width, spriteRect.height);
        slot.CenterPosRelativeToHotSpot = new Vector2(centerPosRelativeToHotSpot.x, centerPosRelativeToHotSpot.y);
    }
#endregion


#region Double Linked List private method
    /// <summary>
    /// Checks the list invariants through Diagnostics.Assert and then returns true. Both ends of
    /// each list have no outer link, indices 0 and 1 never appear as links, each cell's neighbours
    /// agree on emptiness and link back to it, and the count of non-empty cells matches
    /// allocatedSlotCount.
    /// </summary>
    private bool CheckConsistency()
    {
        if (firstFreeSlot != -1)
        {
            Diagnostics.Assert(this.slots[firstFreeSlot].Empty);
        }

        // A non-empty used list has a head of index 2 or more, and an empty one has a head of -1.
        Diagnostics.Assert(this.allocatedSlotCount == 0 || this.firstNotFreeSlot > 0);
        Diagnostics.Assert(this.allocatedSlotCount > 0 || this.firstNotFreeSlot == -1);

        // Cell 0 must stay empty and unlinked, because it is the transparent result.
        Diagnostics.Assert(this.slots[0].Empty);
        Diagnostics.Assert(this.slots[0].PreviousSlotIndex == -1);
        Diagnostics.Assert(this.slots[0].NextSlotIndex == -1);

        Diagnostics.Assert(lastNotFreeSlot != 0);
        Diagnostics.Assert(firstFreeSlot != 0);
        Diagnostics.Assert(firstNotFreeSlot != 0);

        if (this.lastNotFreeSlot != -1)
        {
            Diagnostics.Assert(this.slots[this.lastNotFreeSlot].NextSlotIndex == -1);
            Diagnostics.Assert(this.slots[this.lastNotFreeSlot].PreviousSlotIndex != -1 || this.allocatedSlotCount == 1);
        }

        if (this.firstFreeSlot != -1)
        {
            Diagnostics.Assert(this.slots[this.firstFreeSlot].PreviousSlotIndex == -1);
        }

        if (this.firstNotFreeSlot != -1)
        {
            Diagnostics.Assert(this.slots[this.firstNotFreeSlot].PreviousSlotIndex == -1);
            Diagnostics.Assert(this.slots[this.firstNotFreeSlot].NextSlotIndex != -1 || this.allocatedSlotCount == 1);
        }

        // Starts at 1, because cell 0 was checked above.
        int allocatedSlotInFreeSlots = 0;
        for (int i = 1; i < this.slots.Length; ++i)
        {
            if (!this.slots[i].Empty)
            {
                ++allocatedSlotInFreeSlots;
            }

            Diagnostics.Assert(this.slots[i].PreviousSlotIndex != 0);
            Diagnostics.Assert(this.slots[i].PreviousSlotIndex != i);
            Diagnostics.Assert(this.slots[i].NextSlotIndex != 0);
            Diagnostics.Assert(this.slots[i].PreviousSlotIndex != i);
            
            // A cell with no previous link must be the head of one of the lists, or cell 1.
            if (this.slots[i].PreviousSlotIndex != -1)
            {
                Diagnostics.Assert(this.slots[this.slots[i].PreviousSlotIndex].Empty == this.slots[i].Empty);
                Diagnostics.Assert(this.slots[this.slots[i].PreviousSlotIndex].NextSlotIndex == i);
            }
            else
            {
                Diagnostics.Assert(i == 1 || i == this.firstFreeSlot || !this.slots[i].Empty);
                Diagnostics.Assert(i == this.firstNotFreeSlot || this.slots[i].Empty);
            }

            if (this.slots[i].NextSlotIndex != -1)
            {
                Diagnostics.Assert(this.slots[this.slots[i].NextSlotIndex].Empty == this.slots[i].Empty);
                Diagnostics.Assert(this.slots[this.slots[i].NextSlotIndex].PreviousSlotIndex == i);
            }
            else
            {
                // A cell with no next link must be the used-list tail, or empty.
                Diagnostics.Assert(i == this.lastNotFreeSlot || this.slots[i].Empty);
            }
        }
        
        Diagnostics.Assert(allocatedSlotInFreeSlots == this.allocatedSlotCount);

        return true;
    }
#endregion



#region Callbacks
    private void VideoStateServiceOnDeviceNoLongerLost(object sender, EventArgs e)
    {
        ReRenderAllSlot();
    }

    /// <summary>
    /// Empties the cache when a game stops. Atlas pixels are not cleared, but every cell is
    /// re-rendered before it is handed out again.
    /// </summary>
    private void OnGameStopped(bool killAutoSave)
    {
        CreateOrResetSlots();
        this.spriteToSlotIndex.Clear();

        // Called directly, not inside an assert, so its asserts run on each game stop.
        CheckConsistency();
    }
#endregion

    /// <summary>
    /// On first call, builds the grid row by row. Later calls unlink and empty every cell. Either
    /// way it chains cells 2 to the last as the free list and leaves the used list empty.
    /// </summary>
    private void CreateOrResetSlots()
    {
        // Integer division drops any remainder, so atlas pixels beyond the last whole cell are
        // never used.
        int horizSlotsCount             = this.atlasSize / this.slotW;
        int vertSlotsCount              = this.atlasSize / this.slotH;
        if (this.slots == null)
        {
            this.slots = new Slot[vertSlotsCount * horizSlotsCount];
            for (int y = 0; y < vertSlotsCount; ++y)
            {
                for (int x = 0; x < horizSlotsCount; ++x)
                {
                    int index = x + y * horizSlotsCount;
                    // The index runs row-major, so cell x + y * columns starts at (x * slotW, y *
                    // slotH).
                    this.slots[index] = new Slot(index, x * this.slotW, y * this.slotH, this.slotW, this.slotH);
                }
            }
        }
        else
        {
            for(int i = 0; i < slots.Length; ++i)
            {
                this.slots[i].Forget();
                this.slots[i].Reset();
            }
        }
        // Cells 0 and 1 are left out of the free list. For 256 cells the chain runs 2 to 255,
        // where cell 2 has no previous link and cell 255 has no next one.
        for(int i = 2; i < this.slots.Length; ++i)
        {
            if (i > 2)
            {
                this.slots[i].PreviousSlotIndex         = i - 1;
            }

            if (i + 1 < this.slots.Length)
            {
                this.slots[i].NextSlotIndex             = i + 1;
            }
        }

        this.firstFreeSlot              = 2;
        this.firstNotFreeSlot           = -1;
        this.lastNotFreeSlot            = -1;
        this.allocatedSlotCount         = 0;
    }

}
