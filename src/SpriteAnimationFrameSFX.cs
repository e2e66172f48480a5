/*
 * Serializable sound effect path attached to a sprite animation frame index.
 */
using System;

[Serializable]
public struct SpriteAnimationFrameSFX
{
    public int FrameIndex;
    public string SFXPath;
}
