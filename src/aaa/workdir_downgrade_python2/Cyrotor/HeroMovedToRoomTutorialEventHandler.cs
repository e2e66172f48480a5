public delegate void HeroMovedToRoomTutorialEventHandler();
