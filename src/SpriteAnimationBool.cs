/// <summary>
/// Names of the boolean sprite animation parameters, such as IsMoving or IsSelected.
/// </summary>
public enum SpriteAnimationBool
{
    IsMoving,
    IsActionning,
    IsPowered,
    IsOccupiedByHeroes,
    HasModules,
    IsSelected,
    NextOrPrevious
}
