/// <summary>
/// Parameterless delegate type of the OnMinorModuleCategoryUnselected event on the game event
/// service.
/// </summary>
public delegate void MinorModuleCategoryUnselectedEventHandler();
