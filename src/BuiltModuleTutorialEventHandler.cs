/// <summary>
/// Parameterless void callback type for the tutorial event of a built module.
/// </summary>
public delegate void BuiltModuleTutorialEventHandler();
