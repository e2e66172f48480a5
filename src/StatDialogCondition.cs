/// <summary>
/// Stat dialog conditions grouped by floor, hero count or deaths, numbered explicitly from Generic
/// = 0.
/// </summary>
public enum StatDialogCondition
{
    Generic = 0,

    OneFloor = 1,

    EarlyFloors = 2,

    LateFloors = 3,

    OneHero = 4,

    SeveralHeroes = 5,

    TwoThreeHeroes = 6,

    NewHero = 7,

    OneDeath = 8,

    MultipleDeath = 9
}
