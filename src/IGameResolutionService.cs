/*
 * Declares display settings control: listing, querying and setting screen resolution, fullscreen,
 * VSync and a ResolutionMode. Paired Save and RestoreSaved methods keep or revert resolution and
 * VSync, and each of the two change kinds has its own event.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IGameResolutionService : IService
{
    GameResolution CurrentGameResolution { get; }

    ScreenResolution GameplayResolution { get; }

    bool VSync { get; }

    ScreenResolution[] GetAvailableScreenResolutions();

    void SetGameResolution(GameResolution resolution);

    void SetScreenResolution(ScreenResolution screenResolution);

    void SetFullscreen(bool fullscreen);

    void SetVSync(bool vSync);

    void RestoreSavedVSync();

    void SaveVSync();

    void SetResolutionMode(ResolutionMode mode);

    void RestoreSavedResolution();

    void SaveCurrentGameResolution();

    ScreenResolution GetCurrentDisplayResolution();

    Vector2 GetCurrentResolutionBorders();

    bool IsResolutionPixelPerfect(ScreenResolution screenResolution);

    bool IsResolutionSameRatio(ScreenResolution screenResolution);

    bool IsResolutionHighEnough(ScreenResolution screenResolution);

    /// <summary>
    /// Follows the Try pattern: the bool result reports whether a pixel-perfect resolution was
    /// found, and the out parameter carries it.
    /// </summary>
    bool TryGetBestPixelPerfectResolution(ScreenResolution screenResolution, out ScreenResolution pixelPerfectResolution);

    ScreenResolution GetBestSameRatioResolution(ScreenResolution screenResolution);

    event OnGameResolutionChangedEventHandler OnGameResolutionChanged;

    event OnVSyncChangedEventHandler OnVSyncChanged;
}
