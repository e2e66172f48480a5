/*
 * Registers lights and sprites and returns integer handles, which later move, update and
 * unregister calls take. Callers can add or remove update callbacks that receive a camera and a
 * bounding box. OnPreRenderHook takes the camera about to render.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface ILightManagerService : IService
{
    bool Enabled { get; }

    void AddEvent(ILightManagerServiceOnUpdateEvent oneEvent);
    
    void RemoveEvent(ILightManagerServiceOnUpdateEvent oneEvent);
    
    void OnPreRenderHook(Camera camera);

    int RegisterLight(Light light, bool castShadow, bool ignoreSmallMove);

    void UnregisterLight(int index);

    int RegisterSprite(Vector3 pos, Vector3 rightTopCornerDirection, Vector2 texCoord, Vector2 sizeInPixels, bool transparent, bool dynamic);

    void MoveSprite(int index, Vector3 pos, Vector3 rightTopCornerDirection);

    void UpdateSprite(int index, Vector2 texCoord, Vector2 sizeInPixels, bool transparent);

    void UnregisterSprite(int index);
}
