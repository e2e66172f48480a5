/// <summary>
/// Parameterless void callback type raised when the hero list changes.
/// </summary>
public delegate void HeroListChangedEventHandler();
