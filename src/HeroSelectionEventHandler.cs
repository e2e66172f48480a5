/// <summary>
/// Parameterless void callback type raised when the hero selection changes.
/// </summary>
public delegate void HeroSelectionEventHandler();
