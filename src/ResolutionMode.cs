/// <summary>
/// Modes passed to SetResolutionMode: PixelPerfect, SameRatio or NoBorders, numbered 0 to 2.
/// </summary>
public enum ResolutionMode
{
    PixelPerfect,
    SameRatio,
    NoBorders
}
