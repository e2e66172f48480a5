/*
 * Serializable key frame count attached to a sprite animation frame index.
 */
using System;

[Serializable]
public struct SpriteAnimationFrameTiming
{
    public int FrameIndex;
    public int KeyFrameCount;
}
