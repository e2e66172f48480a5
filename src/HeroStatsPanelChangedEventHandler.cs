/// <summary>
/// Callback type that receives whether the hero stats panel is now on.
/// </summary>
public delegate void HeroStatsPanelChangedEventHandler(bool on);
