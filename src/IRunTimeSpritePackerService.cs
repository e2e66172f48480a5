/*
 * Returns texture coordinates, pixel size and hotspot-relative centre for a sprite and shader, or
 * for a black opaque sprite; these match RegisterSprite's inputs.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IRunTimeSpritePackerService : IService
{
    void GetBlackOpaqueSpriteInfo(out Vector2 texCoord, out Vector2 sizeInPixels, out Vector2 centerPosRelativeToHotSpot);

    int UseSprite(Sprite sprite, Shader shader, Vector2 hotSpotIn01, out Vector2 texCoord, out Vector2 sizeInPixels, out Vector2 centerPosRelativeToHotSpot, out bool transparent);
}
