/// <summary>
/// Parameterless void callback type for the tutorial event of a hero opening a door.
/// </summary>
public delegate void DoorOpenedByHeroTutorialEventHandler();
