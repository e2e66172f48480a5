public delegate void HeroListChangedEventHandler();
