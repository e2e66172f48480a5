public delegate void GameStartedEventHandler();
