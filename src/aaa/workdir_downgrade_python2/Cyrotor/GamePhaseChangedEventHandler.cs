public delegate void GamePhaseChangedEventHandler();
