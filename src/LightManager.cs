/*
 * Keeps fixed-size tables of registered Unity lights and sprite light blockers, and once per
 * frame, in OnPreRenderHook, packs them into lookup textures and builds a grid lookup that lists,
 * for each ground-plane cell, which lights and blockers reach it. Callers get slot indices from
 * the Register methods and pass them back to move, update or unregister. Awake allocates the
 * tables, and Start creates the textures and scratch pools and sets loaded; only after that does
 * the hook do any work. Each frame the hook recomputes the grid bounds from the camera and
 * re-encodes every slot. It rebuilds the dynamic index lookup every frame, and the static one only
 * when the bounds change, a rebuild is forced or dirty circles are queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;

/// <summary>
/// The per-frame work lives in OnPreRenderHook, which is public and takes the camera being
/// rendered; a second call in the same frame is refused with a warning.
/// </summary>
public class LightManager : MonoBehaviour, ILightManagerService {
    // Shader param
    #region ShaderParamName
    private const string MinBBoxShaderParamName = "_MinBBox";
    /// <summary>
    /// UpdateBBox sets these global shader vectors from the same boxes it uses to quantize the
    /// EncodeTo outputs, so they describe how the 16-bit fields map back to world units.
    /// </summary>
    private const string MaxBBoxShaderParamName = "_MaxBBox";
    private const string MinLookupBBoxShaderParamName = "_MinLookupBBox";
    private const string MaxLookupBBoxShaderParamName = "_MaxLookupBBox";
    private const string MinSpriteSizeBBoxShaderParamName = "_MinSpriteSizeBBox";
    private const string MaxSpriteSizeBBoxShaderParamName = "_MaxSpriteSizeBBox";
    #endregion

    #region Internal Class
    /// <summary>
    /// Scratch lists of light and blocker slot indices for one grid region, with an attenuated
    /// intensity kept beside each light index. Entry 0 of lightAndBlockerIndexBuffers holds the
    /// pre-pass over the whole lookup box, and entry L holds the cell currently being refined at
    /// level L. Each array has 255 entries, matching the 255-slot light and sprite tables, and each
    /// count says how many leading entries are valid.
    /// </summary>
    private class LightAndBlockerIndexBuffer {
        public int[] LightWithShadowIndexBuffer, LightWithoutShadowIndexBuffer, BlockerIndexBuffer;
        public float[] LightWithShadowIndexIntensity, LightWithoutShadowIndexIntensity;
        public int LightWithShadowCount, LightWithoutShadowCount, BlockerIndexCount;

        public LightAndBlockerIndexBuffer() {
            LightWithShadowIndexBuffer = new int[255];
            LightWithShadowIndexIntensity = new float[255];
            LightWithoutShadowIndexBuffer = new int[255];
            LightWithoutShadowIndexIntensity = new float[255];
            BlockerIndexBuffer = new int[255];
        }
        /// <summary>
        /// Resets only the counts. Stale array contents stay in place but are ignored, because
        /// every reader stops at the matching count.
        /// </summary>
        public void Clear() {
            LightWithShadowCount = 0;
            LightWithoutShadowCount = 0;
            BlockerIndexCount = 0;
        }
    }

    /// <summary>
    /// One pending grid cell in the subdivision stack. At Level the lookup box is split into
    /// 2^Level cells per side, and StartX/StartY are the cell's column and row at that level; the
    /// row follows world z. Instances are pooled in lightAndIndexUpdateStackElems and overwritten
    /// in place rather than allocated during the update.
    /// </summary>
    private class LightAndIndexUpdateStackElem {
        public int StartX;
        public int StartY;
        public int Level;
    }

    /// <summary>
    /// Cached state of a registered sprite that can block light: world center Pos plus
    /// RightTopCornerDirection, whose xz part spans the blocker as a segment from Pos minus half of
    /// it to Pos plus half of it, as InsideBlockerShadow uses it. A sprite registered with zero
    /// pixel size is an occluder. Slots 0 and 1 are default-constructed, so used is false and they
    /// read as Unused.
    /// </summary>
    private struct InternalSpriteLightBlocker {
        private Vector3 pos;
        private Vector3 rightTopCornerDirection;
        public Vector2 TexCoord;
        public Vector2 TexSize;
        private bool transparent, used, dynamic, occluder;
        // Processing var
        public int TexCoordForNoDoublon;

        /// <summary>
        /// TexCoordForNoDoublon starts at -1, which never equals the per-cell stamp, because that
        /// stamp counts up from 1 in UpdateStaticOrDynamicLightAndBlockerIndexLookup.
        /// </summary>
        public InternalSpriteLightBlocker(Vector3 pos, Vector3 rightTopCornerDirection, Vector2 texCoord, Vector2 texSize, bool transparent, bool dynamic, bool occluder) {
            this.pos = pos;
            this.rightTopCornerDirection = rightTopCornerDirection;
            TexCoord = texCoord;
            TexSize = texSize;
            this.TexCoordForNoDoublon = -1;
            this.transparent = transparent;
            this.used = true;
            this.dynamic = dynamic;
            this.occluder = occluder;
        }

        /// <summary>
        /// Each blocker takes four consecutive texels, so slot i starts at texel i * 4. The 64x16
        /// sprite lookup created in Start holds 256 such records, enough for the 255 slots.
        /// </summary>
        public static readonly int PixelToEncode = 4;
        public static readonly string LookupTextureName = "_SpriteLightBlockerTextureLookup";
        /// <summary>
        /// Blockers that are freed or transparent are skipped when the pre-pass blocker list is
        /// filled, so no cell ever lists them, although EncodeTo still writes their texels.
        /// </summary>
        public bool Useless { get { return Unused || Transparent; } }
        public bool Unused { get { return used == false; } }
        public bool Transparent { get { return transparent; } }
        public bool Dynamic { get { return dynamic; } }
        public bool Occluder { get { return occluder; } }
        public Vector3 Pos { get { return pos; } }
        public Vector3 RightTopCornerDirection { get { return rightTopCornerDirection; } }

        /// <summary>
        /// Packs the blocker into four texels: texel 0 holds pos.x and pos.z, texel 1 the x and z
        /// of RightTopCornerDirection, texel 2 the texture coordinate and pixel size, and texel 3
        /// the corner y and pos.y. Each 16-bit value is (value - min) * 65535 / extent, clamped to
        /// 0..65535 and stored low byte first. For example, pos.x 10 with box min 0 and extent 100
        /// gives 6553 (0x1999), stored as 153 then 25.
        /// </summary>
        public void EncodeTo(Color32[] colorBuffer, int startIndex, Vector4 encodingLightAndSpriteBBoxMin, Vector4 max16BitValueOverBBoxExtent, Vector4 minSpriteSizeBBox, Vector4 max16BitValueOverSpriteSizeBBoxExtent) {
            const int MaxValue = (1 << 16) - 1;

            Diagnostics.Assert(startIndex % InternalSpriteLightBlocker.PixelToEncode == 0);

            int posXMin = Math.Max(0, Math.Min(MaxValue, (int)((pos.x - encodingLightAndSpriteBBoxMin.x) * max16BitValueOverBBoxExtent.x)));
            int posYMin = Math.Max(0, Math.Min(MaxValue, (int)((pos.y - encodingLightAndSpriteBBoxMin.y) * max16BitValueOverBBoxExtent.y)));
            int posZMin = Math.Max(0, Math.Min(MaxValue, (int)((pos.z - encodingLightAndSpriteBBoxMin.z) * max16BitValueOverBBoxExtent.z)));

            int fullExtentXMin = Math.Max(0, Math.Min(MaxValue, (int)((rightTopCornerDirection.x - minSpriteSizeBBox.x) * max16BitValueOverSpriteSizeBBoxExtent.x)));
            int fullExtentYMin = Math.Max(0, Math.Min(MaxValue, (int)((rightTopCornerDirection.y - minSpriteSizeBBox.y) * max16BitValueOverSpriteSizeBBoxExtent.y)));
            int fullExtentZMin = Math.Max(0, Math.Min(MaxValue, (int)((rightTopCornerDirection.z - minSpriteSizeBBox.z) * max16BitValueOverSpriteSizeBBoxExtent.z)));

            // Texture coordinates become 1/256 steps clamped to a byte, so 0.5 gives 128 and 1.0
            // gives 256, clamped to 255. Pixel sizes are truncated and clamped to 0..255.
            byte texCoordXMin = (byte)Math.Max(0, Math.Min(255, (int)(TexCoord.x * 256)));
            byte texCoordYMin = (byte)Math.Max(0, Math.Min(255, (int)(TexCoord.y * 256)));

            byte texSizeX = (byte)Math.Max(0, Math.Min(255, (int)TexSize.x));
            byte texSizeY = (byte)Math.Max(0, Math.Min(255, (int)TexSize.y));

            const int LowByteMask = 0xff;
            const int HighByteMask = 0xff00;

            // Pairing x with z in one texel and moving y into texel 3 lets each 16-bit value fit
            // in two channels. Decoding needs exactly this channel order.
            colorBuffer[startIndex] = new Color32((byte)(posXMin & LowByteMask), (byte)((posXMin & HighByteMask) >> 8),
                                                  (byte)(posZMin & LowByteMask), (byte)((posZMin & HighByteMask) >> 8));

            colorBuffer[startIndex + 1] = new Color32((byte)(fullExtentXMin & LowByteMask), (byte)((fullExtentXMin & HighByteMask) >> 8),
                                                      (byte)(fullExtentZMin & LowByteMask), (byte)((fullExtentZMin & HighByteMask) >> 8));

            colorBuffer[startIndex + 2] = new Color32(texCoordXMin, texCoordYMin, texSizeX, texSizeY);

            colorBuffer[startIndex + 3] = new Color32((byte)(fullExtentYMin & LowByteMask), (byte)((fullExtentYMin & HighByteMask) >> 8),
                                                      (byte)(posYMin & LowByteMask), (byte)((posYMin & HighByteMask) >> 8));
        }

        /// <summary>
        /// Frees the slot without shrinking the table. used becomes false, so RegisterSprite can
        /// hand the index out again, and transparent becomes true, so the slot also counts as
        /// Useless. The dynamic and occluder flags keep their old values until Reuse overwrites
        /// them, and EncodeTo keeps writing the zeroed record.
        /// </summary>
        public void Forget() {
            TexCoord = Vector2.zero;
            TexSize = Vector2.zero;
            pos = Vector3.zero;
            transparent = true;
            used = false;
            rightTopCornerDirection = Vector3.zero;
        }
        /// <summary>
        /// Changes only the placement; texture data and flags are untouched. MoveSprite decides
        /// whether the static lookup has to be rebuilt.
        /// </summary>
        public void Move(Vector3 pos, Vector3 rightTopCornerDirection) {
            this.pos = pos;
            this.rightTopCornerDirection = rightTopCornerDirection;
        }

        public void Modify(Vector2 texCoord, Vector2 texSize, bool transparent) {
            TexCoord = texCoord;
            TexSize = texSize;
            this.transparent = transparent;
        }

        /// <summary>
        /// Rewrites every field the constructor sets except TexCoordForNoDoublon, which is reset
        /// before each index-lookup pass anyway.
        /// </summary>
        public void Reuse(Vector3 pos, Vector3 rightTopCornerDirection, Vector2 texCoord, Vector2 texSize, bool transparent, bool dynamic, bool occluder) {
            TexCoord = texCoord;
            TexSize = texSize;
            this.used = true;
            this.transparent = transparent;
            this.pos = pos;
            this.rightTopCornerDirection = rightTopCornerDirection;
            this.dynamic = dynamic;
            this.occluder = occluder;
        }
    }

    /// <summary>
    /// Snapshot of a Unity Light, taken by Update, so that the encoding and grid passes read plain
    /// fields instead of querying the component. The cast-shadow and ignore-small-move choices come
    /// from registration, not from the Light. Slots 0 and 1 are default-constructed with no Light.
    /// </summary>
    private struct InternalLight {
        // Data
        private Vector3 pos;
        private float range;
        private Color color;
        private float intensity;
        private Light light;
        private bool castShadow;
        private bool active;
        private bool ignoreSmallMove;

        /// <summary>
        /// Calls Update at once, so the slot holds the light's current values as soon as
        /// RegisterLight returns. Because active starts false, that first Update reports a change
        /// whenever the light is enabled.
        /// </summary>
        public InternalLight(int lightIndex, Light light, bool castShadow, bool ignoreSmallMove) {
            this.light = light;
            this.pos = Vector3.zero;
            this.color = Color.black;
            this.range = 0;
            this.intensity = 0;
            this.active = false;
            this.ignoreSmallMove = ignoreSmallMove;
            this.castShadow = castShadow;

            Update();
        }


        public static readonly int PixelToEncode = 4;
        public static readonly string LookupTextureName = "_LightTextureLookup";
        public Light Light { get { return light; } }
        public Vector3 Pos { get { return pos; } }
        public Color Color { get { return color; } }
        public float Range { get { return range; } }
        public float Intensity { get { return intensity; } }
        public bool CastShadow { get { return castShadow; } }
        public bool IgnoreSmallMove { get { return ignoreSmallMove; } }
        public bool Active { get { return active; } }

        /// <summary>
        /// Copies the light's color, range, intensity, world position and enabled flag, and returns
        /// whether any of them differs from the cached value; OnPreRenderHook uses that result to
        /// queue a dirty circle. castShadow is not read from the Light, so it does not change here
        /// while a Light is set. Under Unity's equality a destroyed Light compares equal to null,
        /// so that case also takes the else branch.
        /// </summary>
        public bool Update() {
            bool valuesHaveChanged = false;
            if (light != null) {
                Color newColor = light.color;
                float newRange = light.range;
                float newIntensity = light.intensity;
                Vector3 newPos = light.transform.position;
                bool newCastShadow = castShadow;
                bool newActive = light.enabled;
                valuesHaveChanged = newColor != color || newRange != range || newIntensity != intensity || newPos != pos || newCastShadow != castShadow || newActive != active;
                color = newColor;
                range = newRange;
                intensity = newIntensity;
                pos = newPos;
                castShadow = newCastShadow;
                active = newActive;
            } else {
                // With no Light, a change is reported only if the slot was active. Everything is
                // zeroed and active becomes false, so the per-cell pass drops this slot.
                valuesHaveChanged = active;
                color = Color.black;
                range = 0;
                intensity = 0;
                pos = Vector3.zero;
                active = false;
                castShadow = false;
            }
            return valuesHaveChanged;
        }

        /// <summary>
        /// Writes three of its four texels. Texel 0 holds x and y and texel 1 holds z and range,
        /// each as a clamped 16-bit value stored low byte first; texel 2 holds the color, with
        /// alpha carrying intensity. Range is quantized on the w axis of the encoding box, which
        /// runs from 0 to 1.05 times the biggest light range. For a biggest range of 10 the extent
        /// is 10.5, so range 10 encodes as about 62414.
        /// </summary>
        public void EncodeTo(Color32[] colorBuffer, int startIndex, Vector4 encodingLightAndSpriteBBoxMin, Vector4 max16BitValueOverBBoxExtent) {
            Diagnostics.Assert(startIndex % InternalLight.PixelToEncode == 0);

            const int MaxValue = (1 << 16) - 1;
            int posXMin = Math.Max(0, Math.Min(MaxValue, (int)((pos.x - encodingLightAndSpriteBBoxMin.x) * max16BitValueOverBBoxExtent.x)));
            int posYMin = Math.Max(0, Math.Min(MaxValue, (int)((pos.y - encodingLightAndSpriteBBoxMin.y) * max16BitValueOverBBoxExtent.y)));
            int posZMin = Math.Max(0, Math.Min(MaxValue, (int)((pos.z - encodingLightAndSpriteBBoxMin.z) * max16BitValueOverBBoxExtent.z)));
            int rangeMin = Math.Max(0, Math.Min(MaxValue, (int)((range - encodingLightAndSpriteBBoxMin.w) * max16BitValueOverBBoxExtent.w)));
            // Intensity is scaled by 0.2 before mapping to a byte, so 0..5 spans 0..255: intensity
            // 2 gives 102, and 5 or more gives 255.
            byte intensityByte = (byte)Math.Max(0, Math.Min(255, (int)((intensity * 0.2d) * 255)));
            Color32 col32 = color;
            col32.a = intensityByte;

            const int LowByteMask = 0xff;
            const int HighByteMask = 0xff00;

            colorBuffer[startIndex] = new Color32((byte)(posXMin & LowByteMask), (byte)((posXMin & HighByteMask) >> 8),
                                                  (byte)(posYMin & LowByteMask), (byte)((posYMin & HighByteMask) >> 8));

            colorBuffer[startIndex + 1] = new Color32((byte)(posZMin & LowByteMask), (byte)((posZMin & HighByteMask) >> 8),
                                                      (byte)(rangeMin & LowByteMask), (byte)((rangeMin & HighByteMask) >> 8));

            colorBuffer[startIndex + 2] = col32;
        }
        /// <summary>
        /// Clears the Light, so RegisterLight treats the slot as free and the next Update zeroes
        /// it. castShadow becomes false, so a freed slot that passes the pre-pass range test goes
        /// into the without-shadow list. Range and intensity read -1 until that Update runs.
        /// </summary>
        public void Forget() {
            light = null;
            castShadow = false;
            pos = Vector3.zero;
            color = Color.black;
            range = -1;
            intensity = -1;
        }

        /// <summary>
        /// Expects a freed slot and a real Light, and snapshots the new light immediately, as the
        /// constructor does.
        /// </summary>
        public void Reuse(Light light, bool castShadow, bool ignoreSmallMove) {
            Diagnostics.Assert(this.light == null);
            Diagnostics.Assert(light != null);

            this.light = light;
            this.ignoreSmallMove = ignoreSmallMove;
            this.castShadow = castShadow;
            Update();
        }
    }

    /// <summary>
    /// A circle on the ground plane, not a rectangle: Center.x is world x, Center.y is world z, and
    /// RangeSq is the squared radius. These circles are queued in staticPartDirtyRects to limit a
    /// static rebuild to grid cells near lights that appeared, disappeared or changed, and each
    /// hook clears the list after the static update.
    /// </summary>
    private struct DirtyRect {
        public Vector2 Center;
        public float RangeSq;
        public DirtyRect(Vector2 center, float range) {
            Center = center;
            RangeSq = range * range;
        }
    }
    #endregion

    // Editor Var
    // 2D Stuffs
    #region Serialized Var
    [SerializeField]
    public int DebugAlternateEnable;
    /// <summary>
    /// Verbose logs every light and sprite registration, reuse and removal, and warns when the
    /// sprite table is full.
    /// </summary>
    [SerializeField]
    public bool Verbose;
    /// <summary>
    /// StopUpdateForDebug makes OnPreRenderHook return right after restarting its frame-time
    /// counter, which freezes every lookup.
    /// </summary>
    [SerializeField]
    public bool StopUpdateForDebug;
    /// <summary>
    /// StopRenderUpdateForDebug passes false to the dynamic and fusion texture updates, while the
    /// CPU-side buffers still refresh.
    /// </summary>
    [SerializeField]
    public bool StopRenderUpdateForDebug;
    /// <summary>
    /// AlwaysUpdateStaticContent forces a full static rebuild on every frame, which makes the dirty
    /// circles irrelevant.
    /// </summary>
    [SerializeField]
    public bool AlwaysUpdateStaticContent;
    #endregion

    /// <summary>
    /// fpsPC spans from one hook call to the next; the other counters wrap the encoding, the static
    /// and dynamic rebuilds and the inner steps of the subdivision loop. The inner counters are
    /// cleared after each UpdateLightAndBlockerIndexLookup.
    /// </summary>
    private HiPerformanceCounter preRenderTimePC,
                                 fpsPC,
                                 encodingPC, staticPartUpdatePC, dynamicPartUpdatePC, updateLoopPC, fillLightBufferPC, fillBlockerBufferPC, fillColorBufferPC;

    // Private vars
    #region Private internal var
    private Vector4 max16BitValueOverBBoxExtent = Vector4.zero;
    /// <summary>
    /// The range used to quantize RightTopCornerDirection, kept apart from the world box because
    /// the value is a direction, not a position. With -512..512 each axis has an extent of 1024, so
    /// one unit is about 64 steps and a zero component encodes as 32767.
    /// </summary>
    [SerializeField]
    public Vector4 MinSpriteSizeBBox = new Vector4(-512f, -512f, -512f, 0f);
    [SerializeField]
    public Vector4 MaxSpriteSizeBBox = new Vector4(512f, 512f, 512f, 512f);
    /// <summary>
    /// 65535 / extent per axis for the sprite-size box, and max16BitValueOverBBoxExtent above does
    /// the same for the world box. Both are refreshed in UpdateBBox before any EncodeTo runs in the
    /// frame.
    /// </summary>
    private Vector4 max16BitValueOverSpriteSizeBBoxExtent = Vector4.zero;
    /// <summary>
    /// Set at the end of the setup in Start. Until then OnPreRenderHook does nothing beyond timing.
    /// </summary>
    private bool loaded = false;
    private Vector4 bboxExtent = Vector4.zero, spriteSizeBBoxExtent = Vector4.zero;
    #endregion

    #region LightData
    // Lights
    private LookupTextureHandler lightLookupTexture;
    /// <summary>
    /// A light table with 255 slots. internalLightCount is a high-water mark, not the number of
    /// live lights, because freed slots stay in place and are reused. Every loop starts at
    /// MinValidLightIndex, so index 0 never names a registered light, and the zero padding that
    /// FillColorBuffer writes cannot be mistaken for one.
    /// </summary>
    private InternalLight[] internalLights;
    private int internalLightCount;

    /// <summary>
    /// Running maxima and the light y range used to size the encoding box. They only grow, and
    /// because the fields start at 0 the y range always includes 0.
    /// </summary>
    private float biggestLightRange;
    private float biggestBlockerRange;
    private float minLightY, maxLightY;

    // Sprite light blockers
    private LookupTextureHandler spriteLightBlockerLookupTexture;
    /// <summary>
    /// The sprite blocker table follows the same high-water-mark and reserved-slot rules as the
    /// light table. RegisterSprite returns -1 once all 255 slots are live.
    /// </summary>
    private InternalSpriteLightBlocker[] internalSpriteLightBlockers;
    private int internalSpriteLightBlockerCount;

    // Reserved first slots
    private static readonly int MinValidLightIndex = 2;
    /// <summary>
    /// Both tables keep their first two slots reserved.
    /// </summary>
    private static readonly int MinValidSpriteIndex = 2;

    // Lookup and encoding management
    [SerializeField]
    private int lightAndBlockerLookupSize = 16;
    /// <summary>
    /// lightAndBlockerLookupSize, above, is the number of grid cells per side, a power of two. Each
    /// cell uses 8 texels in a row, so 16 gives a 128x16 CPU lookup, and UpdateBBox divides the
    /// view into that many steps. The first-pass size that follows is only rounded by its property
    /// and checked by CheckInternalParameter.
    /// </summary>
    [SerializeField]
    private int lightAndBlockerLookupFirstPassSize = 4;
    /// <summary>
    /// Size of the render textures attached to the static, dynamic and fusion lookups: the width is
    /// this value times 8 and the height is half of it, so 128 gives 1024x64.
    /// </summary>
    [SerializeField]
    private int secondLightAndBlockerLookupSize = 128;
    /// <summary>
    /// Material names for each lookup's render texture. A null or empty array skips that render
    /// texture, and more than one name sets the last argument of AddARenderLookupRenderTexture to
    /// true.
    /// </summary>
    [SerializeField]
    private string[] upscaleStaticLightAndBlockerLookupRTMaterialNames = new string[] {
        "HxLight/UpscaleStaticLightAndBlockerTextureLookupMat",
        "HxLight/UpscaleStaticLightAndBlockerTextureLookupSecondPassMat"
    };
    [SerializeField]
    private string[] upscaleDynamicLightAndBlockerLookupRTMaterialNames = new string[] {
        "HxLight/UpscaleDynamicLightAndBlockerTextureLookupMat",
        "HxLight/UpscaleDynamicLightAndBlockerTextureLookupSecondPassMat"
    };
    [SerializeField]
    private string[] fusionLightAndBlockerLookupRTMaterialNames = new string[] {
        "HxLight/FusionLightAndBlockerTextureLookupMat"
    };
    /// <summary>
    /// Subdivision limits. A grid cell whose counts all fit these limits is written as one block;
    /// otherwise it is split into four, down to single-texel cells. FillColorBuffer stores at most
    /// 8 indices per category, and it caps shadow lights at the smaller of 8 and
    /// maxLightWithShadowCount.
    /// </summary>
    [SerializeField]
    private int maxBlockerCount = 8;
    [SerializeField]
    private int maxLightWithShadowCount = 4;
    [SerializeField]
    private int maxLightWithoutShadowCount = 8;

    /// Shared
    // Shader texture name and id
    private const string DynamicLightAndBlockerIndexLookupTextureName = "_DynamicFirstPassLightAndBlockerIndexLookup";
    /// <summary>
    /// The first-pass names belong to the CPU lookups filled here, the other names to the render
    /// textures attached to them in Start.
    /// </summary>
    private const string DynamicLightAndBlockerIndexLookupRenderTextureName = "_DynamicLightAndBlockerIndexLookup";
    private const string StaticLightAndBlockerIndexLookupTextureName = "_StaticFirstPassLightAndBlockerIndexLookup";
    private const string StaticLightAndBlockerIndexLookupRenderTextureName = "_StaticLightAndBlockerIndexLookup";
    private const string FusionLightAndBlockerIndexLookupRenderTextureName = "_LightAndBlockerIndexLookup";
    // Textures
    private LookupTextureHandler dynamicLightAndBlockerIndexLookupTexture;
    private LookupTextureHandler staticLightAndBlockerIndexLookupTexture;
    private LookupTextureHandler fusionLightAndBlockerIndexLookupTexture;
    // Buffers
    private List<LightAndBlockerIndexBuffer> lightAndBlockerIndexBuffers;
    /// <summary>
    /// Level buffers and stack elements are sized in Start and grown by LightAndBlockerLookupSize.
    /// For a lookup size of 16, Start creates 5 buffers, for levels 0 to 4, and 17 stack elements.
    /// The depth-first walk needs at most 4 elements plus 3 per split level, which is 13 here.
    /// </summary>
    private List<LightAndIndexUpdateStackElem> lightAndIndexUpdateStackElems;
    // Various variable
    // Encoding
    private Vector4 encodingLightAndSpriteBBoxMin = Vector4.zero;
    /// <summary>
    /// The world box that every light and blocker position is quantized against. It is the lookup
    /// box widened in x and z by the biggest light range plus the biggest blocker range, the light
    /// y range widened the same way in y, and 0 to 1.05 times the biggest light range in w.
    /// </summary>
    private Vector4 encodingLightAndSpriteBBoxMax = Vector4.zero;
    // Update state
    private Vector4 lookupBBoxMin;
    /// <summary>
    /// The grid-aligned ground area covered by the index lookup. Only x and z carry information; y
    /// and w are fixed at 0 and 1.
    /// </summary>
    private Vector4 lookupBBoxMax;
    // Uniform
    private bool forceRecomputeStaticContentNextUpdate = false;
    // Others
    private List<DirtyRect> staticPartDirtyRects;
    // PreRender Trigger
    private int lastFrameIndexOnPreRender = -1;
    // Service
    private bool manualyEnabled = true;
    /// <summary>
    /// Found by Start's polling loop and passed to every lookup texture Update.
    /// </summary>
    private IVideoStateService videoStateService;
    #endregion

    #region Public Event
    /// <summary>
    /// Raised once per processed frame, after the bounding boxes are updated and before any
    /// encoding, with the camera and the encoding box corners.
    /// </summary>
    public event ILightManagerServiceOnUpdateEvent onUpdateEvents;
    #endregion

    #region Lighting service API
    #region Global methods
    public bool Loaded { get { return loaded; } }
    public bool Enabled { get { return manualyEnabled; } }
    public int MaxLightWithShadowCount { get { return maxLightWithShadowCount; } set { maxLightWithShadowCount = value; } }
    public int MaxLightWithoutShadowCount { get { return maxLightWithoutShadowCount; } set { maxLightWithoutShadowCount = value; } }
    /// <summary>
    /// These expose the xyz of the Vector4 boxes; the conversion drops the w range bound.
    /// </summary>
    public Vector3 EncodingLightAndSpriteBBoxMin { get { return encodingLightAndSpriteBBoxMin; } }
    public Vector3 EncodingLightAndSpriteBBoxMax { get { return encodingLightAndSpriteBBoxMax; } }

    public bool ManualyEnabled {
        get { return manualyEnabled; }
        set {
            if (manualyEnabled != value) {
                manualyEnabled = value;
            }
        }
    }
    /// <summary>
    /// Ignores values equal to the current size or below LightAndBlockerLookupSize. Otherwise it
    /// rounds down to a power of two of at most 2048, resizes all three render textures and forces
    /// a static rebuild; for example, 300 becomes 256, giving 2048x128. The textures are created in
    /// Start, so this relies on Start having run.
    /// </summary>
    public int SecondLightAndBlockerLookupSize {
        get { return secondLightAndBlockerLookupSize; }
        set {
            if (value != secondLightAndBlockerLookupSize && value >= lightAndBlockerLookupSize) {
                int newSecondLightAndBlockerLookupSize = 1;
                for (int pow = 0; pow < 12; pow++) {
                    int twoPow = 1 << pow;
                    if (twoPow <= value) {
                        newSecondLightAndBlockerLookupSize = twoPow;
                    }
                }
                if (secondLightAndBlockerLookupSize != newSecondLightAndBlockerLookupSize) {
                    secondLightAndBlockerLookupSize = newSecondLightAndBlockerLookupSize;
                    int renderTextureWidth = secondLightAndBlockerLookupSize * PixelToEncodeLightAndBlockerIndex;
                    int renderTextureHeight = secondLightAndBlockerLookupSize / 2;
                    staticLightAndBlockerIndexLookupTexture.ResizeRenderTexture(renderTextureWidth, renderTextureHeight);
                    dynamicLightAndBlockerIndexLookupTexture.ResizeRenderTexture(renderTextureWidth, renderTextureHeight);
                    fusionLightAndBlockerIndexLookupTexture.ResizeRenderTexture(renderTextureWidth, renderTextureHeight);
                    forceRecomputeStaticContentNextUpdate = true;
                }
            }
        }
    }


    /// <summary>
    /// Rounds down to a power of two of at most 2048, and anything below 2 becomes 1; for example,
    /// 20 becomes 16, which leaves a current size of 16 unchanged. When the size grows, each
    /// doubling adds one level buffer and four stack elements, so the pools keep pace with the
    /// deeper subdivision; shrinking keeps the extra pool entries. Both CPU lookups are resized to
    /// size * 8 by size.
    /// </summary>
    public int LightAndBlockerLookupSize {
        get { return lightAndBlockerLookupSize; }
        set { // set to nearest power of 2
            if (value != lightAndBlockerLookupSize) {
                int newLightAndBlockerLookupSize = 1;
                for (int pow = 0; pow < 12; pow++) {
                    int twoPow = 1 << pow;
                    if (twoPow <= value) {
                        newLightAndBlockerLookupSize = twoPow;
                    }
                }
                if (lightAndBlockerLookupSize != newLightAndBlockerLookupSize) {
                    {
                        int resolution = lightAndBlockerLookupSize;
                        while (resolution < newLightAndBlockerLookupSize) {
                            resolution *= 2;
                            lightAndBlockerIndexBuffers.Add(new LightAndBlockerIndexBuffer());
                            for (int i = 0; i < 4; i++) {
                                lightAndIndexUpdateStackElems.Add(new LightAndIndexUpdateStackElem());
                            }
                        }
                    }
                    lightAndBlockerLookupSize = newLightAndBlockerLookupSize;
                    staticLightAndBlockerIndexLookupTexture.Resize(lightAndBlockerLookupSize * PixelToEncodeLightAndBlockerIndex, lightAndBlockerLookupSize);
                    dynamicLightAndBlockerIndexLookupTexture.Resize(lightAndBlockerLookupSize * PixelToEncodeLightAndBlockerIndex, lightAndBlockerLookupSize);
                }
            }
        }
    }
    /// <summary>
    /// The same power-of-two rounding, with a limit of 2^19. No texture is touched.
    /// </summary>
    public int LightAndBlockerLookupFirstPassSize {
        get {
            return lightAndBlockerLookupFirstPassSize;
        }
        set { // set to nearest power of 2
            if (lightAndBlockerLookupFirstPassSize != value) {
                int newLightAndBlockerLookupFirstPassSize = 1;
                for (int pow = 0; pow < 20; pow++) {
                    int twoPow = 1 << pow;
                    if (twoPow <= value) {
                        newLightAndBlockerLookupFirstPassSize = twoPow;
                    }
                }
                lightAndBlockerLookupFirstPassSize = newLightAndBlockerLookupFirstPassSize;
            }
        }
    }
    #endregion

    #region Public Api
    // Public API
    public int RegisterLight(Light light, bool castShadow, bool ignoreSmallMove) {
        // Widens the running range and y bounds and queues a dirty circle of the light's range, so
        // the static lookup is refreshed around it. It then reuses the first free slot from index
        // 2 or appends a new one. The returned index is the handle for UnregisterLight and the
        // value written into the index lookups.
        Diagnostics.Assert(light != null);
        Diagnostics.Assert(internalLights != null);
        Diagnostics.Assert(internalLightCount > 0); // always at least 1 light
        int resultIndex = -1;

        var pos = light.transform.position;
        var y = pos.y;
        biggestLightRange = Math.Max(biggestLightRange, light.range);
        minLightY = Math.Min(minLightY, y);
        maxLightY = Math.Max(maxLightY, y);

        {
            staticPartDirtyRects.Add(new DirtyRect(new Vector2(pos.x, pos.z), light.range));
        }

        // unused item should be at the begining of the array
        for (int i = MinValidLightIndex; i < internalLightCount; i++) {
            // A slot is free when its Light is null. That holds after Forget, and also after the
            // Light has been destroyed, since Unity compares destroyed objects equal to null.
            if (internalLights[i].Light == null) {
                resultIndex = i;
                if (Verbose) {
                    Debug.Log($"Reusing light {resultIndex}");
                }
                internalLights[i].Reuse(light, castShadow, ignoreSmallMove);
                break;
            }
        }
        if (resultIndex == -1) {
            resultIndex = internalLightCount;
            internalLights[internalLightCount] = new InternalLight(resultIndex, light, castShadow, ignoreSmallMove);
            internalLightCount++;
            if (Verbose) {
                Debug.Log($"Adding light {resultIndex}");
            }
        }

        return resultIndex;
    }
    /// <summary>
    /// Queues a dirty circle from the cached position and range before Forget zeroes them, so the
    /// area the light used to cover is rebuilt. The slot stays counted and is encoded as an empty
    /// record until it is reused.
    /// </summary>
    public void UnregisterLight(int index) {
        Diagnostics.Assert(index >= 0);
        Diagnostics.Assert(index < internalLightCount);

        if (Verbose) {
            Debug.Log($"Removing light {index}");
        }
        staticPartDirtyRects.Add(new DirtyRect(new Vector2(internalLights[index].Pos.x, internalLights[index].Pos.z), internalLights[index].Range));
        internalLights[index].Forget();
    }

    /// <summary>
    /// A sprite with zero width and height becomes an occluder, which has to be static. The blocker
    /// range grows with the absolute x and z of the corner direction and widens the encoding box.
    /// Registering a static sprite forces a full static rebuild, while dynamic sprites only need
    /// the per-frame dynamic pass. Returns a reused or new slot index, or -1 when no slot is
    /// available.
    /// </summary>
    public int RegisterSprite(Vector3 pos, Vector3 rightTopCornerDirection, Vector2 texCoord, Vector2 sizeInPixels, bool transparent, bool dynamic) {
        bool occluder = sizeInPixels.x == 0 && sizeInPixels.y == 0;
        Diagnostics.Assert(!(occluder && dynamic)); // occluder is inherently static
        biggestBlockerRange = Math.Max(biggestBlockerRange, Math.Abs(rightTopCornerDirection.x));
        biggestBlockerRange = Math.Max(biggestBlockerRange, Math.Abs(rightTopCornerDirection.z));
        if (!dynamic) {
            forceRecomputeStaticContentNextUpdate = true;
        }
        // Limits the reuse scan to slots already handed out.
        int tableSize = Math.Min(internalSpriteLightBlockers.Length, internalSpriteLightBlockerCount);
        for (int i = MinValidSpriteIndex; i < tableSize; i++) {
            if (internalSpriteLightBlockers[i].Unused) {
                internalSpriteLightBlockers[i].Reuse(pos, rightTopCornerDirection, texCoord, sizeInPixels, transparent, dynamic, occluder);
                Diagnostics.Assert(internalSpriteLightBlockers[i].Unused == false);
                if (Verbose) {
                    Debug.Log($"Reusing spriteCollider {i}");
                }
                return i;
            }
        }
        if (internalSpriteLightBlockerCount < internalSpriteLightBlockers.Length) {
            int index = internalSpriteLightBlockerCount;
            internalSpriteLightBlockers[internalSpriteLightBlockerCount] = new InternalSpriteLightBlocker(pos, rightTopCornerDirection, texCoord, sizeInPixels, transparent, dynamic, occluder);
            internalSpriteLightBlockerCount++;
            if (Verbose) {
                Debug.Log($"Adding spriteCollider {index}");
            }
            return index;
        } else {
            if (Verbose) {
                Debug.LogWarning($"Not enough sprites available to register");
            }
            return -1;
        }
    }
    /// <summary>
    /// Only static sprites force a full static rebuild; a dynamic sprite's new place is picked up
    /// by the next encoding and dynamic pass.
    /// </summary>
    public void MoveSprite(int index, Vector3 pos, Vector3 rightTopCornerDirection) {
        Diagnostics.Assert(index >= 0);
        Diagnostics.Assert(index < internalSpriteLightBlockerCount);
        Diagnostics.Assert(internalSpriteLightBlockers[index].Unused == false);
        internalSpriteLightBlockers[index].Move(pos, rightTopCornerDirection);
        if (!internalSpriteLightBlockers[index].Dynamic) {
            forceRecomputeStaticContentNextUpdate = true;
        }
    }

    public void UpdateSprite(int index, Vector2 texCoord, Vector2 sizeInPixels, bool transparent) {
        Diagnostics.Assert(index >= 0);
        Diagnostics.Assert(index < internalSpriteLightBlockerCount);
        Diagnostics.Assert(internalSpriteLightBlockers[index].Unused == false);
        internalSpriteLightBlockers[index].Modify(texCoord, sizeInPixels, transparent);
        if (!internalSpriteLightBlockers[index].Dynamic) {
            forceRecomputeStaticContentNextUpdate = true;
        }

    }
    /// <summary>
    /// The rebuild flag is checked before Forget, which leaves the dynamic flag in place anyway.
    /// </summary>
    public void UnregisterSprite(int index) {
        Diagnostics.Assert(index >= 0);
        Diagnostics.Assert(index < internalSpriteLightBlockerCount);
        Diagnostics.Assert(internalSpriteLightBlockers[index].Unused == false);
        if (!internalSpriteLightBlockers[index].Dynamic) {
            forceRecomputeStaticContentNextUpdate = true;
        }
        if (Verbose) {
            Debug.Log($"Removing spriteCollider {index}");
        }
        internalSpriteLightBlockers[index].Forget();
    }


    #endregion

    #endregion

    #region Private api
    #region Mono behaviour callbacks
    /// <summary>
    /// Returns without allocating anything when lighting is deactivated in the game's graphic
    /// settings; Start then destroys the component. Otherwise it allocates the 255-slot tables,
    /// fills the reserved slots with default records and publishes this component as the lighting
    /// service. The Register methods therefore work before Start has created the textures.
    /// </summary>
    public void Awake() {
        if (GameManager.Preferences.GameGraphicSettings.HxLightTotallyDeactivated) {
            return;
        }

        // Arbitrary max light
        internalLights = new InternalLight[255];
        // Arbitrary max sprite, must be better
        internalSpriteLightBlockers = new InternalSpriteLightBlocker[255];

        // We know from anticipation that a small number of lights is already around.
        // The first slots are for directional Lights and reserved special Ranges
        for (int i = 0; i < MinValidLightIndex; i++) {
            internalLights[i] = new InternalLight();
        }
        internalLightCount = MinValidLightIndex;

        for (int i = 0; i < MinValidSpriteIndex; i++) {
            internalSpriteLightBlockers[i] = new InternalSpriteLightBlocker();
        }
        internalSpriteLightBlockerCount = MinValidSpriteIndex;

        staticPartDirtyRects = new List<DirtyRect>();

        Cyrotor.Unity.Framework.Services.AddService<ILightManagerService>(this);

    }

    /// <summary>
    /// AddEvent and RemoveEvent wrap the public onUpdateEvents event.
    /// </summary>
    public void AddEvent(ILightManagerServiceOnUpdateEvent oneEvent) {
        onUpdateEvents += oneEvent;
    }
    public void RemoveEvent(ILightManagerServiceOnUpdateEvent oneEvent) {
        onUpdateEvents -= oneEvent;
    }

    // Callback sequence
    // OnBecameVisible
    // OnPreCull
    // OnPreRender
    // Update
    // Start
    // Then continous in loop
    // Update
    // OnPreCull
    // OnPreRender
    // OnRenderObject
    public void OnPreRenderHook(Camera camera) {
        // fpsPC is restarted on every call, before the loaded and debug checks, so it measures the
        // time between consecutive calls.
        if (fpsPC.Started) {
            fpsPC.Stop(50);
        }
        fpsPC.Start();
        if (!loaded) {
            return;
        }
        if (StopUpdateForDebug) {
            return;
        }
        // The work below runs at most once per frame, because it consumes staticPartDirtyRects and
        // the force flag.
        int frameIndex = Time.frameCount;
        if (frameIndex <= lastFrameIndexOnPreRender) {
            Diagnostics.LogWarning("Double onPreRender !!");
            return;
        }
        lastFrameIndexOnPreRender = frameIndex;

        preRenderTimePC.Start();

        // Every DebugAlternateEnable frames the manual enable flag flips; a value of 0 or less
        // turns this off.
        if (DebugAlternateEnable > 0 && Time.frameCount % DebugAlternateEnable == 0) {
            ManualyEnabled = !ManualyEnabled;
        }

        // UpdateBBox returns true when the grid-aligned lookup box moved or changed size. Every
        // static cell then covers different ground, so the static lookup is rebuilt in full, as it
        // is when forced by sprite changes, resizing or device recovery.
        bool needToRecomputeStaticContent = this.UpdateBBox(camera);

        needToRecomputeStaticContent = needToRecomputeStaticContent || forceRecomputeStaticContentNextUpdate || AlwaysUpdateStaticContent;

        if (onUpdateEvents != null) {
            onUpdateEvents(camera, this.encodingLightAndSpriteBBoxMin, this.encodingLightAndSpriteBBoxMax);
        }

        encodingPC.Start();

        // We know from anticipation that a small number of lights is already around.
        // The first slots are for directional Lights and reserved special Ranges
        for (int i = MinValidLightIndex; i < internalLightCount; i++) {

            {
                // A light whose snapshot changed, and that was not registered with
                // ignoreSmallMove, queues a dirty circle when its old or new range square overlaps
                // the lookup box. The circle is centered halfway between the two positions, with a
                // radius of half their distance plus the range, so it covers both. Moving from
                // (0,0) to (4,0) with range 3 gives center (2,0) and radius 5. A color or
                // intensity change with no move gives a circle of just the range.
                Vector3 previousPos = internalLights[i].Pos;
                bool updated = internalLights[i].Update();
                if (updated && !internalLights[i].IgnoreSmallMove) {
                    Vector3 pos = internalLights[i].Pos;
                    float range = internalLights[i].Range;

                    if (previousPos.x + range >= lookupBBoxMin.x && previousPos.z + range >= lookupBBoxMin.z && previousPos.x - range <= lookupBBoxMax.x && previousPos.z - range <= lookupBBoxMax.z || pos.x + range >= lookupBBoxMin.x && pos.z + range >= lookupBBoxMin.z && pos.x - range <= lookupBBoxMax.x && pos.z - range <= lookupBBoxMax.z) {
                        var min = new Vector2(previousPos.x, previousPos.z);
                        var max = new Vector2(pos.x, pos.z);
                        var center = (min + max) * .5f;
                        var distance = (min - center).magnitude;
                        {
                            staticPartDirtyRects.Add(new DirtyRect(center, distance + range));
                        }
                    }

                }
            }
            // Range and y bounds only grow. They take effect in the next frame's UpdateBBox, since
            // this frame's boxes were already computed.
            biggestLightRange = Math.Max(biggestLightRange, internalLights[i].Range);
            minLightY = Math.Min(minLightY, internalLights[i].Pos.y);
            maxLightY = Math.Max(maxLightY, internalLights[i].Pos.y);
            // Every slot from index 2 up to the high-water mark is re-encoded each frame, freed
            // ones included, at slot index times 4.
            internalLights[i].EncodeTo(lightLookupTexture.ColorBuffer, (i) * InternalLight.PixelToEncode, encodingLightAndSpriteBBoxMin, max16BitValueOverBBoxExtent);
        }

        lightLookupTexture.MarkAsDirty();

        {
            // Sprite records use the same world box as the lights, plus the separate sprite-size
            // box for the corner direction.
            var buffer = spriteLightBlockerLookupTexture.ColorBuffer;
            for (int i = MinValidSpriteIndex; i < internalSpriteLightBlockerCount; i++) {
                internalSpriteLightBlockers[i].EncodeTo(buffer, (i) * InternalSpriteLightBlocker.PixelToEncode, encodingLightAndSpriteBBoxMin, max16BitValueOverBBoxExtent, MinSpriteSizeBBox, max16BitValueOverSpriteSizeBBoxExtent);
            }
            spriteLightBlockerLookupTexture.MarkAsDirty();
        }

        encodingPC.Stop(10);

        // The light and sprite lookups are updated every frame. The static index lookup gets true
        // only when it was rebuilt this frame, and the dirty circles are cleared only after that,
        // so each circle is used exactly once. The dynamic and fusion lookups update every frame
        // unless StopRenderUpdateForDebug is set.
        lightLookupTexture.Update(videoStateService, true);
        spriteLightBlockerLookupTexture.Update(videoStateService, true);

        UpdateLightAndBlockerIndexLookup(needToRecomputeStaticContent, staticPartDirtyRects);
        staticLightAndBlockerIndexLookupTexture.Update(videoStateService, needToRecomputeStaticContent || staticPartDirtyRects.Count > 0);
        staticPartDirtyRects.Clear();
        dynamicLightAndBlockerIndexLookupTexture.Update(videoStateService, true && !StopRenderUpdateForDebug);
        fusionLightAndBlockerIndexLookupTexture.Update(videoStateService, true && !StopRenderUpdateForDebug);

        // clear
        {
            forceRecomputeStaticContentNextUpdate = false;

        }
        preRenderTimePC.Stop(10);
    }
    /// <summary>
    /// A coroutine that builds the texture state after Awake. It creates the light and sprite
    /// lookups (64x16 texels, opaque black) and the static and dynamic CPU index lookups (size * 8
    /// by size, transparent black, so every index reads as reserved slot 0). It also creates their
    /// render textures and a 4x4 fusion handler that carries only its render texture. It then sizes
    /// the level buffers and stack pool, sets loaded, and polls at each end of frame until the
    /// video state service exists.
    /// </summary>
    protected IEnumerator Start() {

        if (GameManager.Preferences.GameGraphicSettings.HxLightTotallyDeactivated) {
            DestroyImmediate(this);
            yield break;
        }

        HiPerformanceCounter.InitFreq();

        TextureWrapMode wrapMode = TextureWrapMode.Repeat;

        lightLookupTexture = new LookupTextureHandler("LightLookup", InternalLight.LookupTextureName, 16 * InternalLight.PixelToEncode, 16, wrapMode);
        lightLookupTexture.Fill(new Color32(0, 0, 0, 255));

        spriteLightBlockerLookupTexture = new LookupTextureHandler("SpriteLightBlockerLookup", InternalSpriteLightBlocker.LookupTextureName, 16 * InternalSpriteLightBlocker.PixelToEncode, 16, wrapMode);
        spriteLightBlockerLookupTexture.Fill(new Color32(0, 0, 0, 255));

        staticLightAndBlockerIndexLookupTexture = new LookupTextureHandler("StaticLightAndBlockerIndexLookup", StaticLightAndBlockerIndexLookupTextureName, lightAndBlockerLookupSize * PixelToEncodeLightAndBlockerIndex, lightAndBlockerLookupSize, wrapMode);
        staticLightAndBlockerIndexLookupTexture.Fill(new Color32(0, 0, 0, 0));

        dynamicLightAndBlockerIndexLookupTexture = new LookupTextureHandler("DynamicLightAndBlockerIndexLookup", DynamicLightAndBlockerIndexLookupTextureName, lightAndBlockerLookupSize * PixelToEncodeLightAndBlockerIndex, lightAndBlockerLookupSize, wrapMode);
        dynamicLightAndBlockerIndexLookupTexture.Fill(new Color32(0, 0, 0, 0));
        {
            int renderTextureWidth = secondLightAndBlockerLookupSize * PixelToEncodeLightAndBlockerIndex;
            int renderTextureHeight = secondLightAndBlockerLookupSize / 2;
            if (this.upscaleStaticLightAndBlockerLookupRTMaterialNames != null &&
                this.upscaleStaticLightAndBlockerLookupRTMaterialNames.Length > 0) {
                staticLightAndBlockerIndexLookupTexture.AddARenderLookupRenderTexture(StaticLightAndBlockerIndexLookupRenderTextureName, renderTextureWidth, renderTextureHeight, upscaleStaticLightAndBlockerLookupRTMaterialNames, FilterMode.Point, upscaleStaticLightAndBlockerLookupRTMaterialNames.Length > 1);
            }
            if (this.upscaleDynamicLightAndBlockerLookupRTMaterialNames != null &&
                this.upscaleDynamicLightAndBlockerLookupRTMaterialNames.Length > 0) {
                dynamicLightAndBlockerIndexLookupTexture.AddARenderLookupRenderTexture(DynamicLightAndBlockerIndexLookupRenderTextureName, renderTextureWidth, renderTextureHeight, upscaleDynamicLightAndBlockerLookupRTMaterialNames, FilterMode.Point, upscaleDynamicLightAndBlockerLookupRTMaterialNames.Length > 1);
            }

            // The fusion handler has no texture name of its own; its render texture gets the same
            // second-size dimensions as the others.
            fusionLightAndBlockerIndexLookupTexture = new LookupTextureHandler("FusionLightAndBlockerIndexLookup", string.Empty, 1 * 4, 1 * 4, wrapMode);
            if (this.fusionLightAndBlockerLookupRTMaterialNames != null &&
                this.fusionLightAndBlockerLookupRTMaterialNames.Length > 0) {
                fusionLightAndBlockerIndexLookupTexture.AddARenderLookupRenderTexture(FusionLightAndBlockerIndexLookupRenderTextureName, renderTextureWidth, renderTextureHeight, fusionLightAndBlockerLookupRTMaterialNames, FilterMode.Point, fusionLightAndBlockerLookupRTMaterialNames.Length > 1);
            }
        }

        lightAndBlockerIndexBuffers = new List<LightAndBlockerIndexBuffer>();
        lightAndBlockerIndexBuffers.Add(new LightAndBlockerIndexBuffer());
        lightAndIndexUpdateStackElems = new List<LightAndIndexUpdateStackElem>();
        lightAndIndexUpdateStackElems.Add(new LightAndIndexUpdateStackElem());
        {
            // One level buffer per doubling from 1 up to the lookup size, plus the level-0
            // pre-pass buffer, and four stack elements per doubling plus one.
            int resolution = 1;
            while (resolution < lightAndBlockerLookupSize) {
                resolution *= 2;
                lightAndBlockerIndexBuffers.Add(new LightAndBlockerIndexBuffer());
                for (int i = 0; i < 4; i++) {
                    lightAndIndexUpdateStackElems.Add(new LightAndIndexUpdateStackElem());
                }
            }
        }
        // loaded is set before the service wait below, so OnPreRenderHook can run while
        // videoStateService is still null.
        loaded = true;
        while (null == videoStateService) {
            videoStateService = Cyrotor.Unity.Framework.Services.GetService<IVideoStateService>();
            if (null == videoStateService) {
                yield return new WaitForEndOfFrame();
            }
        }
        // After a lost graphics device is restored, the next frame rebuilds the static lookup in
        // full.
        videoStateService.OnDeviceNoLongerLost += this.VideoStateServiceOnDeviceNoLongerLost;
        yield return null;
    }
    #endregion
    #region Encoding / Update loop
    /// <summary>
    /// Computes the ground area the index lookup has to cover and the quantization boxes used for
    /// encoding, publishes them as global shader vectors, and returns whether the grid-aligned
    /// lookup box changed.
    /// </summary>
    private bool UpdateBBox(Camera camera) {
        var screenMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var screenMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        // For 0 < x,y < 1, 0 < z < 50 get ray cast the world and compute bbox. It is a bit overkill but should be robust.
        {
            // Rays through the four viewport corners are intersected with the horizontal planes y
            // = 0 and y = 50, and the eight hit points give the visible box.
            for (var x = 0; x <= 1; x++) {
                for (var y = 0; y <= 1; y++) {
                    var ray = camera.ViewportPointToRay(new Vector3(x, y));
                    for (var z = 0; z <= 1; z++) {
                        var targetY = z * 50f;
                        var t = -(ray.origin.y - targetY) / ray.direction.y;
                        var hitPoint = ray.origin + (ray.direction * t);
                        screenMin = Vector3.Min(hitPoint, screenMin);
                        screenMax = Vector3.Max(hitPoint, screenMax);
                    }
                }
            }
        }
        // The visible extent is enlarged by (N + 2) / N for N cells per side, divided into N
        // steps, and the minimum is snapped down to a whole step. With N = 16, a visible x range
        // of 3..35 becomes an extent of 36 with a step of 2.25, so min snaps to 2.25 and max to
        // 38.25. Snapping keeps the box fixed while the camera pans within a step; a zoom that
        // changes the extent changes it.
        var extent = (screenMax - screenMin) * ((2 + lightAndBlockerLookupSize) / (float)lightAndBlockerLookupSize);
        var xStep = extent.x / lightAndBlockerLookupSize;
        var zStep = extent.z / lightAndBlockerLookupSize;

        var minX = (float)Math.Floor(screenMin.x / xStep);
        var minZ = (float)Math.Floor(screenMin.z / zStep);

        // extent / step equals N up to rounding, so the box normally spans N steps.
        var xCount = (float)Math.Ceiling(extent.x / xStep);
        var zCount = (float)Math.Ceiling(extent.z / zStep);

        var xMaxDistGreaterThanExtent = xCount * xStep;
        var zMaxDistGreaterThanExtent = zCount * zStep;

        var newLookupBBoxMin = new Vector4(minX * xStep, 0, minZ * zStep, 0);
        var newLookupBBoxMax = newLookupBBoxMin + new Vector4(xMaxDistGreaterThanExtent, 1, zMaxDistGreaterThanExtent, 1);

        // The comparison is exact, so any change at all triggers a full static rebuild.
        bool lookupBBoxChanged = !(newLookupBBoxMin == lookupBBoxMin && newLookupBBoxMax == lookupBBoxMax);
        lookupBBoxMin = newLookupBBoxMin;
        lookupBBoxMax = newLookupBBoxMax;

        Shader.SetGlobalVector(MinLookupBBoxShaderParamName, lookupBBoxMin);
        Shader.SetGlobalVector(MaxLookupBBoxShaderParamName, lookupBBoxMax);

        // The encoding box reaches beyond the lookup box by the biggest light range plus the
        // biggest blocker range, so lights and blockers just outside the grid that can still touch
        // it encode without clamping. For ranges 10 and 2 the margin is 12 on each side.
        float expandedWidth = biggestLightRange + biggestBlockerRange;
        encodingLightAndSpriteBBoxMin = new Vector4(lookupBBoxMin.x - expandedWidth, minLightY - expandedWidth, lookupBBoxMin.z - expandedWidth, 0.0f);
        encodingLightAndSpriteBBoxMax = new Vector4(lookupBBoxMax.x + expandedWidth, maxLightY + expandedWidth, lookupBBoxMax.z + expandedWidth, biggestLightRange * 1.05f);
        bboxExtent = (encodingLightAndSpriteBBoxMax - encodingLightAndSpriteBBoxMin);
        Shader.SetGlobalVector(MinBBoxShaderParamName, encodingLightAndSpriteBBoxMin);
        Shader.SetGlobalVector(MaxBBoxShaderParamName, encodingLightAndSpriteBBoxMax);

        const float MaxEncodedValue = 0xffff;
        // The 65535 / extent factors that every EncodeTo call uses this frame.
        max16BitValueOverBBoxExtent = new Vector4(MaxEncodedValue / bboxExtent.x, MaxEncodedValue / bboxExtent.y, MaxEncodedValue / bboxExtent.z, MaxEncodedValue / bboxExtent.w);

        spriteSizeBBoxExtent = MaxSpriteSizeBBox - MinSpriteSizeBBox;
        Shader.SetGlobalVector(MinSpriteSizeBBoxShaderParamName, MinSpriteSizeBBox);
        Shader.SetGlobalVector(MaxSpriteSizeBBoxShaderParamName, MaxSpriteSizeBBox);
        max16BitValueOverSpriteSizeBBoxExtent = new Vector4(MaxEncodedValue / spriteSizeBBoxExtent.x, MaxEncodedValue / spriteSizeBBoxExtent.y, MaxEncodedValue / spriteSizeBBoxExtent.z, MaxEncodedValue / spriteSizeBBoxExtent.w);

        return lookupBBoxChanged;
    }


    /// <summary>
    /// Runs the static pass when a rebuild is required or dirty circles are queued. The pass is
    /// limited to cells near the circles unless the rebuild is full or there are more than four
    /// circles, in which case the whole grid is redone. The dynamic pass always covers the whole
    /// grid.
    /// </summary>
    private void UpdateLightAndBlockerIndexLookup(bool needToRecomputeStaticContent, List<DirtyRect> dirtyRects) {
        if (needToRecomputeStaticContent || staticPartDirtyRects.Count > 0) {
            staticPartUpdatePC.Start();
            var rectList = dirtyRects.Count > 4 || needToRecomputeStaticContent ? null : dirtyRects;
            UpdateStaticOrDynamicLightAndBlockerIndexLookup(false, rectList);
            staticPartUpdatePC.Stop(1);

        }
        dynamicPartUpdatePC.Start();
        UpdateStaticOrDynamicLightAndBlockerIndexLookup(true, null);
        dynamicPartUpdatePC.Stop(1);

        updateLoopPC.Clear();
        fillLightBufferPC.Clear();
        fillBlockerBufferPC.Clear();
        fillColorBufferPC.Clear();
    }

    /// <summary>
    /// Rebuilds one index lookup by quadtree subdivision. A level-0 pre-pass collects the lights
    /// and blockers that can reach the lookup box; then four level-1 cells are pushed and processed
    /// depth first. Each popped cell filters its parent's lists down to itself and is either
    /// written as one block or split into four. Depth-first order keeps
    /// lightAndBlockerIndexBuffers[level - 1] holding the parent of the current cell, because the
    /// parent's siblings are popped only after all of its descendants.
    /// </summary>
    private void UpdateStaticOrDynamicLightAndBlockerIndexLookup(bool dynamic, List<DirtyRect> dirtyRects) {
        var lightAndBlockerIndexLookup = (dynamic ? dynamicLightAndBlockerIndexLookupTexture : staticLightAndBlockerIndexLookupTexture);
        Color32[] colorBuffer = lightAndBlockerIndexLookup.ColorBuffer;
        // Clears every duplicate stamp, unused slots included, before cell stamps start counting
        // from 1.
        for (int i = 0; i < internalSpriteLightBlockerCount; i++) {
            internalSpriteLightBlockers[i].TexCoordForNoDoublon = -1;
        }
        {
            lightAndBlockerIndexBuffers[0].Clear();
            {
                FillPrePassLightIndexBuffer(lightAndBlockerIndexBuffers[0], dynamic);
            }
            // The dynamic pass takes only dynamic sprites, occluders or not. The static pass adds
            // occluders first and then the rest, so occluders lead the pre-pass list and are
            // tested first in every cell.
            if (dynamic) {
                // Dynamic content can only occlude static content
                FillPrePassBlockerIndexBuffer(lightAndBlockerIndexBuffers[0], dynamic: true, addOccluder: true, addNoOccluder: true);
            } else {
                FillPrePassBlockerIndexBuffer(lightAndBlockerIndexBuffers[0], dynamic: false, addOccluder: true, addNoOccluder: false);
                FillPrePassBlockerIndexBuffer(lightAndBlockerIndexBuffers[0], dynamic: false, addOccluder: false, addNoOccluder: true);
            }
        }
        // The four level-1 cells are pushed in the order (1,1), (0,1), (1,0), (0,0), so (0,0) is
        // popped first.
        int firstElementCount = 0;
        // Hi -> Lo
        for (int v = 1; v >= 0; v--) {
            for (int h = 1; h >= 0; h--) {
                var elem = lightAndIndexUpdateStackElems[firstElementCount];
                elem.Level = 1;
                elem.StartX = h;
                elem.StartY = v;
                firstElementCount += 1;
            }
        }

        // Cell sizes come from the lookup box, and cell rows map to world z.
        float totalXDist = lookupBBoxMax.x - lookupBBoxMin.x, totalZDist = lookupBBoxMax.z - lookupBBoxMin.z;
        int queueCount = firstElementCount;
        int w = 0;

        while (queueCount > 0) {
            updateLoopPC.Start();
            // The children pushed below overwrite this popped slot first, so its fields are copied
            // to locals before any push.
            var elem = lightAndIndexUpdateStackElems[queueCount - 1];
            --queueCount;
            Diagnostics.Assert(elem.Level > 0);
            int currentLevel = elem.Level;
            int currentX = elem.StartX, currentY = elem.StartY;
            int cellCount = (1 << currentLevel);
            elem = null;

            // At level L a cell covers lookupSize / 2^L texels per side. With 16, level-1 cells
            // are 8x8 texels and level-4 cells are single texels.
            int currentLookupSize = lightAndBlockerLookupSize / cellCount;
            float currentXDist = totalXDist / cellCount, currentZDist = totalZDist / cellCount;
            float halfXCaseSize = currentXDist / 2, halfYCaseSize = currentZDist / 2;
            float centerCaseX = lookupBBoxMin.x + currentXDist * (currentX + 0.5f), centerCaseY = lookupBBoxMin.z + currentZDist * (currentY + 0.5f);

            // When dirty circles are given, a cell is skipped, along with its whole subtree,
            // unless some circle reaches it. On each axis the offset from the circle center to the
            // cell center, minus the half cell size, is clamped at zero, and its squared length is
            // compared with RangeSq. Skipped cells keep the texels from earlier frames.
            if (dirtyRects != null) {
                bool add = false;
                for (int i = 0; i < dirtyRects.Count; i++) {
                    DirtyRect dr = dirtyRects[i];
                    var vectorFromDRCenterToCaseCenter = new Vector2(centerCaseX, centerCaseY) - dr.Center;
                    var caseToDRVector = new Vector2(Math.Max(vectorFromDRCenterToCaseCenter.x - halfXCaseSize, 0f),
                                                 Math.Max(vectorFromDRCenterToCaseCenter.y - halfYCaseSize, 0f));
                    float caseToDRDistSq = caseToDRVector.sqrMagnitude;
                    add = add || caseToDRDistSq < dr.RangeSq;
                }
                if (!add) {
                    updateLoopPC.Stop();
                    continue;
                }
            }

            var previousLightAndBlockerIndexBuffer = lightAndBlockerIndexBuffers[currentLevel - 1];
            var lightAndBlockerIndexBuffer = lightAndBlockerIndexBuffers[currentLevel];
            // w counts processed cells and serves as this cell's duplicate stamp, so a blocker is
            // listed at most once per cell.
            ++w;

            lightAndBlockerIndexBuffer.Clear();
            fillLightBufferPC.Start();
            FillLightBuffer(previousLightAndBlockerIndexBuffer, lightAndBlockerIndexBuffer, centerCaseX, centerCaseY, halfXCaseSize, halfYCaseSize);
            fillLightBufferPC.Stop();

            fillBlockerBufferPC.Start();
            FillBlockerBuffer(previousLightAndBlockerIndexBuffer, lightAndBlockerIndexBuffer, centerCaseX, centerCaseY, halfXCaseSize, halfYCaseSize, w);
            fillBlockerBufferPC.Stop();

            // A cell is final when it is a single texel or when all its counts fit the configured
            // limits; otherwise its four children are pushed, again with (0,0) on top. A
            // single-texel cell can still exceed the limits, and FillColorBuffer then keeps what
            // fits.
            bool updateColor = currentLookupSize == 1;
            updateColor = updateColor || (lightAndBlockerIndexBuffer.BlockerIndexCount <= maxBlockerCount && lightAndBlockerIndexBuffer.LightWithoutShadowCount <= maxLightWithoutShadowCount && lightAndBlockerIndexBuffer.LightWithShadowCount <= maxLightWithShadowCount);
            if (updateColor) {
                fillColorBufferPC.Start();
                FillColorBuffer(lightAndBlockerIndexBuffer, currentX * currentLookupSize, currentY * currentLookupSize, currentLookupSize, colorBuffer);
                fillColorBufferPC.Stop();

            } else {
                for (int v = 1; v >= 0; v--) {
                    int y = currentY * 2 + v;
                    for (int h = 1; h >= 0; h--) {
                        int x = currentX * 2 + h;
                        var childElem = lightAndIndexUpdateStackElems[queueCount];
                        childElem.Level = currentLevel + 1;
                        childElem.StartX = x;
                        childElem.StartY = y;
                        ++queueCount;
                    }
                }
            }
            updateLoopPC.Stop();
        }

        lightAndBlockerIndexLookup.MarkAsDirty();
    }
    /// <summary>
    /// Builds the level-0 light list for the whole lookup box: a light is kept when the distance
    /// from its xz position to the box rectangle is under its range. The dynamic pass keeps only
    /// shadow-casting lights. Each kept light gets intensity / (1 + 25 t), with t the squared
    /// distance over the squared range; intensity 2, distance 5 and range 10 give t = 0.25 and
    /// about 0.28. Inactive lights are not filtered here; the per-cell pass drops them.
    /// </summary>
    private void FillPrePassLightIndexBuffer(LightAndBlockerIndexBuffer lightAndBlockerIndexBuffer, bool dynamic) {

        for (int i = MinValidLightIndex; i < internalLightCount; i++) {
            bool castShadow = internalLights[i].CastShadow;
            if (dynamic && !castShadow) {
                continue;
            }
            var pos = internalLights[i].Pos;
            // ignore y
            var range = internalLights[i].Range;

            // On each axis the distance to the box is zero inside it and the gap to the nearer
            // edge outside it.
            var xDistFromBBox = Math.Max(0, Math.Max(pos.x - lookupBBoxMax.x, lookupBBoxMin.x - pos.x));
            var zDistFromBBox = Math.Max(0, Math.Max(pos.z - lookupBBoxMax.z, lookupBBoxMin.z - pos.z));

            float distSqFromBBox = xDistFromBBox * xDistFromBBox + zDistFromBBox * zDistFromBBox;
            float rangeSq = range * range;
            if (distSqFromBBox < range * range) {
                float t = distSqFromBBox / rangeSq;
                var intensity = internalLights[i].Intensity / (1 + t * 5 * 5);
                if (castShadow) {
                    lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[lightAndBlockerIndexBuffer.LightWithShadowCount] = i;
                    lightAndBlockerIndexBuffer.LightWithShadowIndexIntensity[lightAndBlockerIndexBuffer.LightWithShadowCount] = intensity;
                    lightAndBlockerIndexBuffer.LightWithShadowCount++;
                } else {
                    lightAndBlockerIndexBuffer.LightWithoutShadowIndexBuffer[lightAndBlockerIndexBuffer.LightWithoutShadowCount] = i;
                    lightAndBlockerIndexBuffer.LightWithoutShadowIndexIntensity[lightAndBlockerIndexBuffer.LightWithoutShadowCount] = intensity;
                    lightAndBlockerIndexBuffer.LightWithoutShadowCount++;
                }
            }
        }
    }

    /// <summary>
    /// Builds the level-0 blocker list. It keeps sprites that are live, opaque, of the requested
    /// dynamic kind and allowed occluder kind, and centered inside the encoding box in x and z, if
    /// their shadow from at least one shadow-casting light in the pre-pass list reaches the lookup
    /// box. FillPrePassLightIndexBuffer must therefore have filled the same buffer first.
    /// </summary>
    private void FillPrePassBlockerIndexBuffer(LightAndBlockerIndexBuffer lightAndBlockerIndexBuffer, bool dynamic, bool addOccluder, bool addNoOccluder) {
        var center3d = (Vector3)((lookupBBoxMin + lookupBBoxMax) * 0.5f);
        var center = new Vector2(center3d.x, center3d.z);

        var extent3d = (Vector3)((lookupBBoxMax - lookupBBoxMin) * 0.5f);

        for (int i = MinValidSpriteIndex; i < internalSpriteLightBlockerCount; i++) {
            bool occluder = internalSpriteLightBlockers[i].Occluder;
            if (internalSpriteLightBlockers[i].Useless || internalSpriteLightBlockers[i].Dynamic != dynamic || (!addOccluder && occluder) || (!addNoOccluder && !occluder)) {
                continue;
            }
            internalSpriteLightBlockers[i].TexCoordForNoDoublon = -1;
            var sPos = internalSpriteLightBlockers[i].Pos;
            // Blockers centered outside the encoding box are left out, so no cell refers to a
            // position that encoding would clamp.
            if (sPos.x < encodingLightAndSpriteBBoxMin.x || sPos.z < encodingLightAndSpriteBBoxMin.z || sPos.x > encodingLightAndSpriteBBoxMax.x || sPos.z > encodingLightAndSpriteBBoxMax.z) {
                continue;
            }

            var spriteCenter = new Vector2(sPos.x, sPos.z);

            var rightToCornerDirection = internalSpriteLightBlockers[i].RightTopCornerDirection;

            // The box half sizes come from extent3d, and both vectors are relative to the light,
            // as InsideBlockerShadow expects. One light is enough, so the scan stops at the first
            // hit.
            for (int j = 0; j < lightAndBlockerIndexBuffer.LightWithShadowCount; j++) {
                int lightIndex = lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[j];
                Vector3 lPos = internalLights[lightIndex].Pos;
                Vector2 casterPos = new Vector2(lPos.x, lPos.z);
                Vector3 vectorFromCasterToSprite = spriteCenter - casterPos;
                Vector3 vectorFromCasterToCenter = center - casterPos;

                bool inside, fullyInside;
                InsideBlockerShadow(rightToCornerDirection, vectorFromCasterToCenter, vectorFromCasterToSprite, extent3d.x, extent3d.z, out inside, out fullyInside);
                if (inside) {
                    lightAndBlockerIndexBuffer.BlockerIndexBuffer[lightAndBlockerIndexBuffer.BlockerIndexCount] = i;
                    lightAndBlockerIndexBuffer.BlockerIndexCount++;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Narrows the parent cell's light lists to this cell. Inactive lights are dropped, and a light
    /// stays when the distance from its xz position to the cell rectangle is under its range.
    /// Intensity is recomputed with the cell distance using the same 1 / (1 + 25 t) falloff, and
    /// the parent's order is kept.
    /// </summary>
    private void FillLightBuffer(LightAndBlockerIndexBuffer previousLightAndBlockerIndexBuffer, LightAndBlockerIndexBuffer lightAndBlockerIndexBuffer, float centerCaseX, float centerCaseY, float halfCaseSizeX, float halfCaseSizeY) {
        for (int i = 0; i < previousLightAndBlockerIndexBuffer.LightWithShadowCount; i++) {
            var previousLightIndex = previousLightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[i];
            Diagnostics.Assert(internalLights[previousLightIndex].CastShadow);
            if (!internalLights[previousLightIndex].Active) {
                continue;
            }
            var pos = internalLights[previousLightIndex].Pos;
            // ignore y
            var range = internalLights[previousLightIndex].Range;
            float rangeSq = range * range;

            Diagnostics.Assert(internalLights[previousLightIndex].CastShadow);

            var distFromCase = new Vector2(Math.Max(0, Math.Abs(pos.x - centerCaseX) - halfCaseSizeX), Math.Max(0, Math.Abs(pos.z - centerCaseY) - halfCaseSizeY));
            var distSqFromCase = distFromCase.sqrMagnitude;
            if (distSqFromCase < rangeSq) {
                lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[lightAndBlockerIndexBuffer.LightWithShadowCount] = previousLightIndex;
                float t = distSqFromCase / rangeSq;
                var intensity = internalLights[previousLightIndex].Intensity / (1 + t * 25);
                lightAndBlockerIndexBuffer.LightWithShadowIndexIntensity[lightAndBlockerIndexBuffer.LightWithShadowCount] = intensity;
                lightAndBlockerIndexBuffer.LightWithShadowCount++;
            }
        }
        for (int i = 0; i < previousLightAndBlockerIndexBuffer.LightWithoutShadowCount; i++) {
            var previousLightIndex = previousLightAndBlockerIndexBuffer.LightWithoutShadowIndexBuffer[i];
            if (!internalLights[previousLightIndex].Active) {
                continue;
            }
            var pos = internalLights[previousLightIndex].Pos;
            // ignore y
            var range = internalLights[previousLightIndex].Range;
            float rangeSq = range * range;
            var distFromCase = new Vector2(Math.Max(0, Math.Abs(pos.x - centerCaseX) - halfCaseSizeX), Math.Max(0, Math.Abs(pos.z - centerCaseY) - halfCaseSizeY));
            var distSqFromCase = distFromCase.sqrMagnitude;
            if (distSqFromCase < rangeSq) {
                float t = distSqFromCase / rangeSq;
                lightAndBlockerIndexBuffer.LightWithoutShadowIndexBuffer[lightAndBlockerIndexBuffer.LightWithoutShadowCount] = previousLightIndex;
                var intensity = internalLights[previousLightIndex].Intensity / (1 + t * 25);
                lightAndBlockerIndexBuffer.LightWithoutShadowIndexIntensity[lightAndBlockerIndexBuffer.LightWithoutShadowCount] = intensity;
                lightAndBlockerIndexBuffer.LightWithoutShadowCount++;
            }
        }
    }

    /// <summary>
    /// For each shadow-casting light in the cell, tests the parent's blockers against the cell,
    /// with the light at the origin. A blocker whose shadow reaches the cell is added once, guarded
    /// by the stamp. An occluder whose shadow covers the whole cell is not added; it marks the
    /// light instead, and that light is removed from the cell. A light that no blocker reaches
    /// moves to the without-shadow list when there is room.
    /// </summary>
    private void FillBlockerBuffer(LightAndBlockerIndexBuffer previousLightAndBlockerIndexBuffer, LightAndBlockerIndexBuffer lightAndBlockerIndexBuffer, float centerCaseX, float centerCaseY, float halfCaseSizeX, float halfCaseSizeY, int texCoordForNoDoublon) {
        lightAndBlockerIndexBuffer.BlockerIndexCount = 0;

        var center = new Vector2(centerCaseX, centerCaseY);
        // firstPass is not cleared in this method, so the full-cover case comes down to
        // fullyInside on an occluder.
        bool firstPass = true;

        for (int i = 0; i < lightAndBlockerIndexBuffer.LightWithShadowCount; i++) {
            var lightIndex = lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[i];
            var lightPos = internalLights[lightIndex].Pos;
            // ignore y
            bool insideAtLeastOneBlocker = false;
            bool many = false;

            // vectorFromCasterToCenter holds the light's own xz position; the two differences
            // built from it are the cell center and the blocker center relative to the light.
            var vectorFromCasterToCenter = new Vector2(lightPos.x, lightPos.z);
            var vectorFromCasterToCase = center - vectorFromCasterToCenter;
            for (int j = 0; j < previousLightAndBlockerIndexBuffer.BlockerIndexCount; j++) {
                int blockerIndex = previousLightAndBlockerIndexBuffer.BlockerIndexBuffer[j];
                var blockerPos = internalSpriteLightBlockers[blockerIndex].Pos;
                Diagnostics.Assert(!internalSpriteLightBlockers[blockerIndex].Unused);
                Diagnostics.Assert(!internalSpriteLightBlockers[blockerIndex].Transparent);
                // ignore y
                var spriteCenter = new Vector2(blockerPos.x, blockerPos.z);
                var vectorFromCasterToSprite = spriteCenter - vectorFromCasterToCenter;

                bool inside, fullyInside;
                InsideBlockerShadow(internalSpriteLightBlockers[blockerIndex].RightTopCornerDirection, vectorFromCasterToCase, vectorFromCasterToSprite, halfCaseSizeX, halfCaseSizeY, out inside, out fullyInside);
                if (inside) {
                    insideAtLeastOneBlocker = true;
                    bool blockerVisibleFullyFromLight = fullyInside && internalSpriteLightBlockers[blockerIndex].Occluder && firstPass;
                    many = many || blockerVisibleFullyFromLight;
                    if (internalSpriteLightBlockers[blockerIndex].TexCoordForNoDoublon != texCoordForNoDoublon && !blockerVisibleFullyFromLight) {
                        lightAndBlockerIndexBuffer.BlockerIndexBuffer[lightAndBlockerIndexBuffer.BlockerIndexCount] = blockerIndex;
                        internalSpriteLightBlockers[blockerIndex].TexCoordForNoDoublon = texCoordForNoDoublon;
                        lightAndBlockerIndexBuffer.BlockerIndexCount++;
                    }
                }
            }
            // Removal swaps the last shadow entry into position i and shrinks the list, and --i
            // re-examines the entry swapped in. With a shadow list of [5, 7, 9] and light 5
            // unblocked, 5 moves to the other list, the shadow list becomes [9, 7], and 9 is
            // tested next. The shadow list order is not kept.
            if (!insideAtLeastOneBlocker) {
                if (lightAndBlockerIndexBuffer.LightWithoutShadowCount < maxLightWithoutShadowCount) {
                    lightAndBlockerIndexBuffer.LightWithoutShadowIndexBuffer[lightAndBlockerIndexBuffer.LightWithoutShadowCount] = lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[i];
                    lightAndBlockerIndexBuffer.LightWithoutShadowIndexIntensity[lightAndBlockerIndexBuffer.LightWithoutShadowCount] = lightAndBlockerIndexBuffer.LightWithShadowIndexIntensity[i];

                    lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[i] = lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[lightAndBlockerIndexBuffer.LightWithShadowCount - 1];
                    lightAndBlockerIndexBuffer.LightWithShadowIndexIntensity[i] = lightAndBlockerIndexBuffer.LightWithShadowIndexIntensity[lightAndBlockerIndexBuffer.LightWithShadowCount - 1];

                    lightAndBlockerIndexBuffer.LightWithoutShadowCount++;
                    lightAndBlockerIndexBuffer.LightWithShadowCount--;
                    --i;
                }
            } else if (many) {
                // The whole cell lies in an occluder's shadow from this light, so the light is
                // dropped with the same swap-with-last removal.
                lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[i] = lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[lightAndBlockerIndexBuffer.LightWithShadowCount - 1];
                lightAndBlockerIndexBuffer.LightWithShadowIndexIntensity[i] = lightAndBlockerIndexBuffer.LightWithShadowIndexIntensity[lightAndBlockerIndexBuffer.LightWithShadowCount - 1];
                lightAndBlockerIndexBuffer.LightWithShadowCount--;
                --i;
            }
        }
    }
    /// <summary>
    /// Per-cell texel layout, 8 texels per cell: texels 0-1 list lights without shadow, 2-3 lights
    /// with shadow and 4-5 blockers, with four byte indices per texel, so each category holds up to
    /// 8 indices. FillColorBuffer does not write texels 6-7.
    /// </summary>
    private static readonly int StartPixelToEncodeLightWithoutShadowIndex = 0;
    private static readonly int PixelToEncodeLightWithoutShadowIndex = 2;

    private static readonly int StartPixelToEncodeLightWithShadowIndex = 2;
    private static readonly int PixelToEncodeLightWithShadowIndex = 2;

    private static readonly int StartPixelToEncodeBlockerIndex = 4;
    private static readonly int PixelToEncodeBlockerIndex = 2;

    private static readonly int PixelToEncodeLightAndBlockerIndex = 8;

    /// <summary>
    /// Writes one cell's lists into its texels. When there are more shadow lights than the smaller
    /// of 8 and maxLightWithShadowCount, the strongest stay shadow lights and the rest move to the
    /// without-shadow list. Unused index bytes are written as 0, which is a reserved slot.
    /// </summary>
    private void FillColorBuffer(LightAndBlockerIndexBuffer lightAndBlockerIndexBuffer, int x, int y, int count, Color32[] colorBuffer) {
        {
            int tooManyLightCount = Math.Min(PixelToEncodeLightWithShadowIndex * 4, maxLightWithShadowCount);
            if (lightAndBlockerIndexBuffer.LightWithShadowCount > tooManyLightCount) {
                SortLight(lightAndBlockerIndexBuffer.LightWithShadowCount, lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer, lightAndBlockerIndexBuffer.LightWithShadowIndexIntensity, lightAndBlockerIndexBuffer.LightWithShadowCount - tooManyLightCount);
                for (int i = tooManyLightCount; i < lightAndBlockerIndexBuffer.LightWithShadowCount; i++) {
                    lightAndBlockerIndexBuffer.LightWithoutShadowIndexBuffer[lightAndBlockerIndexBuffer.LightWithoutShadowCount] = lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[i];
                    lightAndBlockerIndexBuffer.LightWithoutShadowIndexIntensity[lightAndBlockerIndexBuffer.LightWithoutShadowCount] = lightAndBlockerIndexBuffer.LightWithShadowIndexIntensity[i];
                    lightAndBlockerIndexBuffer.LightWithoutShadowCount++;
                }
                lightAndBlockerIndexBuffer.LightWithShadowCount = tooManyLightCount;
            }
        }
        // startIndex addresses the cell's first texel in a row-major buffer of lookupSize * 8
        // texels per row. With size 16 and a level-2 cell at (1,2), count is 4, x is 4 and y is 8,
        // so startIndex is 32 + 1024 = 1056, and texel (h, v) of the block adds (h + v * 16) * 8.
        int startIndex = x * PixelToEncodeLightAndBlockerIndex + y * (lightAndBlockerLookupSize * PixelToEncodeLightAndBlockerIndex);
        // Only the first 8 indices of each list are stored, including a without-shadow list that
        // grew past 8 through the move above.
        for (int i = 0; i < PixelToEncodeLightWithoutShadowIndex; i++) {
            var fourByte = i * 4;
            var indexCount = lightAndBlockerIndexBuffer.LightWithoutShadowCount;
            Color32 cToSet = new Color32(
                    indexCount > fourByte + 0 ? (byte)lightAndBlockerIndexBuffer.LightWithoutShadowIndexBuffer[fourByte + 0] : (byte)0,
                    indexCount > fourByte + 1 ? (byte)lightAndBlockerIndexBuffer.LightWithoutShadowIndexBuffer[fourByte + 1] : (byte)0,
                    indexCount > fourByte + 2 ? (byte)lightAndBlockerIndexBuffer.LightWithoutShadowIndexBuffer[fourByte + 2] : (byte)0,
                    indexCount > fourByte + 3 ? (byte)lightAndBlockerIndexBuffer.LightWithoutShadowIndexBuffer[fourByte + 3] : (byte)0);
            // A cell wider than one texel gets the same record copied into each of its count x
            // count texels.
            if (count > 1) {
                for (int v = 0; v < count; v++) {
                    for (int h = 0; h < count; h++) {
                        colorBuffer[startIndex + StartPixelToEncodeLightWithoutShadowIndex + i + (h + v * lightAndBlockerLookupSize) * PixelToEncodeLightAndBlockerIndex] = cToSet;
                    }
                }
            } else {
                colorBuffer[startIndex + StartPixelToEncodeLightWithoutShadowIndex + i] = cToSet;
            }
        }
        for (int i = 0; i < PixelToEncodeLightWithShadowIndex; i++) {
            var fourByte = i * 4;
            var indexCount = lightAndBlockerIndexBuffer.LightWithShadowCount;
            Color32 cToSet = new Color32(
                    indexCount > fourByte + 0 ? (byte)lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[fourByte + 0] : (byte)0,
                    indexCount > fourByte + 1 ? (byte)lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[fourByte + 1] : (byte)0,
                    indexCount > fourByte + 2 ? (byte)lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[fourByte + 2] : (byte)0,
                    indexCount > fourByte + 3 ? (byte)lightAndBlockerIndexBuffer.LightWithShadowIndexBuffer[fourByte + 3] : (byte)0);
            if (count > 1) {
                for (int v = 0; v < count; v++) {
                    for (int h = 0; h < count; h++) {
                        colorBuffer[startIndex + StartPixelToEncodeLightWithShadowIndex + i + (h + v * lightAndBlockerLookupSize) * PixelToEncodeLightAndBlockerIndex] = cToSet;
                    }
                }
            } else {
                colorBuffer[startIndex + StartPixelToEncodeLightWithShadowIndex + i] = cToSet;
            }
        }
        for (int i = 0; i < PixelToEncodeBlockerIndex; i++) {
            var fourByte = i * 4;
            var indexCount = lightAndBlockerIndexBuffer.BlockerIndexCount;
            Color32 cToSet = new Color32(
                    indexCount > fourByte + 0 ? (byte)lightAndBlockerIndexBuffer.BlockerIndexBuffer[fourByte + 0] : (byte)0,
                    indexCount > fourByte + 1 ? (byte)lightAndBlockerIndexBuffer.BlockerIndexBuffer[fourByte + 1] : (byte)0,
                    indexCount > fourByte + 2 ? (byte)lightAndBlockerIndexBuffer.BlockerIndexBuffer[fourByte + 2] : (byte)0,
                    indexCount > fourByte + 3 ? (byte)lightAndBlockerIndexBuffer.BlockerIndexBuffer[fourByte + 3] : (byte)0);
            if (count > 1) {
                for (int v = 0; v < count; v++) {
                    for (int h = 0; h < count; h++) {
                        colorBuffer[startIndex + StartPixelToEncodeBlockerIndex + i + (h + v * lightAndBlockerLookupSize) * PixelToEncodeLightAndBlockerIndex] = cToSet;
                    }
                }
            } else {
                colorBuffer[startIndex + StartPixelToEncodeBlockerIndex + i] = cToSet;
            }
        }
    }

    /// <summary>
    /// A partial bubble sort by descending intensity that moves the indices along. Each outer pass
    /// carries the weakest remaining light to the end of the unsorted part. After tooManyLightCount
    /// passes, the last tooManyLightCount entries are the weakest and the front holds the
    /// strongest, in no set order. For intensities [1, 3, 2] and one pass the result is [3, 2, 1].
    /// </summary>
    private void SortLight(int lightCount, int[] lightIndices, float[] lightIntensity, int tooManyLightCount) {
        for (int i = 0; i < tooManyLightCount; i++) {
            for (int j = lightCount - 1 - i, k = 0; k < j; k++) {
                float intensityLeft = lightIntensity[k], intensityRight = lightIntensity[k + 1];
                if (intensityLeft < intensityRight) {
                    int lightIndexLeft = lightIndices[k];
                    lightIndices[k] = lightIndices[k + 1];
                    lightIndices[k + 1] = lightIndexLeft;
                    lightIntensity[k + 1] = intensityLeft;
                    lightIntensity[k] = intensityRight;
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Logs an error for either lookup size that is not a power of two from 1 to 512.
    /// </summary>
    private void CheckInternalParameter() {
        bool isValid = false, isValidFirstPass = false;
        for (int pow = 0; pow < 10; pow++) {
            int twoPow = 1 << pow;
            if (twoPow == lightAndBlockerLookupSize) {
                isValid = true;
            }
            if (twoPow == lightAndBlockerLookupFirstPassSize) {
                isValidFirstPass = true;
            }
        }
        if (!isValid) {
            Debug.LogError(string.Format("LightAndBlockerLookupSize = {0} should be a power of two. In object {1}", lightAndBlockerLookupSize, this.name));
        }
        if (!isValidFirstPass) {
            Debug.LogError(string.Format("LightAndBlockerFistPassSize = {0} should be a power of two. In object {1}", lightAndBlockerLookupFirstPassSize, this.name));
        }
    }

    /// <summary>
    /// Subscribed in Start to the video state service.
    /// </summary>
    private void VideoStateServiceOnDeviceNoLongerLost(object sender, EventArgs e) {
        forceRecomputeStaticContentNextUpdate = true;
    }

    /// <summary>
    /// Tests, in the xz plane with the light at the origin, whether an axis-aligned cell (center
    /// lightToCenter, given half sizes) can be shadowed by a blocker segment from lightToBlocker -
    /// d/2 to lightToBlocker + d/2, where d is the xz of the corner direction. inside requires the
    /// cell to reach past the blocker's line on the side away from the light, to overlap the wedge
    /// between the rays through the segment ends, and to reach beyond the blocker along the wedge's
    /// bisector. fullyInside also requires the whole cell to be inside the wedge and past the line.
    /// </summary>
    private static void InsideBlockerShadow(Vector3 rightToCornerDirection3d, Vector2 lightToCenter, Vector2 lightToBlocker, float halfCaseSizeX, float halfCaseSizeY, out bool inside, out bool fullyInside) {
        var rightToCornerDir = new Vector2(rightToCornerDirection3d.x, rightToCornerDirection3d.z);
        var lightToCaseDir = lightToCenter - lightToBlocker;

        // Top/right
        float caseMinusCasterCrossRightTop = -rightToCornerDir.y * lightToCaseDir.x + rightToCornerDir.x * lightToCaseDir.y;
        // The first cross product gives the side of the blocker line that the cell center is on,
        // and this one the side the light is on; multiplying by the light's sign makes positive
        // mean the light's side. caseExtentFactor is how far the cell rectangle reaches across the
        // line in the same units, so the test passes when part of the cell lies on the far side or
        // on the line.
        float caseMinusBlackerCrossRightTop = rightToCornerDir.y * lightToBlocker.x - rightToCornerDir.x * lightToBlocker.y;
        float caseExtentFactor = Math.Abs(rightToCornerDir.y * halfCaseSizeX) + Math.Abs(rightToCornerDir.x * halfCaseSizeY);
        float caseMinusBlackerCrossRightTopWithTypo = (caseMinusBlackerCrossRightTop < 0 ? -1 : 1) * caseMinusCasterCrossRightTop;
        // top/right
        bool insideTopRight = caseMinusBlackerCrossRightTopWithTypo - caseExtentFactor < 0;

        // The whole cell is on the light's side, so no shadow from this blocker can reach it.
        if (!insideTopRight) {
            inside = false;
            fullyInside = false;
            return;
        }

        // bottom/left
        var topRight = lightToBlocker + rightToCornerDir * 0.5f;
        // topRight and bottomLeft are the segment ends relative to the light. The sign of the
        // cross of topRight with d sets the wedge orientation. The cross of each end with the cell
        // center, widened by that end's extent factor, tells whether the cell reaches the inner
        // side of that ray, and both checks have to pass.
        var bottomLeft = lightToBlocker - rightToCornerDir * 0.5f;
        float topRightExtentFactor = Math.Abs(-topRight.y * halfCaseSizeX) + Math.Abs(topRight.x * halfCaseSizeY);
        float bottomLeftExtentFactor = Math.Abs(-bottomLeft.y * halfCaseSizeX) + Math.Abs(bottomLeft.x * halfCaseSizeY);

        float caseMinusBlackerCrossTopRight = -topRight.y * rightToCornerDir.x + topRight.x * rightToCornerDir.y;
        float blockerTopRightMinusCaster = -topRight.y * lightToCenter.x + topRight.x * lightToCenter.y;
        float blockerBottomLeftMinusCaster = -bottomLeft.y * lightToCenter.x + bottomLeft.x * lightToCenter.y;
        float blockerMinusCasterTopRightProjWithTypo = caseMinusBlackerCrossTopRight <= 0 ? blockerTopRightMinusCaster : -blockerTopRightMinusCaster;
        float blockerMinusCasterBottomLeftProjWithTypo = caseMinusBlackerCrossTopRight <= 0 ? blockerBottomLeftMinusCaster : -blockerBottomLeftMinusCaster;
        // bottom/left
        bool insideLeftBottom = blockerMinusCasterTopRightProjWithTypo + topRightExtentFactor >= 0 && blockerMinusCasterBottomLeftProjWithTypo - bottomLeftExtentFactor <= 0;

        inside = insideLeftBottom;
        fullyInside = false;

        // X case could be inside and Y case outside but our result must be fullyInside
        // Maybe there is an simple solution that does not involve the square check ?
        if (insideLeftBottom) {
            // The bisector check rejects cells that lie in the wedge but entirely between the
            // light and the blocker. v is the sum of the two normalized end directions, and the
            // cell's far projection on v must exceed the nearer end's projection. v is not
            // normalized, but every term shares its scale.
            var topRightNormalized = topRight.normalized;
            var bottomLeftNormalized = bottomLeft.normalized;
            var v = topRightNormalized + bottomLeftNormalized;
            // v is in the middle of the two angle
            float xProj_TopRight = Vector2.Dot(topRight, v);
            float xProj_BottomLeft = Vector2.Dot(bottomLeft, v);
            float xProj_Case = Vector2.Dot(lightToCenter, v);
            float xProj_BlockerMin = Math.Min(xProj_TopRight, xProj_BottomLeft);
            float xProj_Extent = (Math.Abs(v.x * halfCaseSizeX) + Math.Abs(v.y * halfCaseSizeY));
            // x proj is inside test
            bool insideXCheck = xProj_BlockerMin < xProj_Case + xProj_Extent;
            if (!insideXCheck) {
                inside = false;
                fullyInside = false;
                return;
            } 
            // For fullyInside, both wedge tests are applied with the extents taken the strict way
            // round, so the whole rectangle lies between the rays, and the whole rectangle lies
            // past the blocker line.
            bool insideCheck1 = blockerMinusCasterTopRightProjWithTypo - topRightExtentFactor >= 0 && blockerMinusCasterBottomLeftProjWithTypo + bottomLeftExtentFactor <= 0;
            bool insideCheck2 = caseMinusBlackerCrossRightTopWithTypo + caseExtentFactor < 0;
            fullyInside = insideCheck1 && insideCheck2;
        }
    }
    #endregion
}
