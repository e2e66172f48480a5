public delegate void BuiltModuleTutorialEventHandler();
