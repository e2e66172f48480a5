public delegate void GameVictoryEventHandler();
