/// <summary>
/// The four facing directions of a sprite animation: Down, Up, Left and Right.
/// </summary>
public enum SpriteAnimDir
{
    Down,
    Up,
    Left,
    Right
}
