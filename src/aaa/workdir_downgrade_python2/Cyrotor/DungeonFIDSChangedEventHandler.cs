public delegate void DungeonFIDSChangedEventHandler();
