/// <summary>
/// Names of the float sprite animation parameters: Direction, DoorBonus and FIDSType.
/// </summary>
public enum SpriteAnimationFloat
{
    Direction,
    DoorBonus,
    FIDSType
}
