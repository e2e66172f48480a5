/// <summary>
/// Parameterless delegate type of the OnMajorModuleCategorySelected event on the game event
/// service.
/// </summary>
public delegate void MajorModuleCategorySelectedEventHandler();
