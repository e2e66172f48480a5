/// <summary>
/// Parameterless delegate type of the OnMinorModuleCategorySelected event on the game event
/// service.
/// </summary>
public delegate void MinorModuleCategorySelectedEventHandler();
