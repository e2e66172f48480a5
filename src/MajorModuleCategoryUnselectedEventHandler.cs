/// <summary>
/// Parameterless delegate type of the OnMajorModuleCategoryUnselected event on the game event
/// service.
/// </summary>
public delegate void MajorModuleCategoryUnselectedEventHandler();
