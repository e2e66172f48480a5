using UnityEngine;

[System.Serializable]
public class SpriteAnimationConfig
{
    [HideInInspector]
    public Texture Texture;

    public Material Mat;

    //tile config
    public int TileWidth;
    public int TileHeight;
    public int FirstTileX;
    public int FirstTileY;

    public int XPixelOffset;
    public int YPixelOffset;

    public float FrameDuration;
    public int FrameCount;

    public SpriteAnimationFrameTiming[] FrameTimings; // Useful to "freeze" images where there is no movment in the animation. This allow to keep the sprite sheet small
    public SpriteAnimationFrameEvent[] FrameEvents;
    public SpriteAnimationFrameSFX[] FrameSFXs;

    // Keep the main parameters as a copyable class. We need that to create trap quickly (copy of trap.SpriteAnimation) without asset references that cause problem in some scene.
    public SpriteAnimationConfig GetCopy()
    {
        // Texture is not copied, and the three arrays are shared by reference, so editing their
        // elements affects both configs.
        return new SpriteAnimationConfig()
        {
            Mat = this.Mat,
            TileWidth = TileWidth,
            TileHeight = TileHeight,
            FirstTileX = FirstTileX,
            FirstTileY = FirstTileY,
            XPixelOffset = XPixelOffset,
            YPixelOffset = YPixelOffset,
            FrameDuration = FrameDuration,
            FrameCount = FrameCount,
            FrameTimings = FrameTimings,
            FrameEvents = FrameEvents,
            FrameSFXs = FrameSFXs,
        };
    }
}

public class SpriteAnimation : ScriptableObject
{
    public SpriteAnimationConfig Config;


    /// <summary>
    /// FrameTimings must not be null. Each timing whose index lies in [0, FrameCount-1] adds
    /// KeyFrameCount - 1 extra frames. Example: 10 frames of 0.1 plus one timing with KeyFrameCount
    /// 3 gives 1.2.
    /// </summary>
    public float GetDuration()
    {
        float duration = this.Config.FrameCount * this.Config.FrameDuration;
        foreach (SpriteAnimationFrameTiming frameTiming in this.Config.FrameTimings)
        {
            if (frameTiming.FrameIndex < 0 || frameTiming.FrameIndex > this.Config.FrameCount - 1) continue;
            duration += (frameTiming.KeyFrameCount - 1) * Config.FrameDuration;
        }
        return duration;
    }
}
