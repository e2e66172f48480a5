public delegate void HeroSelectionEventHandler();
