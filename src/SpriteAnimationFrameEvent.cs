/*
 * Serializable event name attached to a sprite animation frame index.
 */
using System;

[Serializable]
public struct SpriteAnimationFrameEvent
{
    public int FrameIndex;
    public string EventName;
}
