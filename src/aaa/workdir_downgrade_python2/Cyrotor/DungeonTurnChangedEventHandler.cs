public delegate void DungeonTurnChangedEventHandler();
