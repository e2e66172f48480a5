public delegate void DoorOpenedByHeroTutorialEventHandler();
